/*
 * Story mode chapter and stage picker. Chapter and stage events make the view reread
 * BattleStatsModel.StoryModeInfo and redraw the stage options and stage info; chapter events also
 * update the previous and next buttons. The dropdown lists chapters 0 up to the unlocked chapter,
 * and ModifyChapter moves the dropdown by an offset clamped to that range. Each chapter has five
 * stages.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

/// <summary>
/// The Chapter value is not read by StoryModeView's handler, which rereads the model instead.
/// </summary>
public struct ChapterModifyEvent
{
    public int Chapter;
    public ChapterModifyEvent(int chapter)
    {
        Chapter = chapter;
    }
}

public struct StageModifyEvent
{
    public int Stage;
    public StageModifyEvent(int stage)
    {
        Stage = stage;
    }
}

public class StoryModeView : MonoBehaviour, IController
{
    public GameObject StageOptionsParent;
    public StageOptionView[] StageOptionViews;
    public Button PreiousChapterButton;
    public Button NextChapterButton;
    public TMP_Dropdown ChapterDropDown;
    public TextMeshProUGUI ChapterInfoText;
    public TextMeshProUGUI EnemyLevelInfoText;

    private BattleStatsModel _BattleStatsModel;
    private GameCoreModel _GameCoreModel;
    private void Awake()
    {
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        // Indexes 0 to 4 go to the first five views, so StageOptionViews needs at least five
        // entries. The later loops cover its full length.
        for (int i = 0; i < 5; i++)
        {
            StageOptionViews[i].OptionIndex = i;
        }
        this.RegisterEvent<ChapterModifyEvent>(e =>
        {
            for (int i = 0; i < StageOptionViews.Length; i++)
            {
                StageOptionViews[i].UpdateOptionView();
            }

            ShowStageInfo();
            
            // Previous is disabled at chapter 0, and Next is disabled at the furthest unlocked
            // chapter.
            PreiousChapterButton.interactable = _BattleStatsModel.StoryModeInfo.CurrentStoryChapter != 0;
            NextChapterButton.interactable =
                !(_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<StageModifyEvent>(e =>
        {
            for (int i = 0; i < StageOptionViews.Length; i++)
            {
                StageOptionViews[i].UpdateOptionView();
            }

            ShowStageInfo();

        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private void OnEnable()
    {
        // Options are rebuilt on every enable, so newly unlocked chapters appear and dropdown
        // index i is chapter i. The key is one-based, so chapter 0 uses "Chapter1".
        ChapterDropDown.options.Clear();
        for (int i = 0; i <= _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter; i++)
        {
            LocalizedString chapterNameLocalizedString =
                new LocalizedString("GameInfoTable", "Chapter" + (i + 1).ToString());
            ChapterDropDown.options.Add(new TMP_Dropdown.OptionData(chapterNameLocalizedString.GetLocalizedString()));
        }
        
    }

    private void Start()
    {
        // This selects the current chapter without firing the dropdown's change listeners.
        ChapterDropDown.SetValueWithoutNotify(_BattleStatsModel.StoryModeInfo.CurrentStoryChapter);
        for (int i = 0; i < StageOptionViews.Length; i++)
        {
            StageOptionViews[i].UpdateOptionView();
        }

        ShowStageInfo();

        PreiousChapterButton.interactable = _BattleStatsModel.StoryModeInfo.CurrentStoryChapter != 0;
        NextChapterButton.interactable =
            !(_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void ModifyChapter(int modifyValue)
    {
        // Assigning value notifies listeners only when it changes. At unlocked chapter 2, being on
        // chapter 2 with +1 clamps back to 2, so nothing changes.
        ChapterDropDown.value = Mathf.Clamp(_BattleStatsModel.StoryModeInfo.CurrentStoryChapter
                                            + modifyValue,0,_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter);
    }
    public void SetChapter(int chapter)
    {
        this.SendCommand(new SetStoryChapterCommand(chapter));
    }

    public void ShowStageInfo()
    {
        int chapter = _BattleStatsModel.StoryModeInfo.CurrentStoryChapter;
        int stage = _BattleStatsModel.StoryModeInfo.CurrentStoryStage;
        // Stages are stored five per chapter, so chapter 1, stage 3 reads StoryWaves[8].
        int stageIndex = chapter * 5 + stage;
        int waveId = WaveDataDB.StoryWaves[stageIndex];
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        
        // The shown level comes from the wave's configured enemy level, passed through
        // GenerateEnemyLevel as an enemy unit.
        int enemyLevel = battleManageSystem.GenerateEnemyLevel(battleManageSystem.GetWaveConfig(waveId).WaveEnemyLevel, BattleUnitType.Enemy);

        // This uses "Chapter_" plus the one-based chapter, a different key from the
        // "Chapter"-prefixed keys in the dropdown.
        ChapterInfoText.text = new LocalizedString("GameInfoTable", "Chapter_" + (chapter + 1).ToString()).GetLocalizedString();
        EnemyLevelInfoText.text = new LocalizedString("GameInfoTable","EnemyLevelHint").GetLocalizedString() + enemyLevel.ToString();
    }
}
