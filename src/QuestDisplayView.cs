/*
 * Manages the quest board: a set of entry views indexed by quest number, and gold-costing rerolls
 * of the quests. A QuestModifyEvent carries an index, and only the entry at that index redraws. A
 * normal refresh costs 100 gold and skips the confirmation while Ctrl is held. Super and legend
 * refreshes cost 10,000 and 1,000,000 gold and always ask first; their buttons appear only when
 * the player's stats include the matching special effect. Gold is always checked before it is
 * taken, so a refresh the player cannot afford does nothing.
 */
using System;
using UnityEngine.Localization;
using UnityEngine;
using QFramework;

//定义 任务刷新事件
public struct QuestModifyEvent
{
    /// <summary>
    /// Index into QuestDisplayView.QuestEntryViews for the quest whose data changed.
    /// </summary>
    public int QuestIndex;
    public QuestModifyEvent(int questIndex)
    {
        QuestIndex = questIndex;
    }
}

public class QuestDisplayView : MonoBehaviour, IController
{
    public QuestEntryView[] QuestEntryViews;
    public GameObject SuperRefreshBtn;
    public GameObject LegendRefreshBtn;
    
    private ItemManageSystem _ItemManageSystem;
    private PlayerModel _PlayerModel;


    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PlayerModel = this.GetModel<PlayerModel>();
        //注册任务刷新事件
        this.RegisterEvent<QuestModifyEvent>(e =>
        {
            // The index is used directly, so it must lie within the QuestEntryViews array.
            QuestEntryViews[e.QuestIndex].ShowQuestEntryView();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private void OnEnable()
    {
        // Button visibility is checked only when the panel is enabled, so an effect gained while
        // the panel is open shows its button only after the panel is reopened.
        SuperRefreshBtn.SetActive(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.QuestEpicRef));
        LegendRefreshBtn.SetActive(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.QuestLegendRef));
    }

    public void TryRefreshQuests()
    {
        //按住ctrl强制重抽
        if (Input.GetKey(KeyCode.LeftControl)|| Input.GetKey(KeyCode.RightControl))
        {
            RefreshQuests();
        } else
        {
            // The confirmation has an empty title; only the content and button labels are
            // localized.
            string title = "";
            string content = new LocalizedString("GameInfoTable", "RefreshQuestConfirm").GetLocalizedString();
            // The confirm callback closes the window before refreshing; the cancel callback only
            // closes it.
            SystemManager.instance.ModalWindow.ShowWindow
                (title, content, null,
                    new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
                    new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
                    "",() => {
                        SystemManager.instance.ModalWindow.ClosePanel();
                        RefreshQuests();
                    }, () =>
                    {
                        SystemManager.instance.ModalWindow.ClosePanel();
                    });
        }
    }

    public void RefreshQuests()
    {
        // Gold is checked before it is taken, so with 99 gold nothing is spent and the quests stay
        // as they are.
        if (_ItemManageSystem.CheckGoldIsEnough(100))
        {
            _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -100);
            // The quest system does the actual reroll; the entries redraw through QuestModifyEvent
            // or their own enable and locale handlers.
            this.GetSystem<QuestSystem>().RefreshQuests(QuestRefreshType.Normal);
        }
    }

    public void SuperRefreshQuests()
    {
        string title = "";
        string content = new LocalizedString("GameInfoTable", "SuperRefreshQuestConfirm").GetLocalizedString();
        SystemManager.instance.ModalWindow.ShowWindow
            (title, content, null,
                new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
                new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
                "",() => {
                    SystemManager.instance.ModalWindow.ClosePanel();
                    
                    // Gold is checked only after the player confirms, so the window opens even
                    // when gold is short, and confirming then just closes it.
                    if (_ItemManageSystem.CheckGoldIsEnough(10000))
                    {
                        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -10000);
                    
                        this.GetSystem<QuestSystem>().RefreshQuests(QuestRefreshType.Super);
                    }
                }, () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                });
    }
    
    public void LegendRefreshQuests()
    {
        string title = "";
        string content = new LocalizedString("GameInfoTable", "LegendRefreshQuestConfirm").GetLocalizedString();
        SystemManager.instance.ModalWindow.ShowWindow
            (title, content, null,
                new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
                new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
                "",() => {
                    SystemManager.instance.ModalWindow.ClosePanel();
                    
                    // This follows the same flow as the super refresh, at a hundred times the
                    // price.
                    if (_ItemManageSystem.CheckGoldIsEnough(1000000))
                    {
                        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -1000000);
                        
                        this.GetSystem<QuestSystem>().RefreshQuests(QuestRefreshType.Legend);
                    }
                }, () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                });
    }
}
