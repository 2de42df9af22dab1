/*
 * Claims the rewards of the hero's current main-line mission, then moves on to the next mission. A
 * static RewardClaimScope makes any claim that starts while another is running return at once. The
 * mission must exist, must not be MaxMission and must be complete, and QuestSystem must accept the
 * rewards before any item is generated. Each reward is built at the hero's level with
 * item-specific adjustments and added in its listed amount; only after that is the mission
 * concluded.
 */
using QFramework;

//领取主线幻想度奖励
public class CompleteMissionCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        if (QuestSystem.RewardClaimScope.IsActive)
        {
            return;
        }

        using var rewardClaimScope = new QuestSystem.RewardClaimScope();

        var questSystem = this.GetSystem<QuestSystem>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var heroData = this.SendQuery(new HeroSaveQuery());
        var mission = heroData.CurrentMission;
        if (mission == null || mission.MissionEnum == MissionEnum.MaxMission ||
            !mission.IsMissionComplete)
            return;
        if (!this.GetSystem<QuestSystem>().TryConcludeQuestRewards(mission.RewardItemIds.ToArray(), mission.RewardItemAmounts.ToArray(), InventoryType.Inventory))
            return;

        //发奖励
        for (var i = 0; i < mission.RewardItemIds.Count; i++)
        {
            var rewardItem = itemManageSystem.GenerateItem(mission.RewardItemIds[i], 1, heroData.HeroLevel.CurLevel);
            //领取一阶段奖励后替换启动大宝珠
            if (this.SendQuery(new HeroSaveQuery()).CurrentMission.MissionEnum == MissionEnum.StoryStage14 &&
                rewardItem.ItemID == ItemDB.SupportGem)
            {
                (rewardItem as SupportGem).SupportGemID = SupportGemDB.AutoClickSup;
            }

            //蛋初始化孵化度
            if (rewardItem.ItemID == ItemDB.Egg)
            {
                (rewardItem as Egg).CurrentHatch = (rewardItem as Egg).HatchThreshold;
            }

            if (rewardItem.ItemID == ItemDB.MassarceTicket)
            {
                (rewardItem as MassarceTicket).EnemyLevel = 10;
            }
            
            // Ids and amounts are read by the same index, so the amounts list needs at least as
            // many entries as the ids list.
            itemManageSystem.AddItem(rewardItem, mission.RewardItemAmounts[i]);

        }
        // 给下一个任务
        questSystem.ConcludeMission();
    }
}
