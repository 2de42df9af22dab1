/*
 * Shows the current mission of the selected hero save as a tracked entry, with its description,
 * reward slots, completion icon and button, and a skip button. Start hides the whole entry once
 * the mission reaches MissionEnum.MaxMission. Otherwise Start draws the entry and subscribes to
 * mission events. A concluded mission redraws the entry or hides it, and an achieved mission
 * toggles only the completion widgets. Awake caches the quest system and the two models, and Start
 * and the event handlers rely on that having run first.
 */
using System;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine;
using QFramework;

public class MissionEntryView : QuestTrackEntryView
{
    public Button SkipButton;

    private QuestSystem _QuestSystem;
    private GameCoreModel _GameCoreModel;
    private PlayerModel _PlayerModel;

    private void Awake()
    {
        _QuestSystem = this.GetSystem<QuestSystem>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    private void Start()
    {
        // When there are no more missions, the entry returns before registering any events, so
        // this object will not redraw from mission events even if it is shown again later.
        if (this.SendQuery(new HeroSaveQuery()).CurrentMission.MissionEnum == MissionEnum.MaxMission)
        {
            gameObject.SetActive(false);
            return;
        }   
         // Skip button visibility is read once here from the save's MissionCompleted flag; neither
         // event handler updates it.
         SkipButton.gameObject.SetActive(_GameCoreModel.GameSaveData.MissionCompleted);
          UpdateEntryView();
            this.RegisterEvent<MissionConcludeEvent>(e =>
            {
                if (this.SendQuery(new HeroSaveQuery()).CurrentMission.MissionEnum == MissionEnum.MaxMission)
                {
                    gameObject.SetActive(false);
                    return;
                }
                
                UpdateEntryView();
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
            this.RegisterEvent<MissionAchieveEvent>(e =>
            {
                // Both widgets follow the same IsMissionComplete flag of the selected save's
                // current mission, so the complete button appears exactly when the icon does.
                CompletedIcon.SetActive(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx]
                    .CurrentMission.IsMissionComplete);
                CompleteButton.gameObject.SetActive(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx]
                        .CurrentMission.IsMissionComplete);
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
    }
    
    public override void UpdateEntryView()
    {
        var v = this.SendQuery(new HeroSaveQuery()).CurrentMission;
        
        // The description text arrives asynchronously, so the rest of this method finishes first.
        // If two calls overlap, whichever lookup completes last sets the text.
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync
            ("GameInfoTable", v.MissionEnum+ "_Desc").Completed += (AsyncOperationHandle<string> handle) =>
        {
            EntryTextMeshProUGUI.text = handle.Result;
        };
        
        
        // Slots past the mission's reward count are hidden. Every shown slot must be a
        // MissionRewardItemView, because the as-cast gives null for any other type.
        for (int i = 0; i < QuestRewardItemViews.Length; i++)
        {
            if (i < v.RewardItemIds.Count)
            {
                (QuestRewardItemViews[i] as MissionRewardItemView).ShowMissionRewardItemView();
                QuestRewardItemViews[i].gameObject.SetActive(true);
            }
            else
            {
                QuestRewardItemViews[i].gameObject.SetActive(false);
            }
        }
        
        CompletedIcon.SetActive(_GameCoreModel.GameSaveData.HeroSaveDatas[
            _PlayerModel.SelectSaveIdx].CurrentMission.IsMissionComplete);
        CompleteButton.gameObject.SetActive(_GameCoreModel.GameSaveData.HeroSaveDatas[
                _PlayerModel.SelectSaveIdx].CurrentMission.IsMissionComplete);
    }

    //完成任务
    public override void CompleteQuest()
    {
        // Completion goes through a command, not the quest system directly; the widgets update
        // when the resulting events arrive.
        this.SendCommand(new CompleteMissionCommand());
    }

    public void SkipMission()
    {
        _QuestSystem.SkipAllMission();
    }
}
