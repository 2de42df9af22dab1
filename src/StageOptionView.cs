/*
 * One stage button in story mode. UpdateOptionView shows it as selected when OptionIndex equals
 * the current stage. It locks the button when the current chapter is the furthest unlocked one and
 * OptionIndex is past the unlocked stage. SetStage sends SetStoryStageCommand with the option's
 * index.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StageOptionView : MonoBehaviour,IController
{
    public int OptionIndex;
    public Image LockedImage;
    public TextMeshProUGUI ChapterNameText;
    public GameObject SelectedImage;
    private GameCoreModel _GameCoreModel;
    private BattleStatsModel _BattleStatsModel;
    private void Awake()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
    }

    public void UpdateOptionView()
    {
        SelectedImage.SetActive(OptionIndex == _BattleStatsModel.StoryModeInfo.CurrentStoryStage);
        // Stages in earlier chapters never lock. In the top unlocked chapter with unlocked stage
        // 2, options 3 and 4 show the lock.
        LockedImage.gameObject.SetActive(_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter
                                         && OptionIndex > _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryStage);
    }

    public void SetStage()
    {
        this.SendCommand(new SetStoryStageCommand(OptionIndex));
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
