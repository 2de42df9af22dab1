/*
 * A two-state button that swaps between the on and off sprites and fires the matching callback on
 * each change. Switch flips the state, while SetOn and SetOff force it. A separate hint object can
 * be shown or hidden on its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SwitchBtn : MonoBehaviour {
    public bool IsOn;
    public Image BtnDisplay;
    public Sprite SwitchOnImg;
    public Sprite SwitchOffImg;
    public Action SetOnAction;
    public Action SetOffAction;
    public GameObject Hint;
    public Button Button;

    private void Start() {
        // Start only draws the sprite for the inspector-set state and invokes no callbacks.
        BtnDisplay.sprite = IsOn ? SwitchOnImg : SwitchOffImg;
    }

    /// <summary>
    /// 修改自身的开关状态
    /// </summary>
    public void Switch() {
        if (IsOn) {
            SetOff();
        } else {
            SetOn();
        }
    }

    /// <summary>
    /// 设置按钮状态为开
    /// </summary>
    public void SetOn() {
        IsOn = true;
        BtnDisplay.sprite = SwitchOnImg;
        // The callback fires even when the button was already on, because SetOn does not compare
        // against the previous state.
        SetOnAction?.Invoke();
    }

    /// <summary>
    /// 设置按钮状态为关
    /// </summary>
    public void SetOff() {
        IsOn = false;
        BtnDisplay.sprite = SwitchOffImg;
        SetOffAction?.Invoke();
    }

    /// <summary>
    /// 显示提示按钮
    /// </summary>
    public void ShowHint() {
        if (Hint != null) {
            Hint.SetActive(true);
        }
    }

    /// <summary>
    /// 隐藏提示按钮
    /// </summary>
    public void HideHint() {
        if (Hint != null) {
            Hint.SetActive(false);
        }
    }
}
