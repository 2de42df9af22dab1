/*
 * Stateless rule tables and helpers for pet cultivation: stat growth grades, merge materials with
 * their item and currency mappings, drop and expedition reward tiers, expedition timing, and
 * training. Training runs through a PetTrainingProgress value. AddTrainingProgress raises its
 * level from material progress, each level grants one training point, and SpendTrainingPoint
 * consumes a point after CanTrain checks the per-type caps. Reject-key methods return an empty
 * string when an action is allowed, and the matching Can methods test for that empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class PetCultivationRules
{
    public const int MaxMergeMaterialSelections = 2;
    public const int MaxPetStatsGrowthLevel = 3;
    public const int MaxInheritedPetStatsGrowthLevel = 2;
    public const int MaxTrainingLevel = 3;
    public const int MaxGrowthTrainingCount = 2;
    public const int MaxPropertyTrainingCount = 1;
    public const int MaxPassiveTrainingCount = 1;
    public const int ExpeditionTrainingFruitTaskMinutes = 180;
    private const int ExpeditionAverageBaseReward = 115;

    /// <summary>
    /// Maps a growth grade to a stat multiplier: 0 or below gives 1, 1 gives 1.3, 2 gives 2, and 3
    /// or above gives 2.5. GetPetStatsGrowthLabel uses the same breakpoints for B, A, S and S+.
    /// </summary>
    public static float GetPetStatsGrowthValue(int petStatsGrowthLevel)
    {
        switch (petStatsGrowthLevel)
        {
            case 1:
                return 1.3f;
            case 2:
                return 2f;
            default:
                return petStatsGrowthLevel > 0 ? 2.5f : 1f;
        }
    }

    /// <summary>
    /// Counts grades of 2 or higher, which are the ones labelled S or S+. A null array counts as
    /// zero.
    /// </summary>
    public static int CountSGrowth(int[] levels)
    {
        if (levels == null)
        {
            return 0;
        }
        return levels.Count(level => level >= 2);
    }

    /// <summary>
    /// Mode 0 sorts by the count of S grades, and mode k sorts by the grade at index k-1. A mode
    /// outside the array, or a null array, yields -1, which is below every real grade.
    /// </summary>
    public static int GrowthSortValue(int[] levels, int mode)
    {
        if (mode == 0)
        {
            return CountSGrowth(levels);
        }
        return levels != null && mode > 0 && mode <= levels.Length ? levels[mode - 1] : -1;
    }

    public static string GetPetStatsGrowthLabel(int petStatsGrowthLevel)
    {
        switch (petStatsGrowthLevel)
        {
            case 1:
                return "A";
            case 2:
                return "S";
            default:
                return petStatsGrowthLevel > 0 ? "S+" : "B";
        }
    }

    /// <summary>
    /// Caps an inherited grade at MaxInheritedPetStatsGrowthLevel, so a grade-3 (S+) parent passes
    /// on only grade 2.
    /// </summary>
    public static int GetInheritedPetStatsGrowthLevel(int petStatsGrowthLevel)
    {
        return Math.Min(petStatsGrowthLevel, MaxInheritedPetStatsGrowthLevel);
    }

    /// <summary>
    /// Tiers other than Low, Middle and High, including None, give a rate of 0.
    /// </summary>
    public static int GetMergeMaterialRate(PetMergeMaterialTier tier)
    {
        switch (tier)
        {
            case PetMergeMaterialTier.Low:
                return 30;
            case PetMergeMaterialTier.Middle:
                return 55;
            case PetMergeMaterialTier.High:
                return 80;
            default:
                return 0;
        }
    }

    /// <summary>
    /// nameof turns each case into the literal ItemDB member name, so itemName must equal that
    /// identifier exactly. Unknown names set both outputs to None and return false.
    /// </summary>
    public static bool TryGetMergeMaterial(string itemName, out PetMergeMaterialType type, out PetMergeMaterialTier tier)
    {
        switch (itemName)
        {
            case nameof(ItemDB.PetGrowthMaterialLow):
                type = PetMergeMaterialType.Growth; tier = PetMergeMaterialTier.Low; return true;
            case nameof(ItemDB.PetGrowthMaterialMiddle):
                type = PetMergeMaterialType.Growth; tier = PetMergeMaterialTier.Middle; return true;
            case nameof(ItemDB.PetGrowthMaterialHigh):
                type = PetMergeMaterialType.Growth; tier = PetMergeMaterialTier.High; return true;
            case nameof(ItemDB.PetPropertyMaterialLow):
                type = PetMergeMaterialType.Property; tier = PetMergeMaterialTier.Low; return true;
            case nameof(ItemDB.PetPropertyMaterialMiddle):
                type = PetMergeMaterialType.Property; tier = PetMergeMaterialTier.Middle; return true;
            case nameof(ItemDB.PetPropertyMaterialHigh):
                type = PetMergeMaterialType.Property; tier = PetMergeMaterialTier.High; return true;
            case nameof(ItemDB.PetPassiveMaterialLow):
                type = PetMergeMaterialType.Passive; tier = PetMergeMaterialTier.Low; return true;
            case nameof(ItemDB.PetPassiveMaterialMiddle):
                type = PetMergeMaterialType.Passive; tier = PetMergeMaterialTier.Middle; return true;
            case nameof(ItemDB.PetPassiveMaterialHigh):
                type = PetMergeMaterialType.Passive; tier = PetMergeMaterialTier.High; return true;
            default:
                type = PetMergeMaterialType.None; tier = PetMergeMaterialTier.None; return false;
        }
    }

    /// <summary>
    /// Inverse of TryGetMergeMaterial that returns item ids. An unknown type or a None tier falls
    /// through to -1.
    /// </summary>
    public static int GetMergeMaterialItemId(PetMergeMaterialType type, PetMergeMaterialTier tier)
    {
        switch (type)
        {
            case PetMergeMaterialType.Growth:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return ItemDB.PetGrowthMaterialLow;
                    case PetMergeMaterialTier.Middle: return ItemDB.PetGrowthMaterialMiddle;
                    case PetMergeMaterialTier.High: return ItemDB.PetGrowthMaterialHigh;
                }
                break;
            case PetMergeMaterialType.Property:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return ItemDB.PetPropertyMaterialLow;
                    case PetMergeMaterialTier.Middle: return ItemDB.PetPropertyMaterialMiddle;
                    case PetMergeMaterialTier.High: return ItemDB.PetPropertyMaterialHigh;
                }
                break;
            case PetMergeMaterialType.Passive:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return ItemDB.PetPassiveMaterialLow;
                    case PetMergeMaterialTier.Middle: return ItemDB.PetPassiveMaterialMiddle;
                    case PetMergeMaterialTier.High: return ItemDB.PetPassiveMaterialHigh;
                }
                break;
        }
        return -1;
    }

    /// <summary>
    /// Same type-and-tier grid as GetMergeMaterialItemId, mapped to shared currencies instead.
    /// Unmatched pairs give SharedCurrencyType.None.
    /// </summary>
    public static SharedCurrencyType GetMergeMaterialCurrencyType(PetMergeMaterialType type, PetMergeMaterialTier tier)
    {
        switch (type)
        {
            case PetMergeMaterialType.Growth:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return SharedCurrencyType.PetGrowthMaterialLow;
                    case PetMergeMaterialTier.Middle: return SharedCurrencyType.PetGrowthMaterialMiddle;
                    case PetMergeMaterialTier.High: return SharedCurrencyType.PetGrowthMaterialHigh;
                }
                break;
            case PetMergeMaterialType.Property:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return SharedCurrencyType.PetPropertyMaterialLow;
                    case PetMergeMaterialTier.Middle: return SharedCurrencyType.PetPropertyMaterialMiddle;
                    case PetMergeMaterialTier.High: return SharedCurrencyType.PetPropertyMaterialHigh;
                }
                break;
            case PetMergeMaterialType.Passive:
                switch (tier)
                {
                    case PetMergeMaterialTier.Low: return SharedCurrencyType.PetPassiveMaterialLow;
                    case PetMergeMaterialTier.Middle: return SharedCurrencyType.PetPassiveMaterialMiddle;
                    case PetMergeMaterialTier.High: return SharedCurrencyType.PetPassiveMaterialHigh;
                }
                break;
        }
        return SharedCurrencyType.None;
    }

    /// <summary>
    /// Checks run from the highest tier down, so a roll that qualifies for High never reaches the
    /// Middle check. For example, dropLevel 90 gives High with dice 5 and Middle with dice 20, and
    /// dropLevel 50 with dice 5 gives Middle. Below level 15 nothing drops.
    /// </summary>
    public static PetMergeMaterialTier GetMergeMaterialDropTier(int dropLevel, int dice)
    {
        if (dropLevel < 15)
        {
            return PetMergeMaterialTier.None;
        }
        if (dropLevel >= 80 && dice < 10)
        {
            return PetMergeMaterialTier.High;
        }
        if (dropLevel >= 45 && dice < 35)
        {
            return PetMergeMaterialTier.Middle;
        }
        return PetMergeMaterialTier.Low;
    }

    /// <summary>
    /// Negative minutes count as 0, and 90 minutes give 1.5 hours.
    /// </summary>
    public static float GetExpeditionHours(int minutes)
    {
        return Math.Max(0, minutes) / 60f;
    }

    public static PetMergeMaterialTier GetExpeditionMaterialTier(float hours)
    {
        if (hours >= 12f)
        {
            return PetMergeMaterialTier.High;
        }
        if (hours >= 6f)
        {
            return PetMergeMaterialTier.Middle;
        }
        return PetMergeMaterialTier.Low;
    }

    /// <summary>
    /// Shares the 6 and 12 hour breakpoints with GetExpeditionMaterialTier but adds Short from 2
    /// hours, and returns None below that.
    /// </summary>
    public static PetExpeditionTaskTier GetExpeditionTaskTier(float hours)
    {
        if (hours >= 12f)
        {
            return PetExpeditionTaskTier.Long;
        }
        if (hours >= 6f)
        {
            return PetExpeditionTaskTier.Middle;
        }
        if (hours >= 2f)
        {
            return PetExpeditionTaskTier.Short;
        }
        return PetExpeditionTaskTier.None;
    }

    /// <summary>
    /// Counts the task boundaries crossed by the added time, using integer division on both totals.
    /// For example, previous 170, added 20 and taskMinutes 180 give 190/180 - 170/180 = 1.
    /// taskMinutes is the divisor, so it must be nonzero.
    /// </summary>
    public static int GetCompletedExpeditionTaskCount(int previousMinutes, int addedMinutes, int taskMinutes)
    {
        return (previousMinutes + addedMinutes) / taskMinutes - previousMinutes / taskMinutes;
    }

    public static PetMergeMaterialTier[] GetCompletedExpeditionMaterialTiers(int previousMinutes, int addedMinutes)
    {
        int previous = Math.Max(0, previousMinutes);
        int current = previous + Math.Max(0, addedMinutes);
        // A task ends every 120 minutes, so task n ends at 2n hours. firstTask is the first
        // boundary after previous, and lastTask is the last one reached. For example, previous 300
        // and added 500 give current 800, tasks 3 to 6, hours 6, 8, 10 and 12, and tiers Middle,
        // Middle, Middle and High.
        int firstTask = previous / 120 + 1;
        int lastTask = current / 120;
        // When no boundary is crossed, lastTask equals firstTask - 1, so the count is 0 and an
        // empty array is returned.
        int taskCount = Math.Max(0, lastTask - firstTask + 1);
        PetMergeMaterialTier[] tiers = new PetMergeMaterialTier[taskCount];
        for (int i = 0; i < taskCount; i++)
        {
            tiers[i] = GetExpeditionMaterialTier((firstTask + i) * 2f);
        }
        return tiers;
    }

    /// <summary>
    /// Accumulates seconds in the caller's buffer and removes only whole minutes, keeping the
    /// remainder for the next call. For example, buffer 50 plus delta 75 gives 125, returns 2 and
    /// leaves 5. Negative deltas add nothing.
    /// </summary>
    public static int ConsumeWholeExpeditionMinutes(ref float seconds, float deltaSeconds)
    {
        seconds += Math.Max(0f, deltaSeconds);
        int minutes = (int)Math.Floor(seconds / 60f);
        if (minutes > 0)
        {
            seconds -= minutes * 60f;
        }
        return minutes;
    }

    /// <summary>
    /// Partial minutes are truncated, and an end at or before the start yields 0.
    /// </summary>
    public static int GetElapsedExpeditionMinutes(DateTime start, DateTime end)
    {
        return end <= start ? 0 : (int)(end - start).TotalMinutes;
    }

    public static int GetNextExpeditionTaskMinutes(int currentMinutes)
    {
        var taskMinutes = new[]
        {
            120,
            360,
            720
        };
        // The schedule repeats every 720 minutes, and the result is the time left to the next
        // checkpoint at 120, 360 or 720 within the cycle. For example, 400 gives 720 - 400 = 320,
        // and 800 wraps to 80 and gives 40.
        int minutes = Math.Max(0, currentMinutes) % 720;
        for (int i = 0; i < taskMinutes.Length; i++)
        {
            if (minutes < taskMinutes[i])
            {
                return taskMinutes[i] - minutes;
            }
        }
        return 120;
    }

    public static bool HasExtraExpeditionMergeMaterial(bool hasProperty, int roll)
    {
        // True only when the property is present and the roll is between 0 and 249.
        return hasProperty && roll >= 0 && roll < 250;
    }

    public static int GetExpeditionTrainingFruitChance(int fruitIndex, bool hasProperty = false)
    {
        int baseChance;
        switch (fruitIndex)
        {
            case 0:
                baseChance = 500;
                break;
            case 1:
                baseChance = 50;
                break;
            case 2:
                baseChance = 10;
                break;
            default:
                baseChance = 0;
                break;
        }
        // The property raises the base chance by half using integer arithmetic, capped at 1000:
        // 500 becomes 750, 50 becomes 75 and 10 becomes 15. Unknown fruit indexes keep a chance of
        // 0.
        return hasProperty
            ? Math.Min(1000, baseChance * 3 / 2)
            : baseChance;
    }

    /// <summary>
    /// Fruit indexes 0 to 2 match GetExpeditionTrainingFruitChance and the order of
    /// GetTrainingMaterialItemIds. Other indexes give -1.
    /// </summary>
    public static int GetExpeditionTrainingFruitItemId(int fruitIndex)
    {
        switch (fruitIndex)
        {
            case 0:
                return ItemDB.PetTrainingFruitLow;
            case 1:
                return ItemDB.PetTrainingFruitMiddle;
            case 2:
                return ItemDB.PetTrainingFruitHigh;
            default:
                return -1;
        }
    }

    public static PetExpeditionRewardPreview GetExpeditionRewardPreview(
        int petLevel,
        bool hasMoreRewards,
        bool hasMoreExp,
        bool hasMoreMarks = false)
    {
        // Gold and experience-book rates scale linearly with pet level from the base of 115. For
        // example, level 10 with more rewards gives round(115 × 10 × 1.1) = 1265. The
        // merge-material rate ignores level: it is 0.5, times 1.1 with more rewards and 1.25 with
        // more marks, for at most 0.6875.
        float rewardMultiplier = hasMoreRewards ? 1.1f : 1f;
        float expMultiplier = hasMoreExp ? 1.1f : 1f;
        return new PetExpeditionRewardPreview
        {
            GoldPerHour = (int)Math.Round(ExpeditionAverageBaseReward * petLevel * rewardMultiplier),
            ExperienceBookPerHour = (int)Math.Round(ExpeditionAverageBaseReward * petLevel * expMultiplier),
            MergeMaterialsPerHour = 0.5f * rewardMultiplier * (hasMoreMarks ? 1.25f : 1f),
        };
    }

    public static int[] CountExpeditionProperties(IEnumerable<PetProperty> properties)
    {
        // Counts are indexed by each property's integer value, so every property accepted by
        // IsExpeditionProperty must have a value below 17. Repeated properties are each counted,
        // and null yields all zeros.
        var counts = new int[17];
        if (properties == null)
        {
            return counts;
        }
        foreach (var property in properties)
        {
            if (IsExpeditionProperty(property))
            {
                counts[(int)property]++;
            }
        }
        return counts;
    }

    public static string[] GetExpeditionRewardCategoryKeys(IEnumerable<PetProperty> properties)
    {
        // A set removes duplicate properties before the lookups, and null is treated as no
        // properties.
        var petProperties = properties == null ? new HashSet<PetProperty>() : new HashSet<PetProperty>(properties);
        var keys = new List<string>
        {
            "PetExpeditionRewardCategoryGold",
            "PetExpeditionRewardCategoryExperienceBook",
            "PetExpeditionRewardCategoryGrowthMark",
            "PetExpeditionRewardCategoryPropertyMark",
            "PetExpeditionRewardCategoryPassiveMark",
            "PetExpeditionRewardCategoryTrainingFruit",
            "PetExpeditionRewardCategoryMagicStone",
            "PetExpeditionRewardCategoryRefineStone",
        };
        // The eight categories above are always listed. The optional ones follow in this fixed
        // order, each only when the pet has the matching property.
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetDust, "PetExpeditionRewardCategoryDust");
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetChaosStone, "PetExpeditionRewardCategoryChaosStone");
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetBlendStone, "PetExpeditionRewardCategoryBlendStone");
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetCuttingStone, "PetExpeditionRewardCategoryCuttingStone");
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetMysticStone, "PetExpeditionRewardCategoryMysticStone");
        AddExpeditionRewardCategory(keys, petProperties, PetProperty.GetLegendEquip, "PetExpeditionRewardCategoryLegendaryEquip");
        return keys.ToArray();
    }

    private static bool IsExpeditionProperty(PetProperty property)
    {
        // The range check relies on the enum declaring GetDust through GetLegendEquip
        // consecutively. Any value placed between them also counts as an expedition property.
        return property == PetProperty.PetExpeditionMoreMarks
            || property == PetProperty.PetExpeditionMoreTrainingFruits
            || (property >= PetProperty.GetDust && property <= PetProperty.GetLegendEquip);
    }

    private static void AddExpeditionRewardCategory(List<string> keys, HashSet<PetProperty> properties, PetProperty property, string key)
    {
        if (properties.Contains(property))
        {
            keys.Add(key);
        }
    }

    /// <summary>
    /// Training levels 0, 1, and 2 or above map to Low, Middle and High. Negative levels fall back
    /// to Low.
    /// </summary>
    public static PetMergeMaterialTier GetTrainingMaterialTier(int trainingLevel)
    {
        switch (trainingLevel)
        {
            case 0:
                return PetMergeMaterialTier.Low;
            case 1:
                return PetMergeMaterialTier.Middle;
            default:
                return trainingLevel > 0 ? PetMergeMaterialTier.High : PetMergeMaterialTier.Low;
        }
    }

    public static int[] GetTrainingMaterialItemIds()
    {
        return new[]
        {
            ItemDB.PetTrainingFruitLow,
            ItemDB.PetTrainingFruitMiddle,
            ItemDB.PetTrainingFruitHigh,
        };
    }

    public static int GetTrainingMaterialProgress(PetMergeMaterialTier tier)
    {
        switch (tier)
        {
            case PetMergeMaterialTier.Low:
                return 20;
            case PetMergeMaterialTier.Middle:
                return 75;
            case PetMergeMaterialTier.High:
                return 200;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Levels 0, 1, and 2 or above need 100, 200 and 400 progress. Negative levels need 100.
    /// Materials add 20, 75 or 200 by tier.
    /// </summary>
    public static int GetRequiredTrainingProgress(int trainingLevel)
    {
        switch (trainingLevel)
        {
            case 0:
                return 100;
            case 1:
                return 200;
            default:
                return trainingLevel > 0 ? 400 : 100;
        }
    }

    /// <summary>
    /// Index order 0 to 2 matches the fruit order in GetTrainingMaterialItemIds.
    /// </summary>
    public static int GetTrainingMaterialProgressByIndex(int index)
    {
        switch (index)
        {
            case 0:
                return GetTrainingMaterialProgress(PetMergeMaterialTier.Low);
            case 1:
                return GetTrainingMaterialProgress(PetMergeMaterialTier.Middle);
            case 2:
                return GetTrainingMaterialProgress(PetMergeMaterialTier.High);
            default:
                return 0;
        }
    }

    public static bool CanAddTrainingProgress(PetTrainingProgress progress)
    {
        return progress.Level < MaxTrainingLevel;
    }

    /// <summary>
    /// Returns false without changes at MaxTrainingLevel or for a non-positive amount. Surplus
    /// progress carries into the next level, so one large amount can raise several levels. For
    /// example, level 0 with 90 progress plus 200 reaches 290, spends 100 to reach level 1, then
    /// stops with 190, below the 200 needed.
    /// </summary>
    public static bool AddTrainingProgress(ref PetTrainingProgress progress, int amount)
    {
        if (!CanAddTrainingProgress(progress) || amount <= 0)
        {
            return false;
        }
        progress.Progress += amount;
        while (progress.Level < MaxTrainingLevel && progress.Progress >= GetRequiredTrainingProgress(progress.Level))
        {
            progress.Progress -= GetRequiredTrainingProgress(progress.Level);
            progress.Level++;
        }
        // Progress is cleared once the cap is reached, so no leftover remains at max level.
        if (progress.Level >= MaxTrainingLevel)
        {
            progress.Progress = 0;
        }
        return true;
    }

    public static int GetSpentTrainingPointCount(PetTrainingProgress progress)
    {
        return progress.GrowthCount + progress.PropertyCount + progress.PassiveCount;
    }

    public static int GetAvailableTrainingPointCount(PetTrainingProgress progress)
    {
        // Each training level grants one point, and points spent on any type reduce the pool. The
        // result never drops below 0.
        return Math.Max(0, progress.Level - GetSpentTrainingPointCount(progress));
    }

    /// <summary>
    /// Empty when no point is free. Otherwise it lists each type that is still under its count cap
    /// and allowed by the matching caller flag.
    /// </summary>
    public static List<PetTrainingType> GetAvailableTrainingTypes(PetTrainingProgress progress, bool canTrainGrowth, bool canTrainProperty, bool canTrainPassive)
    {
        var types = new List<PetTrainingType>();
        if (GetAvailableTrainingPointCount(progress) <= 0)
        {
            return types;
        }
        if (progress.GrowthCount < MaxGrowthTrainingCount & canTrainGrowth)
        {
            types.Add(PetTrainingType.Growth);
        }
        if (progress.PropertyCount < MaxPropertyTrainingCount & canTrainProperty)
        {
            types.Add(PetTrainingType.Property);
        }
        if (progress.PassiveCount < MaxPassiveTrainingCount & canTrainPassive)
        {
            types.Add(PetTrainingType.Passive);
        }
        return types;
    }

    public static bool CanUseTrainingChoice(PetTrainingProgress progress, PetTrainingType type)
    {
        return GetAvailableTrainingPointCount(progress) > 0 && CanTrain(progress, type);
    }

    public static PetMergeMaterialType GetTrainingMaterialType(PetTrainingType trainingType)
    {
        switch (trainingType)
        {
            case PetTrainingType.Growth:
                return PetMergeMaterialType.Growth;
            case PetTrainingType.Property:
                return PetMergeMaterialType.Property;
            case PetTrainingType.Passive:
                return PetMergeMaterialType.Passive;
            default:
                return PetMergeMaterialType.None;
        }
    }

    public static bool CanAddMergeMaterial(PetMergeMaterialSelection[] selections, PetMergeMaterialType type)
    {
        // Allowed exactly when GetMergeMaterialRejectKey returns an empty string.
        return string.IsNullOrEmpty(GetMergeMaterialRejectKey(selections, type));
    }

    /// <summary>
    /// A type may go into a slot when no other slot already holds it, so the slot's current
    /// occupant can be replaced, even by the same type. For example, [Growth, None] accepts Growth
    /// at slot 0 but not at slot 1.
    /// </summary>
    public static bool CanSetMergeMaterialAtSlot(PetMergeMaterialSelection[] selections, int slotIndex, PetMergeMaterialType type)
    {
        if (selections == null || type == PetMergeMaterialType.None || slotIndex < 0 || slotIndex >= selections.Length)
        {
            return false;
        }
        for (int i = 0; i < selections.Length; i++)
        {
            if (i != slotIndex && selections[i].Type == type)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// None slots are skipped. A duplicate type is reported before fullness, so adding a type
    /// already present returns Duplicate even when both slots are taken. Otherwise two filled slots
    /// give Full, and an empty string means the material can be added.
    /// </summary>
    public static string GetMergeMaterialRejectKey(PetMergeMaterialSelection[] selections, PetMergeMaterialType type)
    {
        if (type == PetMergeMaterialType.None)
        {
            return "PetMergeMaterialInvalid";
        }
        int selectedCount = 0;
        for (int i = 0; i < selections.Length; i++)
        {
            if (selections[i].Type == PetMergeMaterialType.None)
            {
                continue;
            }
            if (selections[i].Type == type)
            {
                return "PetMergeMaterialDuplicate";
            }
            selectedCount++;
        }
        return selectedCount >= MaxMergeMaterialSelections
            ? "PetMergeMaterialFull"
            : "";
    }

    public static bool CanTrain(PetTrainingProgress progress, PetTrainingType type)
    {
        return string.IsNullOrEmpty(GetTrainingEffectRejectKey(progress, type));
    }

    public static string GetTrainingRejectKey(PetTrainingProgress progress, PetTrainingType type)
    {
        return GetTrainingEffectRejectKey(progress, type);
    }

    public static string GetTrainingProgressRejectKey(PetTrainingProgress progress)
    {
        return CanAddTrainingProgress(progress) ? "" : "PetTrainingLevelMax";
    }

    /// <summary>
    /// A lack of points is reported before the per-type cap. Growth may be trained twice and
    /// Property and Passive once each, while unknown types always get PetTrainingTypeMax.
    /// </summary>
    public static string GetTrainingEffectRejectKey(PetTrainingProgress progress, PetTrainingType type)
    {
        if (GetAvailableTrainingPointCount(progress) <= 0)
        {
            return "PetTrainingPointNotEnough";
        }
        bool canTrain;
        switch (type)
        {
            case PetTrainingType.Growth:
                canTrain = progress.GrowthCount < MaxGrowthTrainingCount;
                break;
            case PetTrainingType.Property:
                canTrain = progress.PropertyCount < MaxPropertyTrainingCount;
                break;
            case PetTrainingType.Passive:
                canTrain = progress.PassiveCount < MaxPassiveTrainingCount;
                break;
            default:
                canTrain = false;
                break;
        }
        return canTrain ? "" : "PetTrainingTypeMax";
    }

    /// <summary>
    /// Increments the chosen type's count through the ref parameter. This is what spends a point,
    /// since available points are the level minus these counts.
    /// </summary>
    public static bool SpendTrainingPoint(ref PetTrainingProgress progress, PetTrainingType type)
    {
        if (!CanTrain(progress, type))
        {
            return false;
        }
        switch (type)
        {
            case PetTrainingType.Growth:
                progress.GrowthCount++;
                return true;
            case PetTrainingType.Property:
                progress.PropertyCount++;
                return true;
            case PetTrainingType.Passive:
                progress.PassiveCount++;
                return true;
            default:
                return false;
        }
    }
}
