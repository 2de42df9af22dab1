/*
 * Runs the quest board and the mission chain for whichever save slot PlayerModel currently
 * selects, and every method reads and writes that slot's HeroSaveData through the selected index.
 * GenerateQuest rolls board quests by calling the type, quality, difficulty, target and reward
 * helpers in turn. TryTrackQuest and AbandonQuest move the same Quest objects between
 * AvailableQuests and the TrackQuests slots, and UpdateQuestProgress advances tracked quests when
 * callers report activity. TryCompleteMission flags the current mission, and ConcludeMission
 * applies its unlocks and asks GenerateMission for the mission with the next enum value. Changes
 * are announced through QFramework events, so the UI can redraw single board or track slots.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// A QFramework system: it reaches models and other systems through GetModel and GetSystem and
/// announces each change with SendEvent.
/// </summary>
public class QuestSystem : AbstractSystem
{
    /// <summary>
    /// Filled once in OnInit. PlayerModel supplies the selected save index and the current world
    /// difficulty, GameCoreModel holds the save data, and BattleStatsModel describes the battle
    /// that just ran (challenge type, boss grade, story position).
    /// </summary>
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;
    private BattleStatsModel _BattleStatsModel;
    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
    }


    /// <summary>
    /// Returns a track slot when isAccept is true and a board slot otherwise. An empty track slot
    /// comes back as null, and an index outside the array throws.
    /// </summary>
    public Quest GetQuest(int questIndex, bool isAccept = false)
    {
        if (isAccept)
        {
            return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].TrackQuests[questIndex];
        }
        else
        {
            return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].AvailableQuests[questIndex];
        }
    }

    /// <summary>
    /// Reports the tracked Quest's own IsCompleted flag. An empty (null) slot counts as not
    /// complete instead of throwing.
    /// </summary>
    public bool CheckQuestComplete(int questIndex)
    {
        Quest quest = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].TrackQuests[questIndex];
        if (quest == null)
        {
            return false;
        }

        return quest.IsCompleted;

    }

    /// <summary>
    /// Puts the board quest into the first empty track slot, so both arrays then refer to one Quest
    /// object and its progress is visible from either. Returns false and changes nothing when every
    /// track slot is occupied.
    /// </summary>
    public bool TryTrackQuest(int questIndex)
    {
        var availableQuests = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].AvailableQuests;
        var trackQuests = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].TrackQuests;
        // Slots are scanned from index 0, so the lowest free slot is the one that gets filled.
        for (int i = 0; i < trackQuests.Length; i++)
        {
            if (trackQuests[i] == null)
            {
                trackQuests[i] = availableQuests[questIndex];
                this.SendEvent<QuestTrackModifyEvent>(new QuestTrackModifyEvent(i));
                // The status is set on the shared object, so the board entry shows as tracked too.
                // The two events let the track panel and the board slot refresh separately.
                availableQuests[questIndex].QuestStatus = QuestStatus.Track;
                this.SendEvent<QuestModifyEvent>(new QuestModifyEvent(questIndex));
                return true;
            }
        }

        return false;


    }

    /// <summary>
    /// Empties a track slot and, if the quest still sits on the board, marks it available there
    /// again. For an already empty slot, quest is null, the board lookup is skipped and only the
    /// track event goes out.
    /// </summary>
    public void AbandonQuest(int questIndex)
    {
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        var quest = heroSaveData.TrackQuests[questIndex];
        heroSaveData.TrackQuests[questIndex] = null;
        this.SendEvent<QuestTrackModifyEvent>(new QuestTrackModifyEvent(questIndex));
        // The board holds the same Quest object, so it is offered again unless a reroll has
        // already replaced it.
        var boardIndex = quest == null ? -1 : System.Array.IndexOf(heroSaveData.AvailableQuests, quest);
        // With boardIndex -1 the Quest keeps whatever status it had, and neither array refers to
        // it any more.
        if (boardIndex >= 0)
        {
            quest.QuestStatus = QuestStatus.Avaliable;
            this.SendEvent<QuestModifyEvent>(new QuestModifyEvent(boardIndex));
        }
    }

    /// <summary>
    /// Builds one board quest. The type is chosen first because the difficulty, target and rewards
    /// all depend on it. Rewards come last because GenerateRewardItems reads the finished quest's
    /// type, quality and target.
    /// </summary>
    public Quest GenerateQuest(QuestRefreshType questRefreshType)
    {
        //确定任务类型

        var questType = GenerateQuestType();
        var qualityType = QualityType.Normal;
        // A Legend refresh skips the roll and always gives Legend quality.
        if (questRefreshType == QuestRefreshType.Legend)
        {
            qualityType = QualityType.Legend;
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so the roll is 0–999: 0 gives
            // Legend (1 in 1000), 1–19 Epic (19), 20–219 Rare (200) and 220–999 Normal (780).
            var rollNumber = UnityEngine.Random.Range(0, 1000);
            if (rollNumber < 1)
            {
                qualityType = QualityType.Legend;
            }
            else if (rollNumber < 20)
            {
                qualityType = QualityType.Epic;
            }
            else if (rollNumber < 220)
            {
                qualityType = QualityType.Rare;
            }
            else
            {
                qualityType = QualityType.Normal;
            }

            // A Super refresh replaces the tiered result using the same roll: 0–50 gives Legend
            // (51 in 1000) and 51–999 gives Epic. Super therefore never yields Rare or Normal.
            if (questRefreshType == QuestRefreshType.Super)
            {
                if (rollNumber <= 50)
                {
                    qualityType = QualityType.Legend;
                }
                else
                {
                    qualityType = QualityType.Epic;
                }
            }
        }
        //传说 1 ‰ 史诗 2% 稀有 20% 普通 78%
        var reqWorldDifficulty = GenerateReqWorldDifficulty(questType, qualityType);

        var targetNum = GenerateQuestTargetNum(questType, qualityType);

        var quest = new Quest(questType, targetNum, qualityType, reqWorldDifficulty);

        GenerateRewardItems(quest);

        return quest;


    }

    /// <summary>
    /// Maps quality to a boss grade for KillBoss quests only: Epic gives the second grade, Legend
    /// the third, and Normal, Rare and every other quest type the first. GetQuestBossDiffGrad
    /// applies the same quality mapping without checking the quest type.
    /// </summary>
    public BossDiffGrad GenerateBossDiffGrad(QuestType questType, QualityType qualityType)
    {
        if (questType != QuestType.KillBoss)
        {
            return BossDiffGrad.BossDiffGradFirst;
        }

        var result = BossDiffGrad.BossDiffGradFirst;
        switch (qualityType)
        {
            case QualityType.Epic:
                result = BossDiffGrad.BossDiffGradSecond;
                break;
            case QualityType.Legend:
                result = BossDiffGrad.BossDiffGradThird;
                break;
        }

        return result;
    }

    /// <summary>
    /// Abyss quests require Easy whatever their quality. Any other type requires Hard for Rare,
    /// Epic or Legend and Easy for Normal. UpdateQuestProgress ignores a quest until the player's
    /// world difficulty reaches this value.
    /// </summary>
    public Difficulty GenerateReqWorldDifficulty(QuestType questType, QualityType quality)
    {
        if (questType == QuestType.CompleteAbyss)
        {
            return Difficulty.Easy;
        }

        if (quality == QualityType.Rare)
        {
            return Difficulty.Hard;
        }

        if (quality == QualityType.Epic)
        {
            return Difficulty.Hard;
        }

        if (quality == QualityType.Legend)
        {
            return Difficulty.Hard;
        }

        return Difficulty.Easy;

    }

    /// <summary>
    /// Picks a quest type with equal odds from the types the selected hero can pursue. KillBoss and
    /// KillMonster are always in the list, and each unlocked challenge mode adds one more type.
    /// </summary>
    public QuestType GenerateQuestType()
    {
        var curSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        var questTypeEnumValues = new List<QuestType>()
        {
            QuestType.KillBoss,
            QuestType.KillMonster,
        };

        // UnlockedChallengeTypes is indexed by the ChallengeType enum's numeric value, so the
        // array must reach the highest value used here.
        if (curSaveData.UnlockedChallengeTypes[(int)ChallengeType.Abyss])
        {
            questTypeEnumValues.Add(QuestType.CompleteAbyss);
        }

        if (curSaveData.UnlockedChallengeTypes[(int)ChallengeType.Adventure])
        {
            questTypeEnumValues.Add(QuestType.CompleteAdventure);
        }

        if (curSaveData.UnlockedChallengeTypes[(int)ChallengeType.BossChanllenge])
        {
            questTypeEnumValues.Add(QuestType.KillTargetBoss);
        }

        // The exclusive upper bound makes every list entry equally likely. With all three modes
        // unlocked, each of the five types has a 1 in 5 chance.
        return questTypeEnumValues[Random.Range(0, questTypeEnumValues.Count)];


    }
    /// <summary>
    /// 决定任务目标数量
    /// </summary>
    /// <param name="questType"></param>
    /// <param name="qualityType"></param>
    /// <returns></returns>
    public int GenerateQuestTargetNum(QuestType questType, QualityType qualityType)
    {
        var result = 0;
        // Quality sets a multiplier of 1 (Normal), 2 (Rare), 5 (Epic) or 10 (Legend) for the
        // count-based types. For example, an Epic KillMonster quest needs 100 × 5 = 500 kills and
        // a Rare CompleteAdventure quest needs 3 × 2 = 6 runs.
        var qualityBonus = 1;
        switch (qualityType)
        {
            case QualityType.Rare:
                qualityBonus = 2;
                break;
            case QualityType.Epic:
                qualityBonus = 5;
                break;
            case QualityType.Legend:
                qualityBonus = 10;
                break;
        }
        // The result means something different per type: a count for kills and adventures, a floor
        // for abyss quests and a unit id for KillTargetBoss. UpdateQuestProgress and GetQuestInfo
        // therefore branch on the type before using it.
        switch (questType)
        {
            case QuestType.KillMonster:
                result = 100 * qualityBonus;
                break;
            case QuestType.KillBoss:
                result = 10 * qualityBonus;
                break;
            case QuestType.CompleteAdventure:
                result = 3 * qualityBonus;
                break;
            case QuestType.CompleteAbyss:
                result = GenerateAbyssFloor(qualityType);
                break;
            case QuestType.KillTargetBoss:
                result = GenerateBossUnitId(qualityType);
                break;
            default:
                // Any other quest type gets a target of 1.
                result = 1;
                break;
        }

        return result;
    }

    /// <summary>
    /// Chooses one of six fixed boss unit ids with equal odds. The id becomes the quest's target
    /// number and is later compared with the unit id passed to UpdateQuestProgress.
    /// </summary>
    public int GenerateBossUnitId(QualityType qualityType)
    {
        var gobinLord = UnitDB.GoblinKingZombie;
        var werewolfBoss = UnitDB.WereWolfBoss;
        var bossMummyKing = UnitDB.BossMummyKing;
        var bossFireDragon = UnitDB.BossFireDragon;
        var bossBoneDragon = UnitDB.BossBoneDragon;
        var bossDemon = UnitDB.FinalBoss_Body;

        var ids = new int[] { gobinLord, werewolfBoss, bossMummyKing, bossFireDragon, bossBoneDragon, bossDemon };

        return ids[Random.Range(0, ids.Length)];
    }

    public int GenerateAbyssFloor(QualityType qualityType)
    {

        // Random.Range excludes the unlocked floor itself, so the base floor runs from 10 to one
        // below the hero's UnlockedAbyssFloor, and quality then adds 1, 2 or 3. With 25 floors
        // unlocked, a roll of 17 on an Epic quest asks for floor 19.
        var reqFloor = Random.Range(10, _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedAbyssFloor);
        switch (qualityType)
        {
            case QualityType.Rare:
                reqFloor += 1;
                break;
            case QualityType.Epic:
                reqFloor += 2;
                break;
            case QualityType.Legend:
                reqFloor += 3;
                break;
        }

        // The clamp keeps the floor at 1 or more. As a result, the default targetNumber of -1 in
        // UpdateQuestProgress never satisfies an abyss quest.
        if (reqFloor < 1)
        {
            reqFloor = 1;
        }

        return reqFloor;
    }

    /// <summary>
    /// 通用挑战类型更新
    /// </summary>
    /// <param name="questType"></param>
    public void UpdateQuestProgress(QuestType questType, int targetNumber = -1)
    {
        // Takes the type of activity just finished and, for abyss or target-boss quests, the floor
        // cleared or the boss unit id. Every tracked quest that passes the filters below gains
        // progress, so one call can advance several slots.
        var trackQuests = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].TrackQuests;
        //更新任务状态
        for (int i = 0; i < trackQuests.Length; i++)
        {
            // A quest is eligible only while it is below its threshold and while the player's
            // world difficulty is at least the quest's required one. Both difficulties are
            // compared as ints, so the Difficulty enum must stay ordered from easiest to hardest.
            if (trackQuests[i] != null && trackQuests[i].QuestType == questType
                          && trackQuests[i].QuestCurrentAmount < trackQuests[i].QuestTargetThreshold
                          && (int)trackQuests[i].ReqWorldDifficulty <= (int)_PlayerModel.WorldDifficulty)
            {
                //击杀boss任务进度
                if (trackQuests[i].QuestType == QuestType.KillTargetBoss && trackQuests[i].QuestTargetNumber != targetNumber)
                {
                    // A target-boss quest counts only the exact boss unit id it was rolled with.
                    continue;
                }

                // The boss grade implied by the quest's quality must not exceed the grade of the
                // boss just fought. A Legend quest, which needs the third grade, ignores kills at
                // the first or second grade.
                if (trackQuests[i].QuestType == QuestType.KillTargetBoss && (int)GetQuestBossDiffGrad(trackQuests[i].QualityType) > (int)_BattleStatsModel.BossModeInfo.BossDifficulty)
                {
                    continue;
                }

                // An abyss quest counts any clear at or above its floor: a floor-15 quest advances
                // on a reported floor 15 or 18 but not on 14.
                if (trackQuests[i].QuestType == QuestType.CompleteAbyss && trackQuests[i].QuestTargetNumber > targetNumber)
                {
                    continue;
                }

                // Outside boss challenges, each qualifying call adds one step of progress.
                var question = 1;

                // In the boss challenge mode, each qualifying call instead adds 5, 10 or 20
                // according to the current boss grade. This applies to any matching quest type,
                // not only KillTargetBoss.
                if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
                {
                    switch (_BattleStatsModel.BossModeInfo.BossDifficulty)
                    {
                        case BossDiffGrad.BossDiffGradFirst:
                            question = 5;
                            break;
                        case BossDiffGrad.BossDiffGradSecond:
                            question = 10;
                            break;
                        case BossDiffGrad.BossDiffGradThird:
                            question = 20;
                            break;
                    }
                }
                
                // The increment is not capped, so progress can pass the threshold: at 8 of 10, a
                // second-grade boss challenge adds 10 and leaves 18. The below-threshold check
                // above then stops any further progress.
                trackQuests[i].QuestCurrentAmount += question;
                this.SendEvent<QuestTrackModifyEvent>(new QuestTrackModifyEvent(i));
            }
        }



    }

    /// <summary>
    /// 任务的奖励物品有限随机
    /// </summary>
    /// <param name="quest"></param>
    public void GenerateRewardItems(Quest quest)
    {
        // Builds the reward list for a newly generated quest and writes it back as two arrays
        // aligned by index. A quest always gets two to five entries: gold or a talent point, an
        // optional ticket, an optional support gem, and one or two items from the three-way
        // choice.
        var rewardItems = new List<Item>();

        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();

        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        var heroLevel = heroSaveData.HeroLevel.CurLevel;

        var additionalRewards = true;

        // Talent points are handed out only while the hero has fewer than 21 extra points. From 21
        // on, Epic and Legend quests get gold like the others.
        if (heroSaveData.ExtraTalentPoints < 21)
        {
            // An Epic quest gets a talent point only when the utility's trigger check passes with
            // 20 in a 0–100 range. A Legend quest always gets one.
            if (quest.QualityType == QualityType.Epic && this.GetUtility<Utility>().IsSuccessTrigger(20, 0, 100))
            {
                rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.ComTalentPoint, 1, 1));
                additionalRewards = false;
            }
            if (quest.QualityType == QualityType.Legend)
            {
                rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.ComTalentPoint, 1, 1));
                additionalRewards = false;
            }
        }
 

        // Gold is skipped whenever a talent point was granted, so each quest carries exactly one
        // of the two.
        if (additionalRewards)
        {
            //任务奖励金钱
            rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.GoldStack, 1, 1));
        }
       
        

        //任务奖励抽卡券
        var massarceTicketProb = 0;

        var supportGemProb = 0;

        var basicResReward = ItemDB.MagicStone;

        // Quality sets the basic stone offered by the three-way choice and the percent chances of
        // a ticket and a support gem: Normal 0 and 0, Rare 20 and 0, Epic 50 and 15, Legend 100
        // and 5.
        switch (quest.QualityType)
        {
            case QualityType.Rare:
                basicResReward = ItemDB.MysticalStone;
                massarceTicketProb = 20;
                break;
            case QualityType.Epic:
                basicResReward = ItemDB.RefineStone;
                massarceTicketProb = 50;
                supportGemProb = 15;
                break;
            case QualityType.Legend:
                basicResReward = ItemDB.BlendingStone;
                massarceTicketProb = 100;
                supportGemProb = 5;
                break;
            default:
                break;
        }

        // The ticket also needs the LimitTimeKill challenge unlocked. Random.Range(0, 100) gives
        // 0–99, so a chance of 100 always succeeds and 0 never does. Its third GenerateItem
        // argument is the hero level, where most rewards here pass 1.
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].
            UnlockedChallengeTypes[(int)ChallengeType.LimitTimeKill]
            && Random.Range(0, 100) < massarceTicketProb)
        {
            rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.MassarceTicket, 1, heroLevel));
        }

        // The support gem rolls independently of the ticket, and GenerateSupportGemDropLv sets its
        // level.
        if (Random.Range(0, 100) < supportGemProb)
        {
            rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.SupportGem, 1, GenerateSupportGemDropLv(quest.QualityType)));
        }

        //三选一奖励
        var random = Random.Range(0, 3);

        // Exactly one of three rewards is picked with equal odds: an experience book, the
        // quality's basic stone, or a skill stone scaled to the hero's level.
        switch (random)
        {
            case 0:
                rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.ExperienceBook, 1, 1));
                break;
            case 1:
                rewardItems.Add(itemManageSystem.GenerateItem(basicResReward, 1, 1));
                if (quest.QualityType == QualityType.Rare)
                {
                    // Rare and Epic quests add a dust item by offsetting the first dust id by 0–5.
                    // This relies on six dust items having consecutive ids starting at
                    // NormalBraveDust or AdvancedBraveDust.
                    rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.NormalBraveDust + Random.Range(0, 6), 1, 1));
                }
                else if (quest.QualityType == QualityType.Epic)
                {
                    rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.AdvancedBraveDust + Random.Range(0, 6), 1, 1));
                }
                break;
            case 2:
                // The skill stone's level is the hero level plus a quality bonus.
                rewardItems.Add(itemManageSystem.GenerateItem(ItemDB.SkillStone, 1, GenerateSkillStoneDropLv(quest.QualityType)));
                break;
            default:
                break;
        }

        quest.RewardItems = new Item[rewardItems.Count];

        quest.RewardItems = rewardItems.ToArray();

        // Amounts are computed once the list is final and stored at the same index, so
        // RewardItems[i] always pairs with RewardItemAmounts[i].
        quest.RewardItemAmounts = new int[quest.RewardItems.Length];

        for (int i = 0; i < rewardItems.Count; i++)
        {
            quest.RewardItemAmounts[i] = GenerateRewardAmount(rewardItems[i].ItemID, quest);
        }


    }

    /// <summary>
    /// Turns one reward item into a count according to the item's configured type. Abyss quests
    /// scale amounts by floor / 20 + 1, so floor 30 gives 2.5 and floor 10 gives 1.5. Other quest
    /// types use 1.
    /// </summary>
    public int GenerateRewardAmount(int rewardId, Quest quest)
    {
        var result = 0;

        ItemType type = this.GetSystem<ItemManageSystem>().GetItemConfig(rewardId).Type;

        var amountBonus = quest.QuestType == QuestType.CompleteAbyss
            ? quest.QuestTargetNumber / 20f + 1f
            : 1f;
        switch (type)
        {
            case ItemType.CraftCurrency:
                // Craft currency is 2, or 3 with a 15% chance, multiplied by the bonus and
                // rounded. Mathf.RoundToInt rounds halves to the even number, so at floor 10 a 3
                // becomes 4.5 and then 4, while a 2 becomes 3.
                result = Mathf.RoundToInt((Random.Range(0, 100) < 15 ? 3 : 2) * amountBonus);
                break;
            case ItemType.Litter:
                // Litter items use the level- and quality-based formula in GenerateCurrencyAmount,
                // which also receives the abyss bonus.
                result = GenerateCurrencyAmount(rewardId, quest.QualityType, amountBonus);
                break;

            case ItemType.SkillStone:
                // Skill stones and every other type come as a single item; a skill stone's
                // strength was set by the level chosen when it was generated.
                result = 1;
                break;
            default:
                result = 1;
                break;
        }

        return result;

    }

    /// <summary>
    /// Hero level plus 0, 2, 5 or 10 by quality: a level-20 hero on an Epic quest gets a level-25
    /// skill stone.
    /// </summary>
    public int GenerateSkillStoneDropLv(QualityType qualityType)
    {
        var level = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel;

        switch (qualityType)
        {
            case QualityType.Rare:
                level += 2;
                break;
            case QualityType.Epic:
                level += 5;
                break;
            case QualityType.Legend:
                level += 10;
                break;
        }

        return level;
    }

    /// <summary>
    /// Epic quests give a level-30 support gem. Any other quality gives level 100, and since only
    /// Epic and Legend roll gems, in practice that means Legend.
    /// </summary>
    public int GenerateSupportGemDropLv(QualityType qualityType)
    {
        if (qualityType == QualityType.Epic)
        {
            return 30;
        }

        return 100;
    }

    /// <summary>
    /// Computes amounts for gold, experience books and configured currency items. The branches run
    /// one after another rather than as alternatives, so a later match overwrites an earlier
    /// result. An id that matches none keeps the starting value of 1.
    /// </summary>
    public int GenerateCurrencyAmount(int currencyID, QualityType qualityType, float amountBonus)
    {
        var result = 1;
        var itemConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(currencyID);
        var heroLevel = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel;
        if (currencyID == ItemDB.GoldStack)
        {
            switch (qualityType)
            {
                case QualityType.Normal:
                    // Gold is a quality base plus an amount per hero level, varied by ±5%,
                    // multiplied by the abyss bonus and rounded up. A level-10 hero on a Rare
                    // quest gets (150 + 120) × 0.95–1.05 = 256.5–283.5, so 257 to 284.
                    result = Mathf.CeilToInt((100 + 10 * heroLevel) * Random.Range(0.95f, 1.05f) * amountBonus);
                    break;
                case QualityType.Rare:
                    result = Mathf.CeilToInt((150 + 12 * heroLevel) * Random.Range(0.95f, 1.05f) * amountBonus);
                    break;
                case QualityType.Epic:
                    result = Mathf.CeilToInt((250 + 15 * heroLevel) * Random.Range(0.95f, 1.05f) * amountBonus);
                    break;
                case QualityType.Legend:
                    result = Mathf.CeilToInt((1000 + 30 * heroLevel) * Random.Range(0.95f, 1.05f) * amountBonus);
                    break;
                default: break;
            }
        }

        // Experience books are a fraction of the experience GetReqExpForLevel gives for a level:
        // 5%, 7%, 25% or 50% by quality, varied by ±5%. The abyss bonus is not applied here.
        if (currencyID == ItemDB.ExperienceBook)
        {
            var level = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel;
            
            var multipler = 0.05f;

            var heroLv = level.CurLevel;

            switch (qualityType)
            {
                case QualityType.Rare:
                    multipler = 0.07f;
                    break;
                case QualityType.Epic:
                    multipler = 0.25f;
                    break;
                case QualityType.Legend:
                    multipler = 0.5f;
                    break;
            }

            // Below Legend, the level used is capped at 70, so Normal to Epic books stop growing
            // past level 70. Legend uses the hero's real level.
            if(qualityType != QualityType.Legend)
            {
                heroLv = level.CurLevel <= 70 ? level.CurLevel : 70;
            }

            result = Mathf.CeilToInt(level.GetReqExpForLevel(heroLv) * (multipler * Random.Range(0.95f, 1.05f)));
            }

        // Currency items are chosen by their config's CurrencyType number. Types 1–6 give 50 plus
        // 2 per hero level and types 7–12 give 50 plus 1 per level, both multiplied by the bonus
        // and rounded up; at level 20 with no bonus that is 90 and 70. This runs after the gold
        // and experience branches, so it overrides them when their config falls in these ranges.
        if ((int)itemConfig.CurrencyType >= 1 && (int)itemConfig.CurrencyType <= 6)
        {
            result = Mathf.CeilToInt((50 + 2 * heroLevel) * amountBonus);
        }
        else if ((int)itemConfig.CurrencyType >= 7 && (int)itemConfig.CurrencyType <= 12)
        {
            result = Mathf.CeilToInt((50 + heroLevel) * amountBonus);
        }

        return result;

    }



    /// <summary>
    /// Returns 1 for every fragment type and quality.
    /// </summary>
    public int GenerateCraftFragmentAmount(ItemType fragmentType, QualityType qualityType)
    {
        return 1;
    }


    /// <summary>
    /// Gold without level scaling: the quality base (100, 150, 250 or 1000) varied by ±5% and
    /// rounded up, so Normal yields about 95 to 105. Unlike GenerateCurrencyAmount, it ignores the
    /// hero level and the abyss bonus.
    /// </summary>
    public int GenerateGoldAmount(QualityType qualityType)
    {
        var result = 0;

        switch (qualityType)
        {
            case QualityType.Normal:
                result = Mathf.CeilToInt(100 * Random.Range(0.95f, 1.05f));
                break;
            case QualityType.Rare:
                result = Mathf.CeilToInt(150 * Random.Range(0.95f, 1.05f));
                break;
            case QualityType.Epic:
                result = Mathf.CeilToInt(250 * Random.Range(0.95f, 1.05f));
                break;
            case QualityType.Legend:
                result = Mathf.CeilToInt(1000 * Random.Range(0.95f, 1.05f));
                break;
            default: break;
        }

        return result;
    }


    /// <summary>
    /// Marks the current mission complete when the reported activity satisfies it and otherwise
    /// does nothing; ConcludeMission moves on to the next mission. As in UpdateQuestProgress,
    /// targetNumber carries the abyss floor or the boss unit id.
    /// </summary>
    public void TryCompleteMission(QuestType questType, int targetNumber = -1)
    {
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        var curMission = heroSaveData.CurrentMission;

        // The player's world difficulty must be at least the mission's, so a clear on Normal does
        // not meet a Hard story mission.
        if (curMission.QuestType != questType || (int)curMission.ReqWorldDifficult > (int)_PlayerModel.WorldDifficulty)
        {
            return;
        }

        // Abyss missions accept any floor at or above their target.
        if (curMission.QuestType == QuestType.CompleteAbyss && curMission.TargetNumber > targetNumber)
        {
            return;
        }

        if (curMission.QuestType == QuestType.KillTargetBoss && curMission.TargetNumber != targetNumber)
        {
            return;
        }

        // Story progress is flattened to chapter × 5 + stage from the battle stats, and the
        // mission's target must not exceed it. Target 14 is met at chapter 2, stage 4 (2 × 5 + 4)
        // or later. The story missions in GenerateMission use targets 0 to 24 on this scale.
        if (curMission.QuestType == QuestType.CompleteStory && curMission.TargetNumber > _BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 + _BattleStatsModel.StoryModeInfo.CurrentStoryStage)
        {
            return;
        }

        // There is no check for a mission already marked complete, so every qualifying call sets
        // the flag again and resends MissionAchieveEvent.
        heroSaveData.CurrentMission.IsMissionComplete = true;

        this.SendEvent<MissionAchieveEvent>();
    }

    /// <summary>
    /// Finishes the current mission: sets the save-wide MissionCompleted flag when concluding
    /// CompleteAbyss60, applies any challenge or function unlock the hero lacks, then replaces
    /// CurrentMission with the mission for the next enum value. It neither grants rewards nor
    /// checks IsMissionComplete.
    /// </summary>
    public void ConcludeMission()
    {
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        var mission = heroSaveData.CurrentMission;
        if (heroSaveData.CurrentMission.MissionEnum == MissionEnum.CompleteAbyss60)
        {
            _GameCoreModel.GameSaveData.MissionCompleted = true;
        }

        // An unlock already held is skipped, so its event is not sent again and an existing quest
        // board is not rerolled.
        if (mission.UnlockChallengeType != ChallengeType.None && !heroSaveData.UnlockedChallengeTypes[(int)mission.UnlockChallengeType])
        {
            UnlockChallenge(mission.UnlockChallengeType);
        }

        //解锁新的功能按钮
        if (mission.UnlockFunctionType != FunctionType.None && !heroSaveData.UnlockedFunctionTypes[(int)mission.UnlockFunctionType])
        {
            UnlockFunction(mission.UnlockFunctionType);
        }


        // The chain follows MissionEnum's numeric order, so a new mission must get an enum value
        // between its neighbours. Any value without a case in GenerateMission produces the
        // MaxMission sentinel.
        GenerateMission(mission.MissionEnum + 1);

        this.SendEvent<MissionConcludeEvent>();
    }

    /// <summary>
    /// Sets the function flag on the selected save. Unlocking the quest board also fills it with a
    /// normal refresh before UnlockFunctionEvent goes out, so listeners see filled board slots.
    /// </summary>
    public void UnlockFunction(FunctionType unlockFunctionType)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedFunctionTypes[(int)unlockFunctionType] = true;
        if (unlockFunctionType == FunctionType.QuestBoard)
        {
            RefreshQuests();
        }
        this.SendEvent<UnlockFunctionEvent>(new UnlockFunctionEvent(unlockFunctionType));
    }

    /// <summary>
    /// Sets the challenge flag on the selected save. From then on GenerateQuestType can offer that
    /// mode's quest type, and for LimitTimeKill, GenerateRewardItems can grant tickets.
    /// </summary>
    public void UnlockChallenge(ChallengeType unlockChallengeType)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedChallengeTypes[(int)unlockChallengeType] = true;
        this.SendEvent<UnlockChallengeEvent>(new UnlockChallengeEvent(unlockChallengeType));
    }

    /// <summary>
    /// Builds the mission for one enum value and stores it as the selected save's CurrentMission,
    /// replacing the old one. Each case gives the quest type that completes it, a target number, an
    /// optional challenge and function to unlock, the lowest world difficulty that counts, and a
    /// fixed reward list.
    /// </summary>
    public void GenerateMission(MissionEnum missionEnum)
    {
        Mission mission;

        switch (missionEnum)
        {
            // Story targets use the chapter × 5 + stage scale checked in TryCompleteMission, so
            // StoryStage11 is 0 and StoryStage35 is 14.
            case MissionEnum.StoryStage11:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 0, ChallengeType.None,
                    FunctionType.Shop, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 100);
                AddMissionReward(mission, ItemDB.GoldStack, 100);
                break;
            case MissionEnum.LearnTalent:
                mission = new Mission(missionEnum, QuestType.LearnTalent, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 300);
                // The weapon id depends on the hero's career, and an unlisted career yields -1
                // here.
                AddMissionReward(mission, GetCareerWeapon(), 1);
                break;
            case MissionEnum.EquipEquipment:
                mission = new Mission(missionEnum, QuestType.EquipEquipment, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500);
                AddMissionReward(mission, ItemDB.GoldStack, 100);
                break;
            case MissionEnum.EquipSkillStone:
                mission = new Mission(missionEnum, QuestType.EquipSkillStone, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 800);
                AddMissionReward(mission, ItemDB.GoldStack, 100);
                break;
            case MissionEnum.StoryStage12:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 1, ChallengeType.None,
                    FunctionType.SkillBook, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                break;
            case MissionEnum.EquipSupportGem:
                mission = new Mission(missionEnum, QuestType.EquipSupportGem, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 2500);
                AddMissionReward(mission, ItemDB.SupportGem, 1);
                break;
            case MissionEnum.PolishItem:
                mission = new Mission(missionEnum, QuestType.PolishItem, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 2000);
                AddMissionReward(mission, ItemDB.MysticalStone, 1);
                break;
            case MissionEnum.StoryStage13:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 2, ChallengeType.None,
                    FunctionType.BlackSmith, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 1600);
                AddMissionReward(mission, ItemDB.MagicStone, 1);
                break;
            case MissionEnum.StoryStage14:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 3, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 2500);
                AddMissionReward(mission, ItemDB.SupportGem, 1);
                break;
            case MissionEnum.AcceptQuest:
                mission = new Mission(missionEnum, QuestType.AcceptQuest, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 12000);
                AddMissionReward(mission, ItemDB.GoldStack, 100);
                break;
            case MissionEnum.StoryStage15:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 4, ChallengeType.Adventure,
                    FunctionType.Bar, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 3000);
                AddMissionReward(mission, ItemDB.GoldStack, 1000);
                break;
            case MissionEnum.CompleteAdventure:
                mission = new Mission(missionEnum, QuestType.CompleteAdventure, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 6000);
                AddMissionReward(mission, ItemDB.MysticalStone, 1);
                break;
            case MissionEnum.StoryStage21:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 5, ChallengeType.None,
                    FunctionType.PetEquip, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 10000);
                AddMissionReward(mission, ItemDB.Egg, 1);
                break;
            case MissionEnum.StoryStage22:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 6, ChallengeType.None,
                    FunctionType.QuestBoard, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 12000);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.StoryStage23:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 7, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 20000);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                AddMissionReward(mission, ItemDB.MysticalStone, 1);
                break;
            case MissionEnum.StoryStage24:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 8, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 30000);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.StoryStage25:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 9, ChallengeType.SecretRealm,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 40000);
                AddMissionReward(mission, ItemDB.GoldStack, 2500);
                AddMissionReward(mission, ItemDB.SecretRealmStone_1, 1);
                break;
            case MissionEnum.StoryStage31:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 10, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 45000);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.StoryStage33:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 12, ChallengeType.LimitTimeKill,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 50000);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                AddMissionReward(mission, ItemDB.MassarceTicket, 1);
                break;
            case MissionEnum.StoryStage34:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 13, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.ExperienceBook, 55000);
                AddMissionReward(mission, ItemDB.SoulBook, 30);
                AddMissionReward(mission, ItemDB.SoulStone, 1);
                break;
            case MissionEnum.StoryStage35:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 14, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 60000);
                AddMissionReward(mission, ItemDB.SupportGem, 1);
                AddMissionReward(mission, ItemDB.MysticalStone, 1);
                break;
            case MissionEnum.HardAdventure:
                mission = new Mission(missionEnum, QuestType.CompleteAdventure, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.AbyssTicket, 1);
                break;
            case MissionEnum.CompleteAbyss:
                mission = new Mission(missionEnum, QuestType.CompleteAbyss, 1, ChallengeType.None,
                    FunctionType.BlackMarket, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.AscensionStone, 1);
                break;
            case MissionEnum.HardStoryStage35:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 14, ChallengeType.None,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.ExperienceBook, 80000);
                AddMissionReward(mission, ItemDB.GoldStack, 4000);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.NormalStoryStage41:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 15, ChallengeType.None,
                    FunctionType.PetShop, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 80000);
                AddMissionReward(mission, ItemDB.ChaosStone, 1);
                break;
            case MissionEnum.BuyEgg:
                mission = new Mission(missionEnum, QuestType.BuyEgg, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.MergeEgg:
                mission = new Mission(missionEnum, QuestType.MergeEgg, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.RefineStone, 1);
                break;
            case MissionEnum.NormalStoryStage42:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 16, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 80000);
                AddMissionReward(mission, ItemDB.ChaosStone, 1);
                break;
            case MissionEnum.NormalStoryStage43:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 17, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 100000);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                break;
            case MissionEnum.NormalStoryStage44:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 18, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 100000);
                AddMissionReward(mission, ItemDB.ChaosStone, 1);
                break;
            case MissionEnum.NormalStoryStage45:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 19, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 100000);
                AddMissionReward(mission, ItemDB.SupportGem, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.NormalStoryStage51:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 20, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500000);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.NormalStoryStage52:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 21, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500000);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.NormalStoryStage53:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 22, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500000);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.NormalStoryStage54:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 23, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500000);
                AddMissionReward(mission, ItemDB.SupportGem, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.NormalStoryStage55:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 24, ChallengeType.None,
                    FunctionType.None, Difficulty.Normal);
                AddMissionReward(mission, ItemDB.ExperienceBook, 500000);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.HardStoryStage51:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 20, ChallengeType.None,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.HardStoryStage52:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 21, ChallengeType.None,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.HardStoryStage53:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 22, ChallengeType.None,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.HardStoryStage54:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 23, ChallengeType.None,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.HardStoryStage55:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 24, ChallengeType.BossChanllenge,
                    FunctionType.None, Difficulty.Hard);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.GoblinTicket, 1);
                break;
            case MissionEnum.CompleteGoblinBoss:
                // Boss missions store a unit id as their target, and TryCompleteMission requires
                // an exact match with it.
                mission = new Mission(missionEnum, QuestType.KillTargetBoss, UnitDB.GoblinKingZombie, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.ExpertStoryStage51:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 20, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.ExpertStoryStage52:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 21, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.ExpertStoryStage53:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 22, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                AddMissionReward(mission, ItemDB.SkillStone, 1);
                break;
            case MissionEnum.ExpertStoryStage54:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 23, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.ExpertStoryStage55:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 24, ChallengeType.None,
                    FunctionType.None, Difficulty.Expert);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                AddMissionReward(mission, ItemDB.SoulBook, 30);
                break;
            case MissionEnum.BuyFromBlackMarket:
                mission = new Mission(missionEnum, QuestType.BuyFromBlackMarket, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.CompleteAbyss10:
                mission = new Mission(missionEnum, QuestType.CompleteAbyss, 10, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.CompleteAbyss20:
                mission = new Mission(missionEnum, QuestType.CompleteAbyss, 20, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.TortureStoryStage51:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 20, ChallengeType.None,
                    FunctionType.None, Difficulty.Torture);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.TortureStoryStage52:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 21, ChallengeType.None,
                    FunctionType.None, Difficulty.Torture);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.TortureStoryStage53:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 22, ChallengeType.None,
                    FunctionType.None, Difficulty.Torture);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.TortureStoryStage54:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 23, ChallengeType.None,
                    FunctionType.None, Difficulty.Torture);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.TortureStoryStage55:
                mission = new Mission(missionEnum, QuestType.CompleteStory, 24, ChallengeType.None,
                    FunctionType.None, Difficulty.Torture);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                AddMissionReward(mission, ItemDB.SoulBook, 40);
                break;
            case MissionEnum.CompleteFinalBoss:
                mission = new Mission(missionEnum, QuestType.KillTargetBoss, UnitDB.FinalBoss_Body, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.CuttingStone, 1);
                AddMissionReward(mission, ItemDB.BlendingStone, 1);
                break;
            case MissionEnum.CompleteAbyss40:
                mission = new Mission(missionEnum, QuestType.CompleteAbyss, 40, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.AdvanChaosStone, 1);
                AddMissionReward(mission, ItemDB.PerfectBlendStone, 1);
                break;
            case MissionEnum.CompleteAbyss60:
                mission = new Mission(missionEnum, QuestType.CompleteAbyss, 60, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                AddMissionReward(mission, ItemDB.AscensionStone, 1);
                break;
            // Any enum value without a case, including MaxMission itself, becomes the MaxMission
            // sentinel with no rewards. SkipAllMission stops when it reaches it.
            default:
                mission = new Mission(MissionEnum.MaxMission, QuestType.QuestMax, 0, ChallengeType.None,
                    FunctionType.None, Difficulty.Easy);
                break;
        }

        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].CurrentMission = mission;
    }

    /// <summary>
    /// Maps the hero's career to a starting weapon id: Ranger gets a bow, Mage a staff, and
    /// Warrior, Wanderer, Apprentice and Templar a sword.
    /// </summary>
    public int GetCareerWeapon()
    {
        var result = 0;

        switch (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].Career)
        {
            //战士
            case PlayerSpec.Warrior:
                result = ItemDB.IronSword;
                break;
            //游侠
            case PlayerSpec.Wanderer:
                result = ItemDB.IronSword;
                break;
            //猎人
            case PlayerSpec.Ranger:
                result = ItemDB.BaseBow;
                break;
            //初级法师
            case PlayerSpec.Apprentice:
                result = ItemDB.IronSword;
                break;
            //法师
            case PlayerSpec.Mage:
                result = ItemDB.BaseStaff;
                break;
            //圣殿骑士
            case PlayerSpec.Templar:
                result = ItemDB.IronSword;
                break;
            //没有
            default:
                // Any other career yields -1, which GenerateMission then stores as a reward id.
                result = -1;
                break;
        }

        return result;
    }

    /// <summary>
    /// Appends to two parallel lists that pair ids with amounts by index, so an id and its amount
    /// must always be added together.
    /// </summary>
    private void AddMissionReward(Mission mission, int itemId, int itemAmount)
    {
        mission.RewardItemIds.Add(itemId);
        mission.RewardItemAmounts.Add(itemAmount);
    }

    /// <summary>
    /// Concludes missions one after another until the chain reaches MaxMission, applying every
    /// unlock on the way, including the quest board refresh and the CompleteAbyss60 save flag. The
    /// loop ends because each conclusion moves to the next enum value, and every value without a
    /// case becomes MaxMission.
    /// </summary>
    public void SkipAllMission()
    {
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        while (heroSaveData.CurrentMission.MissionEnum != MissionEnum.MaxMission)
        {
            this.ConcludeMission();
        }

        // It then tops the shared soul points up to 100: a hero with 40 receives 60, and a hero at
        // 100 or more receives nothing.
        if (heroSaveData.AcquiredSoulPoints < 100)
        {
            this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.SoulPoint, 100 - heroSaveData.AcquiredSoulPoints);
        }



    }



    /// <summary>
    /// Composes the player-facing quest text from the GameInfoTable localization table. Keys are
    /// built from enum names, such as a difficulty name plus _Name or a quest type plus _Quest, so
    /// renaming an enum member means renaming its table entries too.
    /// </summary>
    public string GetQuestInfo(Quest quest)
    {
        var threshold = "";
        //挑战名称
        var challenge_name = "";
        //成就描述
        if (quest.QuestType != QuestType.CompleteAbyss)
        {
            // Quests other than abyss quests start with the required difficulty's name followed by
            // the DifficultyAboveHint text; abyss quests get no prefix.
            challenge_name = new LocalizedString("GameInfoTable",
                quest.ReqWorldDifficulty.ToString() + "_Name").GetLocalizedString() + new LocalizedString("GameInfoTable", "DifficultyAboveHint").GetLocalizedString();
        }

        if (quest.QuestType == QuestType.CompleteAbyss)
        {
            threshold = quest.QuestTargetNumber.ToString();
        }
        else if (quest.QuestType == QuestType.KillTargetBoss)
        {
            // For target-boss quests, the threshold text is the boss grade name for the quest's
            // quality plus the boss's localized name. The name is looked up through the unit
            // config of the id stored as the target number.
            var bossName = this.GetSystem<BattleManageSystem>().GetUnitConfig(quest.QuestTargetNumber).UnitName;
            threshold = new LocalizedString("GameInfoTable", GetQuestBossDiffGrad(quest.QualityType).ToString() + "_Name").GetLocalizedString() + " " + new LocalizedString("GameInfoTable", bossName + "_Name").GetLocalizedString();
        }
        else
        {
            // Count-based quests show QuestTargetThreshold, while abyss quests show their floor
            // number.
            threshold = quest.QuestTargetThreshold.ToString();
        }

        // The threshold string is passed as the format argument of the quest type's localized
        // template.
        return challenge_name + new LocalizedString("GameInfoTable", quest.QuestType + "_Quest").GetLocalizedString(threshold);
    }

    /// <summary>
    /// Checks whether the rewards fit in the main inventory; it grants nothing itself. Capacity is
    /// 50 slots for the base page plus 50 for each unlocked extra page, so one extra page gives
    /// 100. With 95 slots in use, rewards needing 6 more fail. rewardAmounts must have at least as
    /// many entries as rewardIDs.
    /// </summary>
    public bool TryConcludeQuestRewards(int[] rewardIDs, int[] rewardAmounts, InventoryType inventoryType)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        //计算出奖励需要占用的位置总数
        var reqItemCount = 0;

        var inventory = itemManageSystem.GetInventory(InventoryType.Inventory);

        for (int i = 0; i < rewardIDs.Length; i++)
        {
            reqItemCount += this.GetSystem<ItemManageSystem>().GetReqSlotForItem(rewardIDs[i], rewardAmounts[i], InventoryType.Inventory);
            // The check runs after each reward is added, so it stops at the first reward that
            // would overflow. Both modal callbacks simply close the window.
            if (reqItemCount + inventory.ItemCount > (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedExtraInventoryCount + 1) * 50)
            {
                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "BagNotEnough").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "",
                 () =>
                 {
                     SystemManager.instance.ModalWindow.ClosePanel();
                 }, () =>
                 {
                     SystemManager.instance.ModalWindow.ClosePanel();
                 }, null);
                return false;
            }
        }



        // Reaching this line means every reward fits; an empty rewardIDs array also returns true.
        return true;
    }

    /// <summary>
    /// Boss grade that a target-boss quest of this quality requires: Epic the second, Legend the
    /// third, any other quality the first. UpdateQuestProgress compares it with the grade just
    /// fought, and GetQuestInfo shows its name.
    /// </summary>
    public BossDiffGrad GetQuestBossDiffGrad(QualityType qualiTyType)
    {
        switch (qualiTyType)
        {
            case QualityType.Epic:
                return BossDiffGrad.BossDiffGradSecond;
            case QualityType.Legend:
                return BossDiffGrad.BossDiffGradThird;


        }

        return BossDiffGrad.BossDiffGradFirst;
    }

    /// <summary>
    /// Rerolls every board slot with the given refresh type and announces each slot. Tracked quests
    /// keep their own objects and progress; only the board entries are replaced.
    /// </summary>
    public void RefreshQuests(QuestRefreshType questRefreshType = QuestRefreshType.Normal)
    {
        var availableQuests = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].AvailableQuests;

        for (int i = 0; i < availableQuests.Length; i++)
        {
            availableQuests[i] = GenerateQuest(questRefreshType);
            this.SendEvent<QuestModifyEvent>(new QuestModifyEvent(i));
        }
    }

    /// <summary>
    /// Disposable scope for a using block: while it is open, TypeEventSystem listener exceptions go
    /// to Debug.LogException and IsActive reads true. Dispose puts back the handler that was set
    /// when the scope was created.
    /// </summary>
    public sealed class RewardClaimScope : System.IDisposable
    {
        /// <summary>
        /// The handler that was set at construction. Because each scope restores its own saved
        /// handler, nested scopes unwind correctly only when disposed in reverse order of creation.
        /// </summary>
        private readonly System.Action<System.Exception> _PreviousHandler;
        /// <summary>
        /// A single static flag shared by all scopes. Any construction sets it and any Dispose
        /// clears it; it is not counted per scope.
        /// </summary>
        public static bool IsActive { get; private set; }

        public RewardClaimScope()
        {
            _PreviousHandler = TypeEventSystem.ListenerExceptionHandler;
            IsActive = true;
            TypeEventSystem.ListenerExceptionHandler = UnityEngine.Debug.LogException;
        }

        public void Dispose()
        {
            TypeEventSystem.ListenerExceptionHandler = _PreviousHandler;
            IsActive = false;
        }
    }
}
