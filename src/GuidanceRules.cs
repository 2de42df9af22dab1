/*
 * Decides whether a guidance topic should be offered to the player and which panel teaches it.
 * Eligible is the main gate: it reads the selected hero through Hero, checks mission progress with
 * RequiredMission and MissionAllows, checks function or challenge unlocks with Unlocked, then the
 * game state, and finally conditions specific to each topic. Topic groups such as modes and first
 * steps are partly decided by enum ranges, so the declaration order of GuidanceTopic matters.
 * Unlocked, FindCraftItem and Eligible return false or null when no hero is loaded.
 */
using System.Linq;
using QFramework;
using UnityEngine;

public static class GuidanceRules
{
    public static HeroSaveData Hero
    {
        get
        {
            var save = Architecture<GameCore>.Interface.GetModel<GameCoreModel>().GameSaveData;
            int index = Architecture<GameCore>.Interface.GetModel<PlayerModel>().SelectSaveIdx;
            // Yields null when the save, its hero array or the selected index is missing or out of
            // range; for example, a SelectSaveIdx of -1 gives null.
            return save != null && save.HeroSaveDatas != null && index >= 0 && index < save.HeroSaveDatas.Length
                ? save.HeroSaveDatas[index] : null;
        }
    }

    /// <summary>
    /// Depends on enum order: every value declared from Story through DemonAbyss, inclusive, counts
    /// as a mode.
    /// </summary>
    public static bool IsMode(GuidanceTopic topic) => topic >= GuidanceTopic.Story && topic <= GuidanceTopic.DemonAbyss;
    /// <summary>
    /// Covers every topic declared at or after TalentPoint, except the three craft topics.
    /// </summary>
    public static bool IsFirstStep(GuidanceTopic topic) => topic >= GuidanceTopic.TalentPoint && !IsCraft(topic);
    public static bool IsCraft(GuidanceTopic topic)
        => topic == GuidanceTopic.PotionCraft || topic == GuidanceTopic.EggCraft || topic == GuidanceTopic.EquipmentCraft;
    /// <summary>
    /// None of these topics has an entry in RequiredMission, so MissionAllows lets them through
    /// without any mission.
    /// </summary>
    public static bool IsDiscovery(GuidanceTopic topic) => topic == GuidanceTopic.SoulSkill || topic == GuidanceTopic.PetEquip
        || topic == GuidanceTopic.PetPosition || topic == GuidanceTopic.CareerTalent || topic == GuidanceTopic.PotionEquip
        || topic == GuidanceTopic.PetInspect || topic == GuidanceTopic.PetExpedition
        || topic == GuidanceTopic.CloakInspect || topic == GuidanceTopic.TrinketInspect;

    /// <summary>
    /// MissionAllows compares the result with &gt;=, so a topic opens once the current mission
    /// reaches this value or any later enum value; null means the topic has no mission gate.
    /// </summary>
    public static MissionEnum? RequiredMission(GuidanceTopic topic)
    {
        switch (topic)
        {
            case GuidanceTopic.EquipmentCraft: return MissionEnum.PolishItem;
            case GuidanceTopic.EggBuy: return MissionEnum.BuyEgg;
            case GuidanceTopic.FusionCollect: return MissionEnum.MergeEgg;
            case GuidanceTopic.BlackMarketBuy: return MissionEnum.BuyFromBlackMarket;
            case GuidanceTopic.StoryStageSelect: return MissionEnum.StoryStage12;
            case GuidanceTopic.StoryChapterSelect: return MissionEnum.StoryStage21;
            case GuidanceTopic.DifficultySelect: return MissionEnum.StoryStage35;
            case GuidanceTopic.AbyssFloorSelect: return MissionEnum.CompleteAbyss10;
            case GuidanceTopic.BossSelect: return MissionEnum.CompleteGoblinBoss;
            case GuidanceTopic.MissionClaim: return MissionEnum.StoryStage11;
            case GuidanceTopic.QuestClaim: return MissionEnum.AcceptQuest;
            case GuidanceTopic.EggHatch: return MissionEnum.StoryStage22;
            case GuidanceTopic.TalentPoint: return MissionEnum.LearnTalent;
            case GuidanceTopic.EquipmentEquip: return MissionEnum.EquipEquipment;
            case GuidanceTopic.SkillEquip: return MissionEnum.EquipSkillStone;
            case GuidanceTopic.SupportGem: return MissionEnum.EquipSupportGem;
            case GuidanceTopic.PotionCraft: case GuidanceTopic.EggCraft: return MissionEnum.PolishItem;
            case GuidanceTopic.QuestAccept: return MissionEnum.AcceptQuest;
            case GuidanceTopic.PetFusion: return MissionEnum.MergeEgg;
            case GuidanceTopic.Story: return MissionEnum.StoryStage11;
            case GuidanceTopic.Adventure: return MissionEnum.CompleteAdventure;
            case GuidanceTopic.Abyss: return MissionEnum.CompleteAbyss;
            case GuidanceTopic.Boss: return MissionEnum.CompleteGoblinBoss;
        }
        return null;
    }

    public static bool MissionAllows(GuidanceTopic topic, MissionEnum? currentMission)
    {
        var required = RequiredMission(topic);
        // An ungated topic passes only if it is a discovery or the hero is at MaxMission; for
        // example, BattleClick has no entry, so it passes only at MaxMission.
        if (required == null) return IsDiscovery(topic) || currentMission == MissionEnum.MaxMission;
        // A hero with no current mission never passes a gated topic.
        return currentMission.HasValue && currentMission.Value >= required.Value;
    }

    /// <summary>
    /// True only when the given mission equals the topic's required one exactly; a null mission
    /// never matches.
    /// </summary>
    public static bool IsCurrentMission(GuidanceTopic topic, MissionEnum? mission)
        => mission.HasValue && RequiredMission(topic) == mission;

    public static bool AutoPanelAllows(GuidanceTopic topic, MissionEnum? mission, bool panelVisible,
                                       bool inventoryVisible, bool panelOffered)
    {
        // A topic passes if it is a first step, its panel is visible, or the inventory is visible
        // for the paired topics. SkillEquip and SupportGem also need their mission to be the
        // current one, while SoulSkill and PetEquip do not. When the panel was already offered,
        // the topic must also be the current mission.
        bool currentMission = IsCurrentMission(topic, mission);
        bool gemPair = currentMission && inventoryVisible && (topic == GuidanceTopic.SkillEquip || topic == GuidanceTopic.SupportGem);
        bool safePair = inventoryVisible && (topic == GuidanceTopic.SoulSkill || topic == GuidanceTopic.PetEquip);
        return (IsFirstStep(topic) || panelVisible || gemPair || safePair) && (!panelOffered || currentMission);
    }

    public static bool Unlocked(GuidanceTopic topic)
    {
        var hero = Hero;
        if (hero == null) return false;
        // Maps a topic to the function flag that must be unlocked; the enum's integer value
        // indexes UnlockedFunctionTypes.
        var function = IsCraft(topic) ? FunctionType.BlackSmith
            : topic == GuidanceTopic.SkillEquip || topic == GuidanceTopic.SupportGem || topic == GuidanceTopic.SoulSkill
                ? FunctionType.SkillBook
            : topic == GuidanceTopic.PetEquip || topic == GuidanceTopic.PetPosition ? FunctionType.PetEquip
            : topic == GuidanceTopic.PetFusion ? FunctionType.PetShop : FunctionType.None;
        if (function != FunctionType.None)
            return hero.UnlockedFunctionTypes != null && (int)function < hero.UnlockedFunctionTypes.Length
                && hero.UnlockedFunctionTypes[(int)function];
        // Scans challenge values 0 through 6 and uses the first one that maps back to this topic;
        // its integer value indexes UnlockedChallengeTypes. A mode with no match falls through to
        // true.
        if (IsMode(topic))
            for (int type = 0; type < 7; type++)
                if (FromChallenge((ChallengeType)type) == topic)
                    return hero.UnlockedChallengeTypes != null
                        && type < hero.UnlockedChallengeTypes.Length && hero.UnlockedChallengeTypes[type];
        // Topics with neither a function nor a challenge mapping have no unlock gate.
        return true;
    }

    public static bool Matches(Item item, GuidanceTopic topic)
    {
        // Any topic other than EggCraft and PotionCraft matches equipment that is not a potion.
        return topic == GuidanceTopic.EggCraft ? item is Egg
            : topic == GuidanceTopic.PotionCraft ? item is Potion
            : item is Equipment && !(item is Potion);
    }

    /// <summary>
    /// Searches the main, potion and equipped inventories in that order. It returns the first
    /// available slot whose item matches the topic and can be polished. With requireMaterials, the
    /// slot also needs an owned MagicStone or RefineStone that applies to the item, plus enough
    /// shared gold.
    /// </summary>
    public static InventorySlot FindCraftItem(GuidanceTopic topic, bool requireMaterials)
    {
        var hero = Hero;
        if (hero == null) return null;
        var items = Architecture<GameCore>.Interface.GetSystem<ItemManageSystem>();
        var craft = Architecture<GameCore>.Interface.GetSystem<CraftSystem>();
        foreach (var inventory in new[] { hero.Inventory, hero.PotionInventory, hero.EquippedInventory })
            foreach (var slot in inventory.Slots)
            {
                if (!slot.IsAvaliable || !Matches(slot.Item, topic) || !craft.CanCraftItemInMode(slot.Item, CraftMode.Polish)) continue;
                if (!requireMaterials) return slot;
                bool material = new[] { ItemDB.MagicStone, ItemDB.RefineStone }.Any(id =>
                    items.GetMaterialAmount(id) > 0 && craft.CanMaterialAvailable(id, slot.Item));
                // The gold needed is ceil(30 × 1.7^tier); tier 0 gives 30, and tier 2 gives 30 ×
                // 2.89 = 86.7, which rounds up to 87. Items without a tier need 2200.
                int gold = slot.Item is IHasTier tiered ? Mathf.CeilToInt(30f * Mathf.Pow(1.7f, tiered.GetTier())) : 2200;
                if (material && Architecture<GameCore>.Interface.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) >= gold)
                    return slot;
            }
        return null;
    }

    /// <summary>
    /// With soul true, only SoulStone items count; with false, any other stone counts. Either way
    /// the stone needs a non-negative SkillID.
    /// </summary>
    public static bool HasSkill(HeroSaveData hero, bool soul) => hero.SkillInventory.Slots.Any(s =>
        s.IsAvaliable && s.Item is SkillStone stone && stone.skill.SkillID >= 0
        && (stone.ItemID == ItemDB.SoulStone) == soul);
    public static bool HasCompatibleSupport(HeroSaveData hero) => CompatibleSupportIndex(hero) >= 0;
    /// <summary>
    /// Returns the SlotIdx of the first skill stone that can take one of the hero's unlocked gems
    /// from the main inventory, or -1. A candidate limits the search to that gem.
    /// </summary>
    public static int CompatibleSupportIndex(HeroSaveData hero, SupportGem candidate = null)
    {
        var skillSystem = Architecture<GameCore>.Interface.GetSystem<SkillSystem>();
        foreach (var gemSlot in hero.Inventory.Slots)
        {
            if (!(gemSlot.Item is SupportGem gem) || gem.SupportGemID < 0 || gem.IsLocked || (candidate != null && gem != candidate)) continue;
            var config = skillSystem.GetSupportGemConfig(gem.SupportGemID);
            foreach (var skillSlot in hero.SkillInventory.Slots)
            {
                if (!(skillSlot.Item is SkillStone stone) || stone.skill.SkillID < 0) continue;
                // The skill needs a free available support slot, and it must not already hold a
                // gem with the same ID.
                if (!stone.skill.SupportGems.Slots.Any(s => s.IsAvaliable && s.Item == null)
                    || stone.skill.ContainsSupportGem(gem.SupportGemID)) continue;
                var tags = skillSystem.GetSkillConfig(stone.skill.SkillID).Tags;
                // A gem that requires SkillTag.None fits any skill; otherwise the skill must share
                // at least one required tag.
                if (config.RequireTag.Contains(SkillTag.None)
                    || tags.Intersect(config.RequireTag).Any())
                    return skillSlot.SlotIdx;
            }
        }
        return -1;
    }

    public static bool Eligible(GuidanceTopic topic)
    {
        var hero = Hero;
        // The mission and unlock gates come first, so no later check can bring back a topic they
        // reject.
        if (hero == null || !MissionAllows(topic, hero.CurrentMission?.MissionEnum) || !Unlocked(topic)) return false;
        bool battle = GameCore.GameState.Value == GameStates.Battle;
        // BattleClick and PotionUse are judged only in battle; every other topic needs the main
        // screen.
        if (topic == GuidanceTopic.BattleClick) return battle;
        if (topic == GuidanceTopic.PotionUse) return battle && UsefulPotionSlot() >= 0;
        if (GameCore.GameState.Value != GameStates.MainScreen) return false;
        if (IsFirstStep(topic))
            return !GuidanceFirstSteps.KnownCompleted(topic)
                && GuidanceFirstSteps.TryTarget(topic, out _, out _, out _);
        if (IsCraft(topic)) return FindCraftItem(topic, true) != null;
        // MissionAllows has already passed, so a mode with no RequiredMission entry is never
        // eligible here.
        if (IsMode(topic)) return RequiredMission(topic) != null;
        // SupportGem also qualifies when the hero has a normal skill and a gem with a negative
        // SupportGemID. PetFusion needs at least two unlocked pets in the main inventory. Unlisted
        // topics are never eligible.
        return topic switch
        {
            GuidanceTopic.SkillEquip => HasSkill(hero, false) || hero.Inventory.Slots.Any(s => s.Item is SkillStone more && more.ItemID == ItemDB.SkillStone),
            GuidanceTopic.SupportGem => HasCompatibleSupport(hero) || (HasSkill(hero, false) && hero.Inventory.Slots.Any(s => s.Item is SupportGem gem && gem.SupportGemID < 0)),
            GuidanceTopic.SoulSkill => HasSkill(hero, true) || hero.Inventory.Slots.Any(s => s.Item is SkillStone soul && soul.ItemID == ItemDB.SoulStone),
            GuidanceTopic.PetEquip => hero.Inventory.Slots.Any(s => s.Item is Pet) && hero.PetDeployInventory.Slots.Any(s => s.IsAvaliable && s.Item == null),
            GuidanceTopic.PetPosition => hero.PetDeployInventory.Slots.Any(s => s.IsAvaliable && s.Item is Pet),
            GuidanceTopic.PetFusion => hero.Inventory.Slots.Count(s => s.Item is Pet && !s.Item.IsLocked) >= 2,
            _ => false
        };
    }

    /// <summary>
    /// Returns 0 if the first living player unit is below max HP and potion 0 is usable, otherwise
    /// 1 if it is below max MP and potion 1 is usable, otherwise -1. HP is checked first.
    /// </summary>
    public static int UsefulPotionSlot()
    {
        var player = Architecture<GameCore>.Interface.GetModel<BattleStatsModel>().PlayerUnits?.FirstOrDefault(u => u != null && u.UnitType == BattleUnitType.Player && u.IsAlive);
        if (player == null) return -1;
        var battle = Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>();
        if (player.CurHp < player.UnitStats.MaxHP && battle.CanUsePotion(0)) return 0;
        return player.CurMp < player.UnitStats.MaxMP && battle.CanUsePotion(1) ? 1 : -1;
    }

    public static UIPanelType Panel(GuidanceTopic topic)
    {
        // First steps take their panel from GuidanceFirstSteps; every topic not matched below,
        // modes included, falls back to RaidEnter.
        if (IsFirstStep(topic)) return GuidanceFirstSteps.Panel(topic);
        if (IsCraft(topic)) return UIPanelType.BlackSmith;
        if (topic == GuidanceTopic.SkillEquip || topic == GuidanceTopic.SupportGem || topic == GuidanceTopic.SoulSkill) return UIPanelType.SkillBook;
        if (topic == GuidanceTopic.PetEquip || topic == GuidanceTopic.PetPosition) return UIPanelType.PetPanel;
        return topic == GuidanceTopic.PetFusion ? UIPanelType.PetShop : UIPanelType.RaidEnter;
    }

    /// <summary>
    /// Any tutorial type not listed maps to Story.
    /// </summary>
    public static GuidanceTopic FromLegacy(TutorialType type) => type switch
    {
        TutorialType.BattleTutorial => GuidanceTopic.BattleClick,
        TutorialType.SkillTutorial or TutorialType.SkillStoneTutorial => GuidanceTopic.SkillEquip,
        TutorialType.SupportGemTutorial => GuidanceTopic.SupportGem,
        TutorialType.SoulSkillTutorial => GuidanceTopic.SoulSkill,
        TutorialType.PetTutorial => GuidanceTopic.PetEquip,
        TutorialType.PetFusionTutorial => GuidanceTopic.PetFusion,
        TutorialType.AdventureTutorial => GuidanceTopic.Adventure,
        TutorialType.SecretRealmTutorial => GuidanceTopic.SecretRealm,
        TutorialType.MassacreTutorial => GuidanceTopic.Massacre,
        TutorialType.BossFightTutorial => GuidanceTopic.Boss,
        TutorialType.AbyssTutorial => GuidanceTopic.Abyss,
        TutorialType.DemonAbyssTutorial => GuidanceTopic.DemonAbyss,
        _ => GuidanceTopic.Story
    };

    /// <summary>
    /// Unlisted challenge types map to Story; among the seven values Unlocked scans, at least one
    /// therefore resolves to Story.
    /// </summary>
    public static GuidanceTopic FromChallenge(ChallengeType type) => type switch
    {
        ChallengeType.Adventure => GuidanceTopic.Adventure,
        ChallengeType.LimitTimeKill => GuidanceTopic.Massacre,
        ChallengeType.Abyss => GuidanceTopic.Abyss,
        ChallengeType.BossChanllenge => GuidanceTopic.Boss,
        ChallengeType.SecretRealm => GuidanceTopic.SecretRealm,
        ChallengeType.DemonicAbyss => GuidanceTopic.DemonAbyss,
        _ => GuidanceTopic.Story
    };
}
