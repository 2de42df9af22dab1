/*
 * Claims the rewards of one tracked bounty quest chosen by index. It shares the RewardClaimScope
 * guard with mission claims and returns on an out-of-range index, an empty slot or an unfinished
 * quest. The reward ids go to QuestSystem before the quest's own reward items are added. It then
 * empties the tracking slot, counts the quest and any epic or legendary quality for achievements,
 * and announces the changed slot.
 */
using QFramework;

//领取委托任务奖励
public class CompleteQuestCommand : AbstractCommand
{
    public int QuestIndex;
    public CompleteQuestCommand(int questIndex)
    {
        this.QuestIndex = questIndex;
    }
    protected override void OnExecute()
    {
        if (QuestSystem.RewardClaimScope.IsActive)
        {
            return;
        }

        using var rewardClaimScope = new QuestSystem.RewardClaimScope();

        var trackQuests = this.SendQuery(new HeroSaveQuery()).TrackQuests;
        if (trackQuests == null || QuestIndex < 0 || QuestIndex >= trackQuests.Length)
        {
            return;
        }

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        //判断是否任务已经完成可以交付
        var quest = trackQuests[QuestIndex];
        if (quest == null || !quest.IsCompleted)
        {
            return;
        }

        var questSystem = this.GetSystem<QuestSystem>();
        // Reward items and amounts are parallel arrays, read by the same index here and in the
        // loop below.
        var rewardIds = new int[quest.RewardItems.Length];
        for (var rewardIndex = 0; rewardIndex < quest.RewardItems.Length; rewardIndex++)
        {
            rewardIds[rewardIndex] = quest.RewardItems[rewardIndex].ItemID;
        }

        if (!questSystem.TryConcludeQuestRewards(rewardIds, quest.RewardItemAmounts, InventoryType.Inventory))
        {
            return;
        }

        //发奖励
        for (int i = 0; i < quest.RewardItems.Length; i++)
        {
            itemManageSystem.AddItem(quest.RewardItems[i], quest.RewardItemAmounts[i]);
        }

        //进度条清空，显示领取
        trackQuests[QuestIndex] = null;

        SystemManager.instance.steamAchievement.IncreaseQuestCnt();

        if (quest.QualityType == QualityType.Epic)
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_EPIC);
        if (quest.QualityType == QualityType.Legend)
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_LEGENDARY);


        this.SendEvent(new QuestTrackModifyEvent(QuestIndex));
    }
}
