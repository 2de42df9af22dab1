/*
 * Decides whether an item passes the player's advanced filter rules, and keeps those rules in a
 * consistent shape. Each item resolves to one RuleItemType bit. Each rule holds a bit mask, either
 * one item type or the OR of a whole category, and matches when the two overlap. A matching rule
 * then checks quality, tier and up to two affixes. Affixes are compared by group keys built from
 * localized names rather than by raw stats IDs, so differently numbered modifiers with the same
 * displayed stat count as one. FilterRuleOperations provides list helpers for duplicating and
 * counting rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

/// <summary>
/// 高级过滤器规则管理工具类。
/// </summary>
public class FilterManager : IUtility
{
    /// <summary>
    /// The five static arrays define the categories. OR-ing an array's members gives that
    /// category's mask, and the membership and mask checks below all read these same arrays.
    /// </summary>
    public static readonly RuleItemType[] WeaponTypes =
    {
        RuleItemType.Weapon_Sword,
        RuleItemType.Weapon_GiantSword,
        RuleItemType.Weapon_Wand,
        RuleItemType.Weapon_Staff,
        RuleItemType.Weapon_Bow,
        RuleItemType.Weapon_Hammer,
        RuleItemType.Weapon_Dagger,
        RuleItemType.Weapon_Flail
    };

    public static readonly RuleItemType[] OffhandTypes =
    {
        RuleItemType.Offhand_Shield,
        RuleItemType.Offhand_Magic,
        RuleItemType.Offhand_Quiver
    };

    public static readonly RuleItemType[] ArmorTypes =
    {
        RuleItemType.Helmet,
        RuleItemType.Chest,
        RuleItemType.Belt,
        RuleItemType.Legs,
        RuleItemType.Boots,
        RuleItemType.Gloves
    };

    public static readonly RuleItemType[] AccessoryTypes =
    {
        RuleItemType.Cloak,
        RuleItemType.Necklace,
        RuleItemType.Trinket,
        RuleItemType.Ring
    };

    public static readonly RuleItemType[] OtherTypes =
    {
        RuleItemType.Potion,
        RuleItemType.Egg
    };

    /// <summary>
    /// Converts a legacy bit index into a bit value. For example, 3 becomes 1 &lt;&lt; 3 = 8.
    /// Category masks, zero, negatives, values above 26 and single-bit values are returned
    /// unchanged, so 4 stays 4.
    /// </summary>
    public static RuleItemType NormalizeRuleItemType(RuleItemType itemType)
    {
        if (IsCategoryMaskValue(itemType))
        {
            return itemType;
        }

        int value = (int)itemType;
        if (value > 0 && value <= 26 && (value & (value - 1)) != 0)
        {
            return (RuleItemType)(1 << value);
        }

        return itemType;
    }

    /// <summary>
    /// Maps an equipment type to its rule bit, and both potion kinds map to Potion. Anything
    /// unlisted returns 0, which IsPassFilter treats as "not filterable" and lets through. Spear,
    /// Crossbow, Stick and GiantCrossbow map to bits that are not listed in WeaponTypes.
    /// </summary>
    public static RuleItemType GetRuleItemTypeFromEquipmentType(EquipmentType equipmentType)
    {
        switch (equipmentType)
        {
            case EquipmentType.Weapon_Sword: return RuleItemType.Weapon_Sword;
            case EquipmentType.Weapon_GiantSword: return RuleItemType.Weapon_GiantSword;
            case EquipmentType.Weapon_Spear: return RuleItemType.Weapon_Spear;
            case EquipmentType.Weapon_Wand: return RuleItemType.Weapon_Wand;
            case EquipmentType.Weapon_Staff: return RuleItemType.Weapon_Staff;
            case EquipmentType.Weapon_Bow: return RuleItemType.Weapon_Bow;
            case EquipmentType.Weapon_Crossbow: return RuleItemType.Weapon_Crossbow;
            case EquipmentType.Weapon_Hammer: return RuleItemType.Weapon_Hammer;
            case EquipmentType.Weapon_Stick: return RuleItemType.Weapon_Stick;
            case EquipmentType.Weapon_Dagger: return RuleItemType.Weapon_Dagger;
            case EquipmentType.Weapon_GiantCrossbow: return RuleItemType.Weapon_GiantCrossbow;
            case EquipmentType.Weapon_Flail: return RuleItemType.Weapon_Flail;
            case EquipmentType.Offhand_Shield: return RuleItemType.Offhand_Shield;
            case EquipmentType.Offhand_Magic: return RuleItemType.Offhand_Magic;
            case EquipmentType.Offhand_Quiver: return RuleItemType.Offhand_Quiver;
            case EquipmentType.Helmet: return RuleItemType.Helmet;
            case EquipmentType.Chest: return RuleItemType.Chest;
            case EquipmentType.Belt: return RuleItemType.Belt;
            case EquipmentType.Legs: return RuleItemType.Legs;
            case EquipmentType.Boots: return RuleItemType.Boots;
            case EquipmentType.Gloves: return RuleItemType.Gloves;
            case EquipmentType.Cloak: return RuleItemType.Cloak;
            case EquipmentType.Necklace: return RuleItemType.Necklace;
            case EquipmentType.Trinket: return RuleItemType.Trinket;
            case EquipmentType.Ring: return RuleItemType.Ring;
            case EquipmentType.BloodPotion:
            case EquipmentType.MagicPotion:
                return RuleItemType.Potion;
            default: return 0;
        }
    }

    /// <summary>
    /// Returns the shared static arrays themselves, so callers must not modify them. All yields an
    /// empty array, and an unknown category falls back to the weapon list.
    /// </summary>
    public RuleItemType[] GetRuleItemTypes(FilterRuleCategory category)
    {
        switch (category)
        {
            case FilterRuleCategory.All: return Array.Empty<RuleItemType>();
            case FilterRuleCategory.Weapon: return WeaponTypes;
            case FilterRuleCategory.Offhand: return OffhandTypes;
            case FilterRuleCategory.Armor: return ArmorTypes;
            case FilterRuleCategory.Accessory: return AccessoryTypes;
            case FilterRuleCategory.Other: return OtherTypes;
            default: return WeaponTypes;
        }
    }

    /// <summary>
    /// All is the OR of every category mask, and other categories OR their own members. For
    /// example, OtherTypes gives Potion | Egg.
    /// </summary>
    public RuleItemType GetCategoryMask(FilterRuleCategory category)
    {
        if (category == FilterRuleCategory.All)
        {
            return GetMask(WeaponTypes) | GetMask(OffhandTypes) | GetMask(ArmorTypes) | GetMask(AccessoryTypes) |
                   GetMask(OtherTypes);
        }

        return GetMask(GetRuleItemTypes(category));
    }

    public bool IsCategoryMask(RuleItemType itemType)
    {
        return IsCategoryMaskValue(itemType);
    }

    /// <summary>
    /// Exact category masks are tried first, so a full mask reports its category. Single members
    /// are found by linear lookup next. Any value that matches nothing, including 0, ends up as
    /// Other.
    /// </summary>
    public FilterRuleCategory GetCategory(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);

        if (itemType == GetCategoryMask(FilterRuleCategory.All))
        {
            return FilterRuleCategory.All;
        }
        if (itemType == GetCategoryMask(FilterRuleCategory.Weapon))
        {
            return FilterRuleCategory.Weapon;
        }
        if (itemType == GetCategoryMask(FilterRuleCategory.Offhand))
        {
            return FilterRuleCategory.Offhand;
        }
        if (itemType == GetCategoryMask(FilterRuleCategory.Armor))
        {
            return FilterRuleCategory.Armor;
        }
        if (itemType == GetCategoryMask(FilterRuleCategory.Accessory))
        {
            return FilterRuleCategory.Accessory;
        }
        if (itemType == GetCategoryMask(FilterRuleCategory.Other))
        {
            return FilterRuleCategory.Other;
        }

        if (Contains(WeaponTypes, itemType))
        {
            return FilterRuleCategory.Weapon;
        }
        if (Contains(OffhandTypes, itemType))
        {
            return FilterRuleCategory.Offhand;
        }
        if (Contains(ArmorTypes, itemType))
        {
            return FilterRuleCategory.Armor;
        }
        if (Contains(AccessoryTypes, itemType))
        {
            return FilterRuleCategory.Accessory;
        }
        return FilterRuleCategory.Other;
    }

    /// <summary>
    /// True only for a whole category mask or a single member type. A custom combination of bits
    /// from several types is rejected, because Contains compares by equality.
    /// </summary>
    public bool IsAdvancedRuleItemType(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);
        return IsCategoryMask(itemType) ||
               Contains(WeaponTypes, itemType) ||
               Contains(OffhandTypes, itemType) ||
               Contains(ArmorTypes, itemType) ||
               Contains(AccessoryTypes, itemType) ||
               Contains(OtherTypes, itemType);
    }

    /// <summary>
    /// Cloak rules use the Quality field as an attribute selector (see IsPassFilter), so they
    /// cannot carry affix filters.
    /// </summary>
    public bool CanFilterAffix(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);
        return itemType != RuleItemType.Cloak && IsAdvancedRuleItemType(itemType);
    }

    public bool CanFilterQuality(RuleItemType itemType)
    {
        return IsAdvancedRuleItemType(NormalizeRuleItemType(itemType));
    }

    /// <summary>
    /// Uses a bit overlap instead of equality, so any mask that touches weapon, offhand, armor,
    /// accessory or potion bits qualifies. A rule for Egg alone does not.
    /// </summary>
    public bool CanFilterTier(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);
        RuleItemType enhanceableMask = GetCategoryMask(FilterRuleCategory.Weapon) |
                                       GetCategoryMask(FilterRuleCategory.Offhand) |
                                       GetCategoryMask(FilterRuleCategory.Armor) |
                                       GetCategoryMask(FilterRuleCategory.Accessory) |
                                       RuleItemType.Potion;
        return (itemType & enhanceableMask) != 0;
    }

    /// <summary>
    /// Fills in whatever an older or partial rule may lack. A zero ItemType is rebuilt from
    /// Category and SubType. For example, Armor with SubType 9 clamps to index 5, which is Gloves.
    /// AffixFilterIds is padded to at least two slots with -1, meaning "no affix". Longer arrays
    /// are left as they are.
    /// </summary>
    public void NormalizeRule(ref FilterRule rule)
    {
        rule.ItemType = NormalizeRuleItemType(rule.ItemType);
        if (rule.ItemType == 0)
        {
            if (rule.Category == FilterRuleCategory.All)
            {
                rule.ItemType = GetCategoryMask(FilterRuleCategory.All);
            }
            else
            {
                var types = GetRuleItemTypes(rule.Category);
                var index = Mathf.Clamp(rule.SubType, 0, types.Length - 1);
                rule.ItemType = types[index];
            }
        }

        if (rule.AffixFilterIds == null)
        {
            // Both affix slots start as -1, which IsPassAffixFilter ignores because only positive
            // IDs are checked.
            rule.AffixFilterIds = new[] { -1, -1 };
        }
        else if (rule.AffixFilterIds.Length < 2)
        {
            var oldLength = rule.AffixFilterIds.Length;
            Array.Resize(ref rule.AffixFilterIds, 2);
            for (var i = oldLength; i < rule.AffixFilterIds.Length; i++)
            {
                rule.AffixFilterIds[i] = -1;
            }
        }
    }

    /// <summary>
    /// Rules are OR-ed: the first enabled rule that matches the item's type bit and passes every
    /// check accepts the item. An empty or null rule list accepts everything, as does an item whose
    /// type cannot be resolved. This method normalizes and writes back every rule it reaches, so it
    /// changes the caller's list.
    /// </summary>
    public bool IsPassFilter(Item item, ItemManageSystem itemSys, List<FilterRule> rules)
    {
        if (rules == null || rules.Count == 0)
        {
            return true;
        }

        var itemType = ResolveRuleItemType(item, itemSys);
        if (itemType == 0)
        {
            return true;
        }

        for (var i = 0; i < rules.Count; i++)
        {
            var rule = rules[i];
            NormalizeRule(ref rule);
            // Stores the normalized rule back into the list, so the padding and type repair
            // persist beyond this call.
            rules[i] = rule;

            if (!rule.Enabled || (rule.ItemType & itemType) == 0)
            {
                continue;
            }

            // Only a rule for exactly Cloak gets this branch. A category mask that merely includes
            // the cloak bit goes through the normal quality, tier and affix checks.
            if (rule.ItemType == RuleItemType.Cloak)
            {
                // Quality 0 on a cloak rule accepts any cloak, and values 1 to 4 must equal the
                // code that GetCloakAttributeFilter derives from the cloak's name.
                if (rule.Quality == 0)
                {
                    return true;
                }

                if (item is Cloak cloak && GetCloakAttributeFilter(cloak) == rule.Quality)
                {
                    return true;
                }
                continue;
            }

            var hasQuality = item as IHasQuality;
            // rule.Quality is stored one higher than the quality enum value. For example, Quality
            // 3 requires GetQuality() to be at least 2, and 0 disables the check. Items without
            // IHasQuality skip this check.
            if (hasQuality != null && rule.Quality != 0 && (int)hasQuality.GetQuality() < rule.Quality - 1)
            {
                continue;
            }

            var hasTier = item as IHasTier;
            // A nonzero Tier rejects items that have no tier. Legend-quality items bypass the tier
            // comparison. Otherwise 7 - tier must not exceed rule.Tier. For example, tier 2 gives
            // 5, which fails for rule.Tier 4 and passes for 5.
            if (rule.Tier != 0 &&
                (hasTier == null ||
                 ((hasQuality == null || hasQuality.GetQuality() != QualityType.Legend) &&
                  7 - hasTier.GetTier() > rule.Tier)))
            {
                continue;
            }

            // The affix check comes last, so a rule only accepts the item after its quality and
            // tier checks have passed.
            if (IsPassAffixFilter(item, rule, itemSys))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An Egg config yields Egg. Any other nonzero config type yields 0, which lets the item pass
    /// unfiltered. Config type 0 is resolved through the equipment type.
    /// </summary>
    private RuleItemType ResolveRuleItemType(Item item, ItemManageSystem itemSys)
    {
        if (item == null || itemSys == null)
        {
            return 0;
        }

        var itemConfig = itemSys.GetItemConfig(item.ItemID);
        if (itemConfig.Type == ItemType.Egg)
        {
            return RuleItemType.Egg;
        }
        if (itemConfig.Type != 0)
        {
            return 0;
        }

        if (item is Equipment equipment)
        {
            return GetRuleItemTypeFromEquipmentType(equipment.EquipmentType);
        }
        return 0;
    }

    /// <summary>
    /// Affix slots are AND-ed: every positive ID must be found on the item, and slots holding 0 or
    /// less are ignored.
    /// </summary>
    private bool IsPassAffixFilter(Item item, FilterRule rule, ItemManageSystem itemSys)
    {
        if (rule.AffixFilterIds == null)
        {
            return true;
        }

        for (var i = 0; i < rule.AffixFilterIds.Length; i++)
        {
            var statsId = rule.AffixFilterIds[i];
            if (statsId > 0 && !ItemHasAffixGroup(item, statsId, itemSys))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the cloak's attribute from its ItemName prefix. The codes 1 to 4 line up with the
    /// Quality values used by cloak rules, and 0 means the name matched no prefix.
    /// </summary>
    private int GetCloakAttributeFilter(Cloak cloak)
    {
        if (cloak == null)
        {
            return 0;
        }

        var itemName = cloak.ItemName;
        if (itemName.StartsWith("CloakStr"))
        {
            return 1;
        }
        if (itemName.StartsWith("CloakInt"))
        {
            return 2;
        }
        if (itemName.StartsWith("CloakDex"))
        {
            return 3;
        }
        if (itemName.StartsWith("LifeWardMantleTier"))
        {
            return 4;
        }
        return 0;
    }

    /// <summary>
    /// Looks up the selected modifier's group key. When no key can be built, it falls back to an
    /// exact stats ID match. Otherwise the primary stat, prefixes and suffixes are checked in turn
    /// for any entry sharing that key.
    /// </summary>
    public bool EquipmentHasAffixGroup(Equipment equipment, int statsId, ItemManageSystem itemSys)
    {
        if (equipment == null || itemSys == null || statsId <= 0)
        {
            return false;
        }

        var requiredGroupKeys = BuildSelectedAffixGroupKeys(itemSys.GetStatsModifierConfig(statsId));
        if (requiredGroupKeys.Count == 0)
        {
            return EquipmentHasExactAffix(equipment, statsId);
        }

        if (HasStatsEntryGroup(equipment.PrimaryStats, requiredGroupKeys, itemSys))
        {
            return true;
        }
        if (HasStatsEntryGroup(equipment.GetPrefixStatsEntries(), requiredGroupKeys, itemSys))
        {
            return true;
        }
        if (HasStatsEntryGroup(equipment.GetSuffixStatsEntries(), requiredGroupKeys, itemSys))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equipment delegates to EquipmentHasAffixGroup, which also checks the primary stat. Other
    /// items are checked only through their prefix and suffix interfaces, and a missing interface
    /// gives a null list that never matches.
    /// </summary>
    public bool ItemHasAffixGroup(Item item, int statsId, ItemManageSystem itemSys)
    {
        if (item == null || itemSys == null || statsId <= 0)
        {
            return false;
        }

        if (item is Equipment equipment)
        {
            return EquipmentHasAffixGroup(equipment, statsId, itemSys);
        }

        var requiredGroupKeys = BuildSelectedAffixGroupKeys(itemSys.GetStatsModifierConfig(statsId));
        if (requiredGroupKeys.Count == 0)
        {
            var hasPrefix = item as IHasPrefix;
            var hasSuffix = item as IHasSuffix;
            return HasExactStatsEntry(hasPrefix?.GetPrefixStatsEntries(), statsId) ||
                   HasExactStatsEntry(hasSuffix?.GetSuffixStatsEntries(), statsId);
        }

        var itemPrefix = item as IHasPrefix;
        if (HasStatsEntryGroup(itemPrefix?.GetPrefixStatsEntries(), requiredGroupKeys, itemSys))
        {
            return true;
        }

        var itemSuffix = item as IHasSuffix;
        if (HasStatsEntryGroup(itemSuffix?.GetSuffixStatsEntries(), requiredGroupKeys, itemSys))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first key from BuildAffixGroupKeys, or an empty string when none can be built.
    /// </summary>
    public static string BuildAffixGroupKey(StatsModifierConfigSO config)
    {
        var keys = BuildAffixGroupKeys(config);
        return keys.Count > 0 ? keys[0] : "";
    }

    /// <summary>
    /// Builds keys in this order of precedence: the localized modifier name, the special effect,
    /// and then the localized name of each stat type, without duplicates. StatsModifierName is the
    /// last resort, and an empty list is returned when even that is missing. The prefixes keep
    /// these sources apart, although the modifier name and stat names share "Display:". Because the
    /// keys are localized, they depend on the active locale, but both sides of a comparison are
    /// built in the same call.
    /// </summary>
    public static List<string> BuildAffixGroupKeys(StatsModifierConfigSO config)
    {
        if (config == null)
        {
            return new List<string>();
        }

        var localizedName = GetLocalizedStatsModifierName(config);
        if (!string.IsNullOrEmpty(localizedName))
        {
            return new List<string> { "Display:" + localizedName };
        }

        if (config.SpecialEffect != 0)
        {
            return new List<string> { "Special:" + config.SpecialEffect };
        }

        if (config.statsModifierConfig == null || config.statsModifierConfig.Count == 0)
        {
            return string.IsNullOrEmpty(config.StatsModifierName)
                ? new List<string>()
                : new List<string> { "Name:" + config.StatsModifierName };
        }

        var statKeys = new List<string>();
        for (var i = 0; i < config.statsModifierConfig.Count; i++)
        {
            var modifier = config.statsModifierConfig[i];
            if (modifier == null)
            {
                continue;
            }

            // GetLocalizedStatsTypeKey falls back to the enum name, so each non-null modifier
            // always contributes a key.
            var key = "Display:" + GetLocalizedStatsTypeKey(modifier.AttributeType);
            if (!statKeys.Contains(key))
            {
                statKeys.Add(key);
            }
        }

        return statKeys.Count > 0
            ? statKeys
            : string.IsNullOrEmpty(config.StatsModifierName)
                ? new List<string>()
                : new List<string> { "Name:" + config.StatsModifierName };
    }

    /// <summary>
    /// Converts legacy rules into the current format. Entries whose type does not normalize to a
    /// single type or category mask are dropped. Quality and tier are copied as they are, and affix
    /// IDs are cut or padded to exactly two slots, using -1 as the filler.
    /// </summary>
    public List<FilterRule> MigrateFromOldFormat(
        List<ItemFilterRule> oldRules,
        int[] stoneLevelFilters,
        bool[] stoneTypeFilters,
        bool[] materialFilters)
    {
        var rules = new List<FilterRule>();
        if (oldRules == null)
        {
            return rules;
        }

        for (var i = 0; i < oldRules.Count; i++)
        {
            var oldRule = oldRules[i];
            var itemType = NormalizeRuleItemType(oldRule.ItemType);
            if (itemType == 0 || !IsAdvancedRuleItemType(itemType))
            {
                continue;
            }

            var rule = new FilterRule(itemType);
            rule.Quality = oldRule.ItemQuailty;
            rule.Tier = oldRule.ItemTier;
            rule.AffixFilterIds = new[]
            {
                oldRule.AffixFilterIds != null && oldRule.AffixFilterIds.Length > 0 ? oldRule.AffixFilterIds[0] : -1,
                oldRule.AffixFilterIds != null && oldRule.AffixFilterIds.Length > 1 ? oldRule.AffixFilterIds[1] : -1
            };
            rules.Add(rule);
        }
        return rules;
    }

    /// <summary>
    /// Only the first key of the selected modifier is required. For a modifier with two stats A and
    /// B, an entry matches if its own keys contain A's key, whether or not it also has B.
    /// </summary>
    private static List<string> BuildSelectedAffixGroupKeys(StatsModifierConfigSO config)
    {
        var key = BuildAffixGroupKey(config);
        return string.IsNullOrEmpty(key) ? new List<string>() : new List<string> { key };
    }

    /// <summary>
    /// Tries the "&lt;name&gt;_Name" entry first and the bare name second. A result that is empty,
    /// that just echoes the key, or that starts with "No translation found" counts as missing.
    /// </summary>
    private static string GetLocalizedStatsModifierName(StatsModifierConfigSO config)
    {
        if (config == null || string.IsNullOrEmpty(config.StatsModifierName))
        {
            return "";
        }

        var nameKey = config.StatsModifierName + "_Name";
        var localized = new LocalizedString("AttributeTable", nameKey).GetLocalizedString();
        if (!string.IsNullOrEmpty(localized) && localized != nameKey && !localized.StartsWith("No translation found"))
        {
            return localized;
        }

        localized = new LocalizedString("AttributeTable", config.StatsModifierName).GetLocalizedString();
        if (!string.IsNullOrEmpty(localized) && localized != config.StatsModifierName && !localized.StartsWith("No translation found"))
        {
            return localized;
        }
        return "";
    }

    /// <summary>
    /// Uses the same missing-translation test as GetLocalizedStatsModifierName, but falls back to
    /// the raw enum name instead of an empty string.
    /// </summary>
    private static string GetLocalizedStatsTypeKey(StatsType attributeType)
    {
        var key = attributeType.ToString();
        var localized = new LocalizedString("AttributeTable", key).GetLocalizedString();
        if (!string.IsNullOrEmpty(localized) && localized != key && !localized.StartsWith("No translation found"))
        {
            return localized;
        }
        return key;
    }

    /// <summary>
    /// Exact-ID check over the primary stat, the prefixes and the suffixes, in that order, used
    /// when the selected modifier yields no group key.
    /// </summary>
    private bool EquipmentHasExactAffix(Equipment equipment, int statsId)
    {
        if (equipment.PrimaryStats != null && equipment.PrimaryStats.StatsID == statsId)
        {
            return true;
        }
        if (HasExactStatsEntry(equipment.GetPrefixStatsEntries(), statsId))
        {
            return true;
        }
        if (HasExactStatsEntry(equipment.GetSuffixStatsEntries(), statsId))
        {
            return true;
        }
        return false;
    }

    private bool HasExactStatsEntry(List<StatsEntry> statsEntries, int statsId)
    {
        if (statsEntries == null)
        {
            return false;
        }

        for (var i = 0; i < statsEntries.Count; i++)
        {
            if (statsEntries[i] != null && statsEntries[i].StatsID == statsId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any entry in the list shares a required key; a null list is false.
    /// </summary>
    private bool HasStatsEntryGroup(List<StatsEntry> statsEntries, List<string> requiredGroupKeys, ItemManageSystem itemSys)
    {
        if (statsEntries == null)
        {
            return false;
        }

        for (var i = 0; i < statsEntries.Count; i++)
        {
            if (HasStatsEntryGroup(statsEntries[i], requiredGroupKeys, itemSys))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Entries with a stats ID of 0 or less are skipped. Otherwise the entry's full key list is
    /// built from its own config and tested against each required key.
    /// </summary>
    private bool HasStatsEntryGroup(StatsEntry statsEntry, List<string> requiredGroupKeys, ItemManageSystem itemSys)
    {
        if (statsEntry == null || statsEntry.StatsID <= 0)
        {
            return false;
        }

        var entryGroupKeys = BuildAffixGroupKeys(itemSys.GetStatsModifierConfig(statsEntry.StatsID));

        for (var i = 0; i < requiredGroupKeys.Count; i++)
        {
            if (entryGroupKeys.Contains(requiredGroupKeys[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares by exact value, so a mask only counts as a member if it equals an array entry
    /// exactly.
    /// </summary>
    private bool Contains(RuleItemType[] values, RuleItemType itemType)
    {
        for (var i = 0; i < values.Length; i++)
        {
            if (values[i] == itemType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ORs the array's values; an empty array gives 0.
    /// </summary>
    private static RuleItemType GetMask(RuleItemType[] types)
    {
        RuleItemType result = 0;
        for (var i = 0; i < types.Length; i++)
        {
            result |= types[i];
        }
        return result;
    }

    /// <summary>
    /// True only for a value equal to one of the six masks, meaning the full mask or one category
    /// mask. The masks are recomputed on every call.
    /// </summary>
    private static bool IsCategoryMaskValue(RuleItemType itemType)
    {
        var allMask = GetMask(WeaponTypes) | GetMask(OffhandTypes) | GetMask(ArmorTypes) | GetMask(AccessoryTypes) | GetMask(OtherTypes);
        return itemType == allMask ||
               itemType == GetMask(WeaponTypes) ||
               itemType == GetMask(OffhandTypes) ||
               itemType == GetMask(ArmorTypes) ||
               itemType == GetMask(AccessoryTypes) ||
               itemType == GetMask(OtherTypes);
    }
}

/// <summary>
/// 过滤规则列表操作的纯逻辑服务。
/// </summary>
public static class FilterRuleOperations
{
    /// <summary>
    /// Inserts a disabled copy directly after the source and returns its index, or -1 when the list
    /// is null or the index is out of range. The affix array is cloned so that the copy and the
    /// original do not share it.
    /// </summary>
    public static int DuplicateAfter(List<FilterRule> rules, int sourceIndex)
    {
        if (rules == null || sourceIndex < 0 || sourceIndex >= rules.Count)
        {
            return -1;
        }

        var duplicate = rules[sourceIndex];
        duplicate.Enabled = false;
        duplicate.AffixFilterIds = duplicate.AffixFilterIds == null
            ? new[] { -1, -1 }
            : (int[])duplicate.AffixFilterIds.Clone();

        var insertedIndex = sourceIndex + 1;
        rules.Insert(insertedIndex, duplicate);
        return insertedIndex;
    }

    /// <summary>
    /// Counts rules whose Enabled flag is set; a null list counts as 0.
    /// </summary>
    public static int CountEnabled(IList<FilterRule> rules)
    {
        if (rules == null)
        {
            return 0;
        }

        var count = 0;
        for (var i = 0; i < rules.Count; i++)
        {
            if (rules[i].Enabled)
            {
                count++;
            }
        }
        return count;
    }
}
