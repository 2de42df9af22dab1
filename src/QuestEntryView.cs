/*
 * Draws one quest board slot for the quest at QuestIndex: title and body text, reward slots,
 * either the accept button or a tracked hint, and a quality outline and label. It redraws when
 * enabled, when the locale changes and when the board routes a matching QuestModifyEvent to it.
 * TrackQuest asks the quest system to track the quest and shows a "quest full" notice when that
 * fails. On success it reports the AcceptQuest goal to the mission system.
 */
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine;
using QFramework;

public class QuestEntryView : MonoBehaviour, IController
{
    //任务序号：固定值，清空以前不会改。
    public int QuestIndex;
    public TextMeshProUGUI QuestContentText;
    public TextMeshProUGUI QuestTitleText;
    public Button QuestAcceptButton;
    public QuestRewardItemView[] QuestRewardItemViews;
    public GameObject AcceptHintObject;
    public Image QuestImage;
    /// <summary>
    /// Both color arrays are indexed by quality minus one, because Normal quests draw no outline or
    /// label.
    /// </summary>
    public Color32[] BorderQualityColors;
    public Color32[] TextQualityColors;
    public TextMeshProUGUI QualityTypeText;
    
    private QuestSystem _QuestSystem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        //独立材质，
        QuestImage.material = Instantiate(QuestImage.material);
    }

    private void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable means hidden entries do not redraw on
        // a locale change and leave no handler behind.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        
        ShowQuestEntryView();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
    
    private void OnLocaleChanged(Locale locale)
    {
        ShowQuestEntryView();
    }

    public void ShowQuestEntryView()
    {
        if (_QuestSystem == null)
            _QuestSystem = this.GetSystem<QuestSystem>();
        var v = _QuestSystem.GetQuest(QuestIndex);
        // If there is no quest at this index, the previous content stays on screen.
        if (v == null)
        {
            return;
        }
        // Exactly one of the accept button and the tracked hint is visible.
        QuestAcceptButton.gameObject.SetActive(v.QuestStatus != QuestStatus.Track);
        AcceptHintObject.SetActive(v.QuestStatus == QuestStatus.Track);
        QuestTitleText.text = new LocalizedString("GameInfoTable", $"{v.QuestType.ToString()}_QuestTitle").GetLocalizedString();
        QuestContentText.text = _QuestSystem.GetQuestInfo(v);
        for (int i = 0; i < QuestRewardItemViews.Length; i++)
        {
            // Each reward slot draws itself from this quest index.
            QuestRewardItemViews[i].ShowRewardItemView(QuestIndex, false);
        }

        if (v.QualityType == QualityType.Normal)
        {
            //在common 情况下不显示描边
            QuestImage.materialForRendering.SetFloat("_OuterOutlineFade", 0);
            // 在common 情况下没有显示文字
            QualityTypeText.gameObject.SetActive(false);
        }
        else
        {
            // Quality values are shifted down by one to index the colors, so the first array entry
            // serves the first quality above Normal.
            QuestImage.materialForRendering.SetColor("_OuterOutlineColor", 
                BorderQualityColors[(int)v.QualityType - 1]);
            QuestImage.materialForRendering.SetFloat("_OuterOutlineFade", 
                1);
            
            //为稀有度显示文字
            QualityTypeText.text = new LocalizedString("ItemTable", v.QualityType.ToString()).GetLocalizedString();
            QualityTypeText.color = TextQualityColors[(int)v.QualityType - 1];
            QualityTypeText.gameObject.SetActive(true);
        }
        
    }

    public void TrackQuest()
    {
        // If tracking fails, the player sees a single-button notice, and both of its callbacks
        // just close it.
        if (!_QuestSystem.TryTrackQuest(QuestIndex))
        {
            SystemManager.instance.ModalWindow.ShowWindow
                ("", new LocalizedString("GameInfoTable", "QuestFullHint").GetLocalizedString(), null,
                    new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                    "","", () => {
                        SystemManager.instance.ModalWindow.ClosePanel();
                    }, () =>
                    {
                        SystemManager.instance.ModalWindow.ClosePanel();
                    });
        } else this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.AcceptQuest);
    }
}
