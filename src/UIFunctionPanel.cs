using QFramework;
using System;
using UnityEngine;

/// <summary>
/// 常用功能面板的UI，如角色属性面板、背包面板等都可以继承该类，能够点击退出按钮后关闭面板
/// </summary>
public class UIFunctionPanel : MonoBehaviour, IController {
    public UIPanelType PanelType;
    public Action OnClose;
    public Func<bool> CanClose;

    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }

    public void Show() {
        this.GetSystem<UIManageSystem>().ShowPanel(PanelType);
    }

    private void Start() {
        UIManageSystem uIManageSystem = this.GetSystem<UIManageSystem>();
        this.RegisterEvent<UIActiveEvent>((e) => {
            // Extra panels never hide, or get hidden by, other panels.
            if (uIManageSystem.IsExtraPanel(e.PanelType) || uIManageSystem.IsExtraPanel(PanelType)) {
                return;
            }
            // Left-side panels and the inventory panel may stay open together, in either order.
            if (uIManageSystem.IsLeftUI(e.PanelType) && PanelType == UIPanelType.Inventory) {
                return;
            }
            if (uIManageSystem.IsLeftUI(PanelType) && e.PanelType == UIPanelType.Inventory) {
                return;
            }
            // Any other activated panel hides this one, which in turn triggers OnDisable and
            // HidePanel.
            if (e.PanelType != PanelType) {
                gameObject.SetActive(false);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// Re-enabling the object registers the panel with the UI system again.
    /// </summary>
    private void OnEnable() {
        Show();
    }

    private void Update() {
        // 如果输入框获得焦点，则不处理按键事件
        if (UIInputFocusUtils.IsTextInputFocused()) {
            return;
        }

        // Skipped when an extra window takes Escape or a modal window is open, so one press closes
        // only the topmost window.
        if (Input.GetKeyDown(KeyCode.Escape) && !ExtraWindow.HandlesEscape && !(SystemManager.instance != null && SystemManager.instance.ModalWindow.gameObject.activeInHierarchy)) {
            // CanClose can veto closing. A null CanClose always allows it.
            if (CanClose != null && !CanClose()) {
                return;
            }
            OnClose?.Invoke();
            gameObject.SetActive(false);
        }
    }

    private void OnDisable() {
        this.GetSystem<UIManageSystem>().HidePanel(PanelType);
    }
}
