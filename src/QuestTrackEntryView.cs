/*
 * One row of the quest tracker. It shows the tracked quest's description with a "current/target"
 * count, its reward slots, and either a complete button with a completed icon or an abandon
 * button. UpdateEntryView redraws the row and runs from Awake, on every locale change, and when
 * the parent view asks. It hides the row when no tracked quest exists at QuestIndex. Completing
 * sends CompleteQuestCommand, while abandoning first asks for confirmation in the modal window.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class QuestTrackEntryView : MonoBehaviour, IController
{
    public int QuestIndex = 0;
    public TextMeshProUGUI EntryTextMeshProUGUI;
    public Button CompleteButton;
    public Button AbandonButton;
    public GameObject CompletedIcon;
    // 组件引用
    private QuestSystem _QuestSystem;
    public QuestRewardItemView[] QuestRewardItemViews;


    /// <summary>
    /// The row subscribes only while enabled, so a locale switch re-renders its text; OnDisable
    /// removes the handler again.
    /// </summary>
    protected void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    protected void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        UpdateEntryView();
    }
    private void Awake()
    {
        _QuestSystem = this.GetSystem<QuestSystem>();
        // The row is drawn once as soon as the system is available.
        UpdateEntryView();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public virtual void UpdateEntryView()
    {
        // 自身组件获取
        if (_QuestSystem == null) 
        {
            // The system is fetched lazily in case the parent calls UpdateEntryView before Awake
            // has run.
            _QuestSystem = this.GetSystem<QuestSystem>();
        }
        Quest curQuest=_QuestSystem.GetQuest(QuestIndex, true);
        if (curQuest == null)
        {
            // Hiding the row also fires OnDisable, so a hidden row stops reacting to locale
            // changes until it is shown again.
            gameObject.SetActive(false);
            return;
        }
        // Slots beyond the reward count are hidden. For example, with 3 slots and 2 rewards, slot
        // 2 is turned off.
        for (int i = 0; i < QuestRewardItemViews.Length; i++)
        {
            if (i < curQuest.RewardItems.Length)
            {
                QuestRewardItemViews[i].ShowRewardItemView(QuestIndex, true);
                QuestRewardItemViews[i].gameObject.SetActive(true);
            }
            else
            {
                QuestRewardItemViews[i].gameObject.SetActive(false);
            }
        }

        // When the quest is complete, the complete button and icon are shown and the abandon
        // button is hidden; otherwise the reverse.
        CompleteButton.gameObject.SetActive(_QuestSystem.CheckQuestComplete(QuestIndex));
        CompletedIcon.SetActive(_QuestSystem.CheckQuestComplete(QuestIndex));
        AbandonButton.gameObject.SetActive(!_QuestSystem.CheckQuestComplete(QuestIndex));
        // Produces text such as "description (3/5)" from the current amount and the target
        // threshold.
        EntryTextMeshProUGUI.text =_QuestSystem.GetQuestInfo(curQuest) + " (" + curQuest.QuestCurrentAmount.ToString() +"/"+
                                 curQuest.QuestTargetThreshold.ToString()+ ")";
        gameObject.SetActive(true);
    }
    public virtual void CompleteQuest()
    {
        this.SendCommand(new CompleteQuestCommand(QuestIndex));
    }

    public void TryAbandonQuest()
    {
        // Opens a Yes/No dialog with text from GameInfoTable. Yes abandons the quest and closes
        // the dialog, and No only closes it.
        SystemManager.instance.ModalWindow.ShowWindow("",
            new LocalizedString("GameInfoTable", "QuestAbandonConfirm").GetLocalizedString(), null,
            new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
            new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "",
            () =>
            {
                AbandonQuest();
                // 关闭界面
                SystemManager.instance.ModalWindow.ClosePanel();
            },
            () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null);
    }
    public void AbandonQuest()
    {
        // Uses the system cached in Awake or UpdateEntryView.
        _QuestSystem.AbandonQuest(QuestIndex);
    }
}
