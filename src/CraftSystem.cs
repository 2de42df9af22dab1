/*
 * Runs the crafting bench. PlayerModel.CraftInfo holds the selected item slot, material, dust,
 * stats-entry index and mode, and the Can* checks read it to decide which materials and dusts
 * apply. PolishItem and RefineItem apply a material by changing the item's prefix and suffix
 * StatsEntry lists, quality, tier or chaos stats, unequipping an equipped item first and
 * re-equipping it after. Every step that replaces or rescales an entry is wrapped in
 * RemovePrimaryEnhance and AddPrimaryEnhance. Setters move slot locks and raise Craft*ModifyEvent,
 * and TryQuickCraft briefly retargets CraftInfo to charge gold and send a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// Chooses which bench operation applies. GetCraftModeOfCurrency maps the cutting, blending and
/// perfect-blend stones to Refine and every other material to Polish, and CanCraftItemInMode
/// rejects Decompose outright.
/// </summary>
public enum CraftMode
{
    Polish,
    Refine,
    Decompose
};

/// <summary>
/// A QFramework system. ICanSendCommand lets TryQuickCraft send the polish and refine commands.
/// </summary>
public class CraftSystem : AbstractSystem, ICanSendCommand
{
    /// <summary>
    /// Maps an item quality to the fragment item ID listed for it. Only Rare, Epic and Legend have
    /// entries, so a lookup with any other quality throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<QualityType, int> Quality2FragmentDict = new()
    {
        { QualityType.Rare, ItemDB.MagicStoneFragment },
        { QualityType.Epic, ItemDB.RefineStoneFragment },
        { QualityType.Legend, ItemDB.LuckyStoneFragment },
    };

    /// <summary>
    /// StatsModifierDB IDs for the chaos affix rolled onto equipment whose EquipmentType is Cloak
    /// or below.
    /// </summary>
    public static readonly int[] ChaosStatsIds =
    {
        511,
        810, 811, 812, 813, 814
    };

    /// <summary>
    /// StatsModifierDB IDs for the chaos affix rolled onto equipment whose EquipmentType is above
    /// Cloak.
    /// </summary>
    public static readonly int[] ChaosDefStatsIds =
    {
        1563, 1564, 1565, 1566, 1567, 1568, 1569, 1570
    };

    /// <summary>
    /// StatsModifierDB IDs for the chaos affix that Legend-quality equipment can roll when its
    /// extra check passes.
    /// </summary>
    public static readonly int[] LegendChaosStatsIds =
    {
        1581, 1582, 1583, 1584
    };


    /// <summary>
    /// Cached in OnInit. Its CraftInfo is the shared state that nearly every method here reads or
    /// writes.
    /// </summary>
    private PlayerModel _PlayerModel;

    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    /// <summary>
    /// Applies a polish material to the item in the selected CraftInfo slot. itemConfig must be the
    /// config of itemToPolish, because the branches read its Type, PrimaryStatsID and stats ID
    /// lists.
    /// </summary>
    public void PolishItem(Item itemToPolish, ItemConfigSO itemConfig, int materialId)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        // An item in the Equipment or Potion inventory is worn. Its stats are removed and it is
        // unequipped before any entry changes, and the matching block after the switch re-equips
        // it, so the totals are rebuilt from the new entries.
        if (_PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Equipment ||
            _PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Potion)
        {
            itemManageSystem.RemoveAllEquipStats();
            var slot = itemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
                .Slots[_PlayerModel.CraftInfo.ItemSlotIndex] as EquipmentSlot;
            itemManageSystem.UnequipItem(slot);

            // The price is regenerated here, from the item as it stands before the material is
            // applied.
            itemToPolish.Price = itemManageSystem.GenEquipmentPrice(itemToPolish as Equipment);
        }

        // A material ID with no case makes no change to the item, but the unequip and re-equip
        // blocks around the switch still run.
        switch (materialId)
        {
            case ItemDB.MagicStone:
                PolishByMagicStone(itemToPolish, itemConfig);
                break;
            case ItemDB.RefineStone:
                PolishByRefineStone(itemToPolish, itemConfig);
                break;
            case ItemDB.MysticalStone:
                PolishByMysticalStone(itemToPolish, itemConfig);
                break;
            // The lucky stone swaps the slot's item for a new legendary item instead of changing
            // itemToPolish.
            case ItemDB.LuckyStone:
                PolishByLuckyStone(itemToPolish);
                break;
            case ItemDB.AscensionStone:
                PolishByAscensionStone(itemToPolish, itemConfig);
                break;
            case ItemDB.ChaosStone:
                PolishByChaosStone(itemToPolish, itemConfig);
                break;
            // All three skill-stone upgrade tiers do the same thing here. CanMaterialAvailable is
            // what limits each tier to a stone at the matching level.
            case ItemDB.SkillStoneUpgradeMaterialLv1:
            case ItemDB.SkillStoneUpgradeMaterialLv2:
            case ItemDB.SkillStoneUpgradeMaterialLv3:
                PolishSkillStone(itemToPolish as SkillStone);
                break;
            // Takes the same path as the chaos stone, with isMustEffect set so that an affected
            // branch always touches at least one entry.
            case ItemDB.AdvanChaosStone:
                PolishByChaosStone(itemToPolish, itemConfig, true);
                break;
            case ItemDB.MirrorStone:
                PolishByMirrorStone(itemToPolish);
                break;
            case ItemDB.LegancyStatsModifyStone:
                PolishByLegancyStatsModifyStone(itemToPolish);
                break;
        }


        // The slot is read again instead of reusing itemToPolish, because a lucky stone has just
        // put a different item into it.
        if (_PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Equipment ||
            _PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Potion)
        {
            var slot = itemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
                .Slots[_PlayerModel.CraftInfo.ItemSlotIndex] as EquipmentSlot;
            itemManageSystem.EquipItem(slot.Item as Equipment, slot);
            itemManageSystem.UpdateEquipItem();
            itemManageSystem.AddAllEquipStats();
            // Runs after AddAllEquipStats, so skill availability is checked against the rebuilt
            // stats.
            this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        }


        // Potions, meaning the BloodPotion to MagicPotion range of EquipmentType, rebuild their
        // stats from their primary and prefix entries after the polish.
        if (itemConfig.Type is ItemType.Equipment && (itemToPolish as Equipment).EquipmentType is >= EquipmentType.BloodPotion and <= EquipmentType.MagicPotion)
        {
            Potion potion = itemToPolish as Potion;
            potion.ModifyStats(potion.PrimaryStats, potion.PrefixStats);
        }
    }

    /// <summary>
    /// Refining is allowed only on items that report Epic quality and are not cloaks. An item
    /// without IHasQuality can never be refined.
    /// </summary>
    public bool CanRefineItem(Item item)
    {
        if (item is IHasQuality && (item as IHasQuality).GetQuality() == QualityType.Epic && !IsCloak(item))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Identifies a cloak by the item's config Type together with the EquipmentType on the item.
    /// Several material rules use this to exclude cloaks.
    /// </summary>
    public bool IsCloak(Item item)
    {
        if (this.GetSystem<ItemManageSystem>().GetItemConfig(item.ItemID).Type == ItemType.Equipment &&
            (item as Equipment).EquipmentType == EquipmentType.Cloak)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counterpart of PolishItem for suffix operations. It unequips a worn item, acts on one suffix
    /// entry chosen by CraftInfo.StatsEntryIndex, and then re-equips the item.
    /// </summary>
    public void RefineItem(Item itemToRefine, int materialId)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        if (_PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Equipment ||
            _PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Potion)
        {
            itemManageSystem.RemoveAllEquipStats();
            var slot = itemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
                .Slots[_PlayerModel.CraftInfo.ItemSlotIndex] as EquipmentSlot;
            itemManageSystem.UnequipItem(slot);

            itemToRefine.Price = itemManageSystem.GenEquipmentPrice(itemToRefine as Equipment);
        }

        // A StatsEntryIndex of -1 means no entry was picked. A random suffix is then chosen;
        // Random.Range with ints excludes the maximum, so with 3 suffixes the result is 0, 1 or 2.
        var statsEntryIndex = _PlayerModel.CraftInfo.StatsEntryIndex;
        if (statsEntryIndex == -1 &&
            itemToRefine is IHasSuffix hasSuffixStatsEntry)
        {
            statsEntryIndex = UnityEngine.Random.Range(0, hasSuffixStatsEntry.GetSuffixStatsEntries().Count);
        }

        switch (materialId)
        {
            case ItemDB.CuttingStone:
                RefineByCuttingStone(itemToRefine, statsEntryIndex);
                break;
            case ItemDB.BlendingStone:
                RefineByBlendingStone(itemToRefine, statsEntryIndex);
                break;
            // The perfect blend stone reuses the blending routine, with a narrower level roll (see
            // GetNewStatsLevel).
            case ItemDB.PerfectBlendStone:
                RefineByBlendingStone(itemToRefine, statsEntryIndex, true);
                break;
        }

        if (_PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Equipment ||
            _PlayerModel.CraftInfo.craftItemInventoryType == InventoryType.Potion)
        {
            var slot = itemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
                .Slots[_PlayerModel.CraftInfo.ItemSlotIndex] as EquipmentSlot;
            itemManageSystem.EquipItem(slot.Item as Equipment, slot);
            itemManageSystem.UpdateEquipItem();
            itemManageSystem.AddAllEquipStats();
            this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        }
    }

    /// <summary>
    /// Shared gate for the bench and for quick craft. An item already touched by a chaos stone has
    /// IsChaos set and is rejected here, so it cannot be crafted further.
    /// </summary>
    public bool CanCraftItemInMode(Item item, CraftMode craftMode)
    {
        if (item == null) return false;
        if (item.IsChaos) return false;
        if (craftMode == CraftMode.Decompose)
            return false;

        var itemConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(item.ItemID);
        // The item needs a prefix list, a suffix list, or a SkillStone config type; anything else
        // has nothing to craft.
        if (!(item is IHasPrefix) && !(item is IHasSuffix) &&
            itemConfig.Type != ItemType.SkillStone)
            return false;

        if (craftMode == CraftMode.Refine && !CanRefineItem(item))
            return false;

        return true;
    }

    /// <summary>
    /// Raises one random entry below level 7 by a single level, rebuilding it from StatsModifierDB.
    /// Once no entry is left below 7, the item's tier is set to 7 as well.
    /// </summary>
    private void PolishByAscensionStone(Item itemToPolish, ItemConfigSO itemConfig)
    {
        var listT0 = GetStatsEntriesExcludeT0(itemToPolish);
        // Nothing below level 7 means the ascension has no effect, and the achievement below is
        // not granted either.
        if (listT0.Count == 0) return;
        var statsEntry = listT0[UnityEngine.Random.Range(0, listT0.Count)];
        statsEntry = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB
                .StatsModifiers[statsEntry.StatsID],
            statsEntry.StatsLevel + 1, true);

        var hasPStatsEntry = itemToPolish as IHasPrefix;
        var hasSStatsEntry = itemToPolish as IHasSuffix;
        // The replacement is matched by StatsID in the prefixes, then in the suffixes. Each loop
        // stops at its first match and swaps the entry with its primary enhance removed and added
        // around it.
        if (hasPStatsEntry != null)
        {
            for (var i = 0; i < hasPStatsEntry.GetPrefixStatsEntries().Count; i++)
            {
                if (hasPStatsEntry.GetPrefixStatsEntries()[i].StatsID == statsEntry.StatsID)
                {
                    RemovePrimaryEnhance(hasPStatsEntry.GetPrefixStatsEntries()[i], ref itemToPolish);
                    hasPStatsEntry.GetPrefixStatsEntries()[i] = statsEntry;
                    AddPrimaryEnhance(hasPStatsEntry.GetPrefixStatsEntries()[i], ref itemToPolish);
                    break;
                }
            }
        }

        if (hasSStatsEntry != null)
        {
            for (var i = 0; i < hasSStatsEntry.GetSuffixStatsEntries().Count; i++)
            {
                if (hasSStatsEntry.GetSuffixStatsEntries()[i].StatsID == statsEntry.StatsID)
                {
                    RemovePrimaryEnhance(hasSStatsEntry.GetSuffixStatsEntries()[i], ref itemToPolish);
                    hasSStatsEntry.GetSuffixStatsEntries()[i] = statsEntry;
                    AddPrimaryEnhance(hasSStatsEntry.GetSuffixStatsEntries()[i], ref itemToPolish);
                    break;
                }
            }
        }


        // Reached when that step lifted the last entry to level 7. The item is then promoted to
        // tier 7.
        if (GetStatsEntriesExcludeT0(itemToPolish).Count == 0)
        {
            var hasTier = itemToPolish as IHasTier;
            if (hasTier != null)
            {
                hasTier.SetTier(7);

                // The new primary StatsEntry starts without any percent enhance. For that reason
                // every prefix and suffix enhance is applied again below, not only the changed
                // one.
                if (itemConfig.PrimaryStatsID != -1)
                    (itemToPolish as Equipment).PrimaryStats =
                        new StatsEntry(this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(itemConfig.PrimaryStatsID),
                            hasTier.GetTier(), false);

                if (hasPStatsEntry != null)
                {
                    for (var i = 0; i < hasPStatsEntry.GetPrefixStatsEntries().Count; i++)
                    {
                        AddPrimaryEnhance(hasPStatsEntry.GetPrefixStatsEntries()[i], ref itemToPolish);
                    }
                }

                if (hasSStatsEntry != null)
                {
                    for (var i = 0; i < hasSStatsEntry.GetSuffixStatsEntries().Count; i++)
                    {
                        AddPrimaryEnhance(hasSStatsEntry.GetSuffixStatsEntries()[i], ref itemToPolish);
                    }
                }
            }
        }

        // Granted on every ascension that got past the early return, whether or not the tier
        // changed.
        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement
            .ACHIEVEMENT_USE_1_ASCE_STONE);
    }

    /// <summary>
    /// Collects the prefix and then suffix entries whose StatsLevel is below 7. It returns the
    /// item's own StatsEntry objects, not copies, and an empty list when the item has neither list.
    /// </summary>
    public List<StatsEntry> GetStatsEntriesExcludeT0(Item itemToPolish)
    {
        var hasPStatsEntry = itemToPolish as IHasPrefix;
        var hasSStatsEntry = itemToPolish as IHasSuffix;
        List<StatsEntry> result = new List<StatsEntry>();
        if (hasPStatsEntry != null)
        {
            for (int i = 0; i < hasPStatsEntry.GetPrefixStatsEntries().Count; i++)
            {
                if (hasPStatsEntry.GetPrefixStatsEntries()[i].StatsLevel < 7)
                {
                    result.Add(hasPStatsEntry.GetPrefixStatsEntries()[i]);
                }
            }
        }

        if (hasSStatsEntry != null)
        {
            for (var i = 0; i < hasSStatsEntry.GetSuffixStatsEntries().Count; i++)
            {
                if (hasSStatsEntry.GetSuffixStatsEntries()[i].StatsLevel < 7)
                {
                    result.Add(hasSStatsEntry.GetSuffixStatsEntries()[i]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Writes straight into the CraftInfo slot, so itemToPolish is left as is and the slot now
    /// holds the generated legendary item.
    /// </summary>
    private void PolishByLuckyStone(Item itemToPolish)
    {
        this.GetSystem<ItemManageSystem>()
            .GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
            .Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item = GetLegendItem(itemToPolish.ItemID);
    }

    /// <summary>
    /// Tries to add two prefixes and then two suffixes with no dust filter. Any attempt with no
    /// unowned candidate adds nothing, and the quality becomes Epic either way.
    /// </summary>
    private void PolishByMysticalStone(Item itemToPolish, ItemConfigSO itemConfig)
    {
        for (var i = 0; i < 2; i++)
            AddPrefix(itemToPolish, itemConfig);
        for (var i = 0; i < 2; i++)
            AddSuffix(itemToPolish, itemConfig);
        (itemToPolish as IHasQuality).SetQuality(QualityType.Epic);
    }

    /// <summary>
    /// Adds one suffix, filtered by the selected dust's faith, and marks the item Epic. Items with
    /// suffixes then qualify for refining (see CanRefineItem).
    /// </summary>
    private void PolishByRefineStone(Item itemToPolish, ItemConfigSO itemConfig)
    {
        var dustCurrencyId = _PlayerModel.CraftInfo.CurrentDustCurrencyID;
        AddSuffix(itemToPolish, itemConfig, dustCurrencyId);
        (itemToPolish as IHasQuality).SetQuality(QualityType.Epic);
    }

    /// <summary>
    /// Appends one new prefix rolled from the config's prefix IDs that the item does not already
    /// own. Items without a tier roll at tier 0, which gives level 0.
    /// </summary>
    public void AddPrefix(Item item, ItemConfigSO itemConfig, int dustCurrencyId = -1)
    {
        var hasStatsEntry = item as IHasPrefix;
        if (hasStatsEntry == null) return;

        var tier = 0;
        var itemTier = item as IHasTier;
        if (itemTier != null)
        {
            tier = itemTier.GetTier();
        }

        var newStatsEntry = GetNewStatsEntry(itemConfig, hasStatsEntry.GetPrefixStatsEntries(),
            tier, true, dustCurrencyId);
        // A null result means every configured prefix ID is already on the item, so the item is
        // left unchanged.
        if (newStatsEntry == null) return;

        hasStatsEntry.GetPrefixStatsEntries().Add(newStatsEntry);
        AddPrimaryEnhance(newStatsEntry, ref item);
    }

    /// <summary>
    /// Applies an entry's "this equipment" percent boost to every primary-stat modifier. A value of
    /// 20 multiplies each primary value by 1.2.
    /// </summary>
    public void AddPrimaryEnhance(StatsEntry newStats, ref Item item)
    {
        foreach (var statsModifier in newStats.StatsModifiers)
        {
            if (statsModifier.StatsConditionType == StatsConditionType.ThisEquipment &&
                statsModifier.AttributeType == StatsType.PrimaryStatsEnhance_Percent)
            {
                var equipment = (Equipment)item;
                // A StatsID of -1 marks an item with no primary stats, so there is nothing to
                // scale.
                if (equipment.PrimaryStats.StatsID != -1)
                {
                    for (int i = 0; i < equipment.PrimaryStats.StatsModifiers.Count; i++)
                    {
                        equipment.PrimaryStats.StatsModifiers[i].Value *= (1 + statsModifier.Value * 0.01f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Exact inverse of AddPrimaryEnhance. A value of 20 divides by 1.2, so it must run while the
    /// entry still holds the values that were used when the boost was added.
    /// </summary>
    public void RemovePrimaryEnhance(StatsEntry statsToRemove, ref Item item)
    {
        foreach (var statsModifier in statsToRemove.StatsModifiers)
        {
            if (statsModifier.StatsConditionType == StatsConditionType.ThisEquipment &&
                statsModifier.AttributeType == StatsType.PrimaryStatsEnhance_Percent)
            {
                var equipment = (Equipment)item;
                if (equipment.PrimaryStats.StatsID != -1)
                {
                    for (int i = 0; i < equipment.PrimaryStats.StatsModifiers.Count; i++)
                    {
                        equipment.PrimaryStats.StatsModifiers[i].Value /= (1 + statsModifier.Value * 0.01f);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Suffix counterpart of AddPrefix. It uses the same tier fallback and the same null result
    /// when no unowned suffix ID remains.
    /// </summary>
    public void AddSuffix(Item item, ItemConfigSO itemConfig, int dustCurrencyId = -1)
    {
        var hasStatsEntry = item as IHasSuffix;
        if (hasStatsEntry == null) return;

        int tier = 0;
        var itemTier = item as IHasTier;
        if (itemTier != null)
        {
            tier = itemTier.GetTier();
        }

        var newStatsEntry = GetNewStatsEntry(itemConfig, hasStatsEntry.GetSuffixStatsEntries(),
            tier, false, dustCurrencyId);
        if (newStatsEntry == null) return;

        hasStatsEntry.GetSuffixStatsEntries().Add(newStatsEntry);
        AddPrimaryEnhance(newStatsEntry, ref item);
    }

    /// <summary>
    /// Adds one level-0 suffix for every ID in the config's suffix list, in order. It does not
    /// check for IDs the item already owns and does not call AddPrimaryEnhance.
    /// </summary>
    public void GenerateLegendarySuffix(Item item, ItemConfigSO itemConfig)
    {
        var list = (item as IHasSuffix).GetSuffixStatsEntries();
        for (int i = 0; i < itemConfig.SuffixStatsModifierID.Count; i++)
        {
            var statsEntry = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB
                .StatsModifiers[itemConfig.SuffixStatsModifierID[i]], 0, true);
            list.Add(statsEntry);
        }
    }

    /// <summary>
    /// Adds one prefix, filtered by the selected dust's faith, and sets the quality to Rare.
    /// </summary>
    private void PolishByMagicStone(Item itemToPolish, ItemConfigSO itemConfig)
    {
        var dustCurrencyId = _PlayerModel.CraftInfo.CurrentDustCurrencyID;
        AddPrefix(itemToPolish, itemConfig, dustCurrencyId);
        (itemToPolish as IHasQuality).SetQuality(QualityType.Rare);
    }

    /// <summary>
    /// Makes one roll from 0 to 99 and applies one of four outcomes. 0–4 (5 in 100) raises entries,
    /// 5–14 (10) rolls a chaos affix or a skill-stone level, 15–29 (15) zeroes suffixes or resets
    /// the skill, and 30–99 (70) rerolls values.
    /// </summary>
    private void PolishByChaosStone(Item itemToPolish, ItemConfigSO itemConfig, bool isMustEffect = false)
    {
        var random = UnityEngine.Random.Range(0, 100);
        // For a MassarceTicket whose player has the ChaosMassac effect, a passing check replaces
        // the whole roll. It turns the ticket into a Legend TreasureBay ticket and marks it chaos.
        if (itemConfig.ItemID == ItemDB.MassarceTicket &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosMassac) &&
            this.GetUtility<Utility>().IsSuccessTrigger(1))
        {
            (itemToPolish as MassarceTicket).MonsterType = MonsterType.TreasureBay;
            (itemToPolish as IHasQuality).SetQuality(QualityType.Legend);
            itemToPolish.IsChaos = true;
            return;
        }

        if (random < 5)
        {
            if (itemConfig.Type == ItemType.SkillStone)
            {
                var stone = (itemToPolish as SkillStone);
                // RealLevel is copied from Level after each change of the skill level here.
                stone.skill.Level++;
                stone.skill.RealLevel = stone.skill.Level;
            }
            else
            {
                //词条的上限提升
                var hasPrefixEntry = itemToPolish as IHasPrefix;
                var hasSuffixEntry = itemToPolish as IHasSuffix;
                // Lists are checked for entries first, because IncreaseLimit with isMustEffect
                // would otherwise draw an index from an empty list.
                if (hasPrefixEntry != null && hasPrefixEntry.GetPrefixStatsEntries().Count > 0)
                {
                    IncreaseLimit(hasPrefixEntry.GetPrefixStatsEntries(), itemToPolish,
                        itemConfig, isMustEffect);
                }

                if (hasSuffixEntry != null && hasSuffixEntry.GetSuffixStatsEntries().Count > 0)
                {
                    IncreaseLimit(hasSuffixEntry.GetSuffixStatsEntries(), itemToPolish,
                        itemConfig, isMustEffect);
                }
            }
        }
        else if (random < 15)
        {
            if (itemConfig.Type == ItemType.SkillStone)
            {
                var stone = (itemToPolish as SkillStone);
                // Clamped to 3, the same highest level that the Lv1 to Lv3 upgrade materials can
                // reach.
                stone.SkillStoneLevel = Mathf.Clamp(stone.SkillStoneLevel + 1, 0, 3);
            }
            else if (itemConfig.Type == ItemType.Equipment)
            {
                var equip = (itemToPolish as Equipment);
                // A Legend item that fails the check falls through to the type-based pools below,
                // the same as any other equipment.
                if (equip.Quality == QualityType.Legend && this.GetUtility<Utility>().IsSuccessTrigger(50))
                {
                    // The chaos affix is a single entry that replaces any earlier one and is built
                    // at level 0.
                    equip.ChaosStats = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[LegendChaosStatsIds[UnityEngine.Random.Range(0, LegendChaosStatsIds.Length)]], 0, true);
                }
                else if (equip.EquipmentType <= EquipmentType.Cloak)
                {
                    equip.ChaosStats = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[ChaosStatsIds[UnityEngine.Random.Range(0, ChaosStatsIds.Length)]], 0, true);
                }
                else
                {
                    equip.ChaosStats = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[ChaosDefStatsIds[UnityEngine.Random.Range(0, ChaosDefStatsIds.Length)]], 0, true);
                }

                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement
                    .ACHIEVEMENT_CHAOTIC_1CHAOSAFFIX);
            }
        }
        else if (random < 30)
        {
            if (itemConfig.Type == ItemType.SkillStone)
            {
                var stone = (itemToPolish as SkillStone);
                stone.skill.Level = 1;
                stone.skill.RealLevel = stone.skill.Level;
            }
            else
            {
                var hasSuffixEntry = itemToPolish as IHasSuffix;
                if (hasSuffixEntry != null && hasSuffixEntry.GetSuffixStatsEntries().Count > 0)
                {
                    var indecies = new List<int>();
                    for (int i = 0; i < hasSuffixEntry.GetSuffixStatsEntries().Count; i++)
                    {
                        // Each suffix is zeroed when IsSuccessTrigger(90) fails. With isMustEffect
                        // and no failures, one random suffix is forced in.
                        if (!this.GetUtility<Utility>().IsSuccessTrigger(90))
                        {
                            indecies.Add(i);
                        }
                    }

                    if (indecies.Count == 0 && isMustEffect)
                    {
                        indecies.Add(UnityEngine.Random.Range(0, hasSuffixEntry.GetSuffixStatsEntries().Count));
                    }

                    foreach (var index in indecies)
                    {
                        var statsEntry = hasSuffixEntry.GetSuffixStatsEntries()[index];
                        if (itemConfig.Type == ItemType.Equipment)
                        {
                            // The enhance is removed and then added back around the zeroing. A
                            // zeroed "this equipment" entry therefore leaves the primary stats
                            // with a multiplier of 1.
                            RemovePrimaryEnhance(statsEntry, ref itemToPolish);
                        }

                        foreach (var statsModifier in statsEntry.StatsModifiers)
                        {
                            statsModifier.Value = 0;
                        }
                        // This unlock runs once for each zeroed entry.
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement
                            .ACHIEVEMENT_CHAOTIC_1_AFFIX_CHANGE_TO_ZERO);
                        if (itemConfig.Type == ItemType.Equipment)
                        {
                            AddPrimaryEnhance(statsEntry, ref itemToPolish);
                        }
                    }
                }
            }
        }
        else
        {
            //加一级遗忘石
            if (isMustEffect && itemConfig.Type == ItemType.SkillStone)
            {
                var stone = (itemToPolish as SkillStone);
                stone.skill.Level++;
                stone.skill.RealLevel = stone.skill.Level;
            }

            var hasPrefixEntry = itemToPolish as IHasPrefix;
            var hasSuffixEntry = itemToPolish as IHasSuffix;
            if (hasPrefixEntry != null && hasPrefixEntry.GetPrefixStatsEntries().Count > 0)
            {
                ChaosValues(hasPrefixEntry.GetPrefixStatsEntries(), itemToPolish, itemConfig,
                    isMustEffect);
            }

            if (hasSuffixEntry != null && hasSuffixEntry.GetSuffixStatsEntries().Count > 0)
            {
                ChaosValues(hasSuffixEntry.GetSuffixStatsEntries(), itemToPolish, itemConfig,
                    isMustEffect);
            }
        }

        // Checked after every outcome. Zeroing from this polish and from earlier polishes both
        // count toward the four.
        var hasStatsEntry = itemToPolish as IHasSuffix;
        if (hasStatsEntry != null && HasFourZeroSuffixStatsEntries(hasStatsEntry.GetSuffixStatsEntries()))
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement
                .ACHIEVEMENT_CHAOTIC_4_AFFIX_CHANGE_TO_ZERO);
        }

        // Set for every outcome, so CanCraftItemInMode rejects the item from now on.
        itemToPolish.IsChaos = true;
    }

    /// <summary>
    /// Counts suffix entries that have at least one modifier and whose every value is approximately
    /// 0. An entry with no modifiers does not count.
    /// </summary>
    public static bool HasFourZeroSuffixStatsEntries(List<StatsEntry> suffixStats)
    {
        int result = suffixStats.Count(statsEntry =>
            statsEntry.StatsModifiers.Count > 0 &&
            statsEntry.StatsModifiers.All(statsModifier => Mathf.Approximately(statsModifier.Value, 0)));

        return result >= 4;
    }

    /// <summary>
    /// Rerolls values on a random subset of entries. Each entry joins when its check with argument
    /// 40 passes, and isMustEffect guarantees that at least one entry is picked.
    /// </summary>
    private void ChaosValues(List<StatsEntry> statsEntries, Item itemToPolish, ItemConfigSO itemConfig,
        bool isMustEffect)
    {
        var indecies = new List<int>();
        for (int i = 0; i < statsEntries.Count; i++)
        {
            if (this.GetUtility<Utility>().IsSuccessTrigger(40))
            {
                indecies.Add(i);
            }
        }

        if (indecies.Count == 0 && isMustEffect)
        {
            indecies.Add(UnityEngine.Random.Range(0, statsEntries.Count));
        }

        foreach (var index in indecies)
        {
            var statsEntry = statsEntries[index];
            if (itemConfig.Type == ItemType.Equipment)
            {
                RemovePrimaryEnhance(statsEntry, ref itemToPolish);
            }

            // A multiplier from 0.7 to 0.9 is drawn first, then replaced half the time by one from
            // 1.05 to 1.18. The value therefore either drops or rises, never staying near 1.
            var multiplier = UnityEngine.Random.Range(0.7f, 0.9f);
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                multiplier = UnityEngine.Random.Range(1.05f, 1.18f);
            }

            for (var i = 0; i < statsEntry.StatsModifiers.Count; i++)
            {
                // The old value is truncated before scaling so that the rounded result can be
                // compared with it.
                var x = (int)statsEntry.StatsModifiers[i].Value;
                statsEntry.StatsModifiers[i].Value *= multiplier;
                if (statsEntry.StatsModifiers[i].ModifierType == ModifierType.Increase)
                {
                    // Increase values are rounded up. If rounding lands back on the old integer,
                    // one is taken off so the stat still drops: 3 × 0.8 = 2.4 rounds to 3, equal
                    // to x, and becomes 2. A rise such as 10 × 1.05 = 10.5 gives 11.
                    statsEntry.StatsModifiers[i].Value = Mathf.CeilToInt(statsEntry.StatsModifiers[i].Value);
                    if ((int)statsEntry.StatsModifiers[i].Value == x)
                    {
                        statsEntry.StatsModifiers[i].Value--;
                    }
                }
            }

            if (itemConfig.Type == ItemType.Equipment)
            {
                AddPrimaryEnhance(statsEntry, ref itemToPolish);
            }
        }
    }

    /// <summary>
    /// Raises a random subset of entries, picked the same way as in ChaosValues, by a factor from
    /// 1.05 to 1.2. Increase values are rounded up, so 10 × 1.05 becomes 11.
    /// </summary>
    private void IncreaseLimit(List<StatsEntry> statsEntries, Item itemToPolish, ItemConfigSO itemConfig,
        bool isMustEffect)
    {
        var indecies = new List<int>();
        for (int i = 0; i < statsEntries.Count; i++)
        {
            if (this.GetUtility<Utility>().IsSuccessTrigger(40))
            {
                indecies.Add(i);
            }
        }

        if (indecies.Count == 0 && isMustEffect)
        {
            indecies.Add(UnityEngine.Random.Range(0, statsEntries.Count));
        }

        foreach (var index in indecies)
        {
            var statsEntry = statsEntries[index];
            if (itemConfig.Type == ItemType.Equipment)
            {
                RemovePrimaryEnhance(statsEntry, ref itemToPolish);
            }

            var multiplier = UnityEngine.Random.Range(1.05f, 1.2f);

            for (var i = 0; i < statsEntry.StatsModifiers.Count; i++)
            {
                statsEntry.StatsModifiers[i].Value *= multiplier;
                if (statsEntry.StatsModifiers[i].ModifierType == ModifierType.Increase)
                {
                    statsEntry.StatsModifiers[i].Value = Mathf.CeilToInt(statsEntry.StatsModifiers[i].Value);
                }
            }

            if (itemConfig.Type == ItemType.Equipment)
            {
                AddPrimaryEnhance(statsEntry, ref itemToPolish);
            }
        }
    }

    /// <summary>
    /// Adds a copy of the equipment to the main inventory and leaves the original unchanged.
    /// CanMaterialAvailable checks for free space before this is offered.
    /// </summary>
    private void PolishByMirrorStone(Item item)
    {
        var itemToLegend = item as Equipment;
        var copyItem = new Equipment();
        copyItem.Copy(itemToLegend);
        this.GetSystem<ItemManageSystem>().AddItem(copyItem, 1, InventoryType.Inventory);
    }

    private void PolishByLegancyStatsModifyStone(Item item)
    {
        // Only suffixes that have modifiers are candidates. CanMaterialAvailable rejects items
        // with none, which keeps the random pick off an empty list.
        var statsEntryHasSuffix = item as IHasSuffix;
        List<int> canLegancyIndecies = new List<int>();
        for (int i = 0; i < statsEntryHasSuffix.GetSuffixStatsEntries().Count; i++)
        {
            if (statsEntryHasSuffix.GetSuffixStatsEntries()[i].StatsModifiers.Count != 0)
                canLegancyIndecies.Add(i);
        }

        var index = canLegancyIndecies[UnityEngine.Random.Range(0, canLegancyIndecies.Count)];
        var statsEntry = statsEntryHasSuffix.GetSuffixStatsEntries()[index];
        RemovePrimaryEnhance(statsEntry, ref item);
        // The entry is rebuilt from the same StatsID and StatsLevel. The old enhance is removed
        // before the rebuild and the new one is added before the entry is stored in the list.
        statsEntry = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsEntry.StatsID],
            statsEntry.StatsLevel, true);
        AddPrimaryEnhance(statsEntry, ref item);
        statsEntryHasSuffix.GetSuffixStatsEntries()[index] = statsEntry;
    }

    /// <summary>
    /// Deletes the chosen suffix. The event carries the removed index so listeners can update the
    /// selection.
    /// </summary>
    private void RefineByCuttingStone(Item itemToRefine, int statsEntryIndex)
    {
        var hasStatsEntry = itemToRefine as IHasSuffix;
        var statsEntry = hasStatsEntry.GetSuffixStatsEntries()[statsEntryIndex];
        RemovePrimaryEnhance(statsEntry, ref itemToRefine);
        hasStatsEntry.GetSuffixStatsEntries().RemoveAt(statsEntryIndex);
        this.SendEvent(new CraftStatsEntryModifyEvent(statsEntryIndex));

        // Once the last suffix is gone, the quality falls back to Rare, the same quality a
        // prefix-only item gets from a magic stone.
        if (hasStatsEntry.GetSuffixStatsEntries().Count == 0)
        {
            (itemToRefine as IHasQuality).SetQuality(QualityType.Rare);
        }
    }

    /// <summary>
    /// Replaces the chosen suffix with a new entry of the same StatsID at a freshly rolled level.
    /// Only the level and values can change, never the stat itself.
    /// </summary>
    private void RefineByBlendingStone(Item itemToRefine, int statsEntryIndex, bool isPerfectBlend = false)
    {
        var hasStatsEntry = itemToRefine as IHasSuffix;

        var tier = 0;
        if (itemToRefine is IHasTier)
        {
            tier = (itemToRefine as IHasTier).GetTier();
        }

        var statsEntry = hasStatsEntry.GetSuffixStatsEntries()[statsEntryIndex];
        RemovePrimaryEnhance(statsEntry, ref itemToRefine);
        var newStatsEntry = new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB
            .StatsModifiers[statsEntry.StatsID], GetNewStatsLevel(tier, isPerfectBlend), true);

        AddPrimaryEnhance(newStatsEntry, ref itemToRefine);

        hasStatsEntry.GetSuffixStatsEntries()[statsEntryIndex] =
            newStatsEntry;

        this.SendEvent(new CraftStatsEntryModifyEvent(statsEntryIndex));
    }

    /// <summary>
    /// Clears the selected slot but keeps the inventory type. It goes through ModifyCraftItem with
    /// the default reset, so the material is cleared too.
    /// </summary>
    public void ResetCraft()
    {
        ModifyCraftItem(-1, _PlayerModel.CraftInfo.craftItemInventoryType);
    }

    /// <summary>
    /// Only used in Refine mode with an item selected and at least one suffix. The index is
    /// clamped, so 9 with 4 suffixes is stored as 3.
    /// </summary>
    public void SetStatsEntryIndex(int index)
    {
        if (_PlayerModel.CraftInfo.CurrentCraftMode != CraftMode.Refine ||
            _PlayerModel.CraftInfo.ItemSlotIndex == -1) return;
        var item = this.GetSystem<ItemManageSystem>().GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
            .Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        if (!(item is IHasSuffix hasStatsEntry) ||
            hasStatsEntry.GetSuffixStatsEntries().Count == 0)
            return;

        _PlayerModel.CraftInfo.StatsEntryIndex =
            Mathf.Clamp(index, 0, hasStatsEntry.GetSuffixStatsEntries().Count - 1);
        this.SendEvent(new CraftStatsEntryModifyEvent(index));
    }


    /// <summary>
    /// The previous slot and inventory type are captured before being overwritten, so
    /// ModifyLockedSlotIndex can unlock the old slot and lock the new one.
    /// </summary>
    public void SetCraftItem(int itemIndex, InventoryType inventoryType)
    {
        var lastItemSlotIndex = _PlayerModel.CraftInfo.ItemSlotIndex;

        _PlayerModel.CraftInfo.ItemSlotIndex = itemIndex;

        var lastInventoryType = _PlayerModel.CraftInfo.craftItemInventoryType;
        _PlayerModel.CraftInfo.craftItemInventoryType = inventoryType;
        
        this.GetSystem<ItemManageSystem>().ModifyLockedSlotIndex(itemIndex, lastItemSlotIndex, inventoryType, lastInventoryType);
        this.SendEvent(new CraftItemModifyEvent(itemIndex, CraftItemType.Item, InventoryType.Inventory));
    }

    /// <summary>
    /// Tracks material slot locks in the main inventory only. A material from any other inventory
    /// never locks or unlocks a slot.
    /// </summary>
    public void SetCraftMaterial(InventorySlot craftMaterial)
    {
        var lastSlotIndex = -1;
        if(_PlayerModel.CraftInfo.craftMaterialInventoryType == InventoryType.Inventory)
        {
            lastSlotIndex = _PlayerModel.CraftInfo.CraftMaterialIndex;
        }
        
        // Index and ID are cleared up front, so a null slot leaves no material selected.
        // craftMaterialInventoryType keeps its last value in that case.
        _PlayerModel.CraftInfo.CraftMaterialIndex = -1;
        _PlayerModel.CraftInfo.CraftMaterialId = -1;
        var locKedInventoryIndex = -1;
        
        if (craftMaterial != null)
        {
            _PlayerModel.CraftInfo.CraftMaterialIndex = craftMaterial.SlotIdx;
            _PlayerModel.CraftInfo.CraftMaterialId = craftMaterial.Item.ItemID;
            _PlayerModel.CraftInfo.craftMaterialInventoryType = craftMaterial.InventoryType;
            
            if(craftMaterial.InventoryType == InventoryType.Inventory)
            {
                locKedInventoryIndex = craftMaterial.SlotIdx;
            }
        }

        this.GetSystem<ItemManageSystem>()
            .ModifyLockedSlotIndex(locKedInventoryIndex, lastSlotIndex, InventoryType.Inventory, InventoryType.Inventory);
        this.SendEvent(new CraftItemModifyEvent(_PlayerModel.CraftInfo.CraftMaterialIndex, CraftItemType.Material,
            InventoryType.Inventory));
    }

    /// <summary>
    /// Rolls a level with Unity's exclusive int maximum. For tier 3, a normal roll gives 0–3 and a
    /// perfect blend gives 2–3. For tier 0, both give 0.
    /// </summary>
    public int GetNewStatsLevel(int tier, bool isPerfectBlend = false)
    {
        if (isPerfectBlend)
        {
            return UnityEngine.Random.Range(Mathf.Max(tier - 1, 0), tier + 1);
        }

        return UnityEngine.Random.Range(0, tier + 1);
    }

    /// <summary>
    /// Picks a random StatsID from the config's prefix or suffix list, excluding IDs already in
    /// ownedStatsEntry, and builds it at a level from GetNewStatsLevel. Returns null when no ID is
    /// left.
    /// </summary>
    public StatsEntry GetNewStatsEntry(ItemConfigSO itemConfig,
        List<StatsEntry> ownedStatsEntry, int itemTier, bool isPrefix, int dustCurrencyId = -1)
    {
        //获取所有可能的词条
        var list = new List<int>();
        foreach (var statsEntry in ownedStatsEntry)
        {
            list.Add(statsEntry.StatsID);
        }

        List<int> idList = new List<int>();

        if (dustCurrencyId != -1)
        {
            foreach (var statsID in isPrefix ? itemConfig.PrefixStatsModifierID : itemConfig.SuffixStatsModifierID)
            {
                //符合尘土对应的信仰条件
                if (!list.Contains(statsID)
                    && this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsID].FaithTypes.Contains(
                        (FaithType)(((int)this.GetSystem<ItemManageSystem>().GetItemConfig(dustCurrencyId)
                                         .CurrencyType -
                                     1) %
                                    6)))
                {
                    idList.Add(statsID);
                }
            }

            // If no unowned ID carries the dust's faith, the roll falls back to any unowned ID, so
            // the dust narrows the choice without blocking it.
            if (idList.Count == 0)
            {
                foreach (var statsID in isPrefix ? itemConfig.PrefixStatsModifierID : itemConfig.SuffixStatsModifierID)
                {
                    if (!list.Contains(statsID))
                    {
                        idList.Add(statsID);
                    }
                }
            }
        }
        else
        {
            foreach (var statsID in isPrefix ? itemConfig.PrefixStatsModifierID : itemConfig.SuffixStatsModifierID)
            {
                if (!list.Contains(statsID))
                {
                    idList.Add(statsID);
                }
            }
        }

        if (idList.Count == 0) return null;

        var level = GetNewStatsLevel(itemTier);
        var index = idList[UnityEngine.Random.Range(0, idList.Count)];
        return new StatsEntry(this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[index], level, true);
    }

    /// <summary>
    /// Rings have a separate check that can yield the SmithRing. Otherwise a random legendary is
    /// drawn from ItemToLegendaryDict for the base ID, which CanMaterialAvailable requires to
    /// contain that ID for a lucky stone.
    /// </summary>
    public Item GetLegendItem(int baseItemID)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        var id = 0;
        if ((itemManageSystem.GetItemConfig(baseItemID) as EquipmentConfigSO).EquipmentType == EquipmentType.Ring &&
            this.GetUtility<Utility>().IsSuccessTrigger(5))
        {
            id = ItemDB.SmithRing;
        }
        else
        {
            id = ItemDB.ItemToLegendaryDict[baseItemID][
                UnityEngine.Random.Range(0, ItemDB.ItemToLegendaryDict[baseItemID].Length)];
        }

        // The guide entry is unlocked before the item is generated, and transmog is unlocked for
        // the generated item.
        itemManageSystem.UnlockGuideItem(itemManageSystem.GetItemConfig(id) as EquipmentConfigSO);
        var item = itemManageSystem.GenerateItem(id, 1);
        itemManageSystem.UnlockEquipTransmog(item);

        return item;
    }

    /// <summary>
    /// -1 clears the dust. IsDustEnough treats -1 as always affordable, and GetNewStatsEntry skips
    /// the faith filter for it.
    /// </summary>
    public void SetDust(int dustCurrencyId)
    {
        _PlayerModel.CraftInfo.CurrentDustCurrencyID = dustCurrencyId;
        this.SendEvent(new CraftItemModifyEvent(dustCurrencyId, CraftItemType.Dust, InventoryType.Inventory));
    }

    /// <summary>
    /// Dust cost grows with the item's tier: (tier + 1) × 5, so tier 2 costs 15. Items without a
    /// tier cost 5, and no selected item costs 0.
    /// </summary>
    public int GenerateDustConsumeAmount()
    {
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1) return 0;
        var item = this.GetSystem<ItemManageSystem>()
            .GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
            .Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;

        var tier = 0;
        if (item is IHasTier hasTier)
        {
            tier = hasTier.GetTier();
        }

        return (tier + 1) * 5;
    }

    /// <summary>
    /// With isResetMaterial the material and the stone-upgrade material are cleared. Otherwise the
    /// material stays, and only a dust that is no longer usable or affordable for the new item is
    /// dropped.
    /// </summary>
    public void ModifyCraftItem(int itemSlotIndex, InventoryType inventoryType, bool isResetMaterial = true)
    {
        SetCraftItem(itemSlotIndex, inventoryType);
        if (isResetMaterial)
        {
            ModifyCraftMaterial(null);
            ModifyStoneUpgradeCraftMaterial(-1);
        }
        else
        {
            if (!CanPickDust() || !IsDustEnough(_PlayerModel.CraftInfo.CurrentDustCurrencyID))
            {
                SetDust(-1);
            }

            // The stats index goes back to the first suffix, because the old index belongs to the
            // previous item.
            SetStatsEntryIndex(0);
        }
    }

    /// <summary>
    /// Dust is cleared together with the material, because which dusts are usable depends on the
    /// material (see IsDustAvailable).
    /// </summary>
    public void ModifyCraftMaterial(InventorySlot itemSlot)
    {
        SetCraftMaterial(itemSlot);
        SetDust(-1);
    }

    /// <summary>
    /// Right-click crafting applies the selected material to target without going through the
    /// bench. It returns false, charging nothing, when any precondition fails.
    /// </summary>
    public bool TryQuickCraft(InventorySlot target)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var craftInfo = _PlayerModel.CraftInfo;

        // The target must be in the inventory, the repository or the equipment inventory, and an
        // equipment slot also needs CanAdjust.
        if (!_PlayerModel.IsRightClickCraft ||
            target?.Item == null ||
            target.IsLocked ||
            target.Item.IsLocked ||
            craftInfo.CraftMaterialId < 0 ||
            !CanRightClickCurrency(craftInfo.CraftMaterialId) ||
            ((target.InventoryType == InventoryType.Inventory || target.InventoryType == InventoryType.Repository || target.InventoryType == InventoryType.Equipment) &&
             (target.InventoryType != InventoryType.Equipment || itemManageSystem.CanAdjust())) == false)
        {
            return false;
        }

        var materialSlots = itemManageSystem.GetInventory(craftInfo.craftMaterialInventoryType).Slots;
        if (craftInfo.CraftMaterialIndex < 0 ||
            craftInfo.CraftMaterialIndex >= materialSlots.Length)
        {
            return false;
        }

        var materialSlot = materialSlots[craftInfo.CraftMaterialIndex];
        // The remembered material slot must still hold the same item ID, with a positive amount,
        // and must not be locked.
        if (materialSlot.Item?.ItemID != craftInfo.CraftMaterialId ||
            materialSlot.Amount <= 0 ||
            materialSlot.Item.IsLocked)
        {
            return false;
        }

        var previousInventoryType = craftInfo.craftItemInventoryType;
        var previousItemSlotIndex = craftInfo.ItemSlotIndex;
        var previousCraftMode = craftInfo.CurrentCraftMode;

        // CraftInfo is pointed at the target and the material's mode before the checks, because
        // CanCraftItemInMode, CanContinueUseMaterial, GetCraftPrice and the commands all read
        // CraftInfo.
        craftInfo.craftItemInventoryType = target.InventoryType;
        craftInfo.ItemSlotIndex = target.SlotIdx;
        craftInfo.CurrentCraftMode = GetCraftModeOfCurrency(craftInfo.CraftMaterialId);

        try
        {
            if (!CanCraftItemInMode(target.Item, craftInfo.CurrentCraftMode) ||
                !CanContinueUseMaterial(target.Item))
            {
                return false;
            }

            // Quick craft is paid like the craft panel's buttons, at the price for the target.
            var price = GetCraftPrice();
            if (!itemManageSystem.CheckGoldIsEnough(price))
            {
                return false;
            }
            itemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -price);

            if (craftInfo.CurrentCraftMode == CraftMode.Polish)
            {
                // The command is sent while CraftInfo still points at the target.
                this.SendCommand(new PolishItemCommand(target));
            }
            else
            {
                this.SendCommand(new RefineItemCommand(target));
            }

            return true;
        }
        finally
        {
            // The finally block restores the bench selection on every exit, including the early
            // false returns inside the try.
            craftInfo.craftItemInventoryType = previousInventoryType;
            craftInfo.ItemSlotIndex = previousItemSlotIndex;
            craftInfo.CurrentCraftMode = previousCraftMode;
        }
    }

    /// <summary>
    /// Returns 0 when no item is selected.
    /// </summary>
    public int GetCraftPrice()
    {
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return 0;
        }

        var item = this.GetSystem<ItemManageSystem>().GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        if (item is not IHasTier)
        {
            // Non-tier items get a random price from 1700 to 2199 (the int max is exclusive),
            // drawn anew on every call. That is why CraftView caches the price in _CraftPrice
            // rather than recomputing it at payment.
            return UnityEngine.Random.Range(1700, 2200);
        }
        var hasTier = item as IHasTier;
        if (_PlayerModel.CraftInfo.CurrentCraftMode == CraftMode.Polish)
        {
            // The polish cost is ceil(30 × 1.7^tier): 30 at tier 0 and 87 at tier 2 (30 × 2.89 =
            // 86.7).
            return Mathf.CeilToInt(30 * Mathf.Pow(1.7f, hasTier.GetTier()));
        }
        else
        {
            // The refine cost is linear in tier: (tier + 1) × 1400, so tier 2 costs 4200.
            return (hasTier.GetTier() + 1) * 1400;
        }
    }

    /// <summary>
    /// Skill-stone materials are not tied to a slot. The slot-based material is cleared first, and
    /// only the ID is then set.
    /// </summary>
    public void ModifyStoneUpgradeCraftMaterial(int materialId)
    {
        SetCraftMaterial(null);
        _PlayerModel.CraftInfo.CraftMaterialId = materialId;
        this.SendEvent(new CraftItemModifyEvent(materialId, CraftItemType.Material, InventoryType.Inventory));
    }

    public bool IsModeCanUseCraftMaterial(CraftMaterialConfigSO craftMaterialConfig)
    {
        // A material fits only when its RequiredCraftMode equals the current bench mode.
        return craftMaterialConfig.RequiredCraftMode == _PlayerModel.CraftInfo.CurrentCraftMode;
    }

    public bool CanStoneUseUpgradeMaterial(int stoneUpgradeMaterialID)
    {
        // The IDs from Lv1 to Lv3 inclusive are treated as the upgrade materials, and both chaos
        // stones are also accepted for skill stones.
        if ((stoneUpgradeMaterialID >= ItemDB.SkillStoneUpgradeMaterialLv1 && stoneUpgradeMaterialID <= ItemDB.SkillStoneUpgradeMaterialLv3) || stoneUpgradeMaterialID == ItemDB.ChaosStone || stoneUpgradeMaterialID == ItemDB.AdvanChaosStone)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Magic stones accept dust currency types 1–6 and refine stones accept 7–12. Any other
    /// material allows no dust.
    /// </summary>
    public bool IsDustAvailable(int dustId)
    {
        var currencyType = this.GetSystem<ItemManageSystem>().GetItemConfig(dustId).CurrencyType;
        if (_PlayerModel.CraftInfo.CraftMaterialId == ItemDB.MagicStone)
        {
            return (int)currencyType >= 1 && (int)currencyType <= 6;
        }

        if (_PlayerModel.CraftInfo.CraftMaterialId == ItemDB.RefineStone)
        {
            return (int)currencyType >= 7 && (int)currencyType <= 12;
        }

        return false;
    }

    /// <summary>
    /// Dust can be picked only for a magic or refine stone on an item that has a tier or is an Egg
    /// or a MassarceTicket. Blood and magic potions are excluded.
    /// </summary>
    public bool CanPickDust()
    {
        //检查物品是否存在
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var inventoryType = _PlayerModel.CraftInfo.craftItemInventoryType;
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1 || itemManageSystem.GetInventory(
                inventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item == null)
        {
            return false;
        }

        var item = itemManageSystem.GetInventory(inventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex]
            .Item;
        var itemConfig = itemManageSystem.GetItemConfig(item.ItemID);
        //检查物品是否可以淬炼
        var itemTier = item as IHasTier;

        if (_PlayerModel.CraftInfo.CraftMaterialId != ItemDB.MagicStone &&
            _PlayerModel.CraftInfo.CraftMaterialId != ItemDB.RefineStone)
            return false;

        if (itemTier == null && item.ItemID != ItemDB.Egg && item.ItemID != ItemDB.MassarceTicket)
            return false;

        if (itemConfig.Type == ItemType.Equipment)
        {
            if ((item as Equipment).EquipmentType == EquipmentType.BloodPotion ||
                (item as Equipment).EquipmentType == EquipmentType.MagicPotion)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Compares the tier-based cost from GenerateDustConsumeAmount with the player's balance of
    /// that dust's currency type.
    /// </summary>
    public bool IsDustEnough(int dustId)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        return dustId == -1 ||
               GenerateDustConsumeAmount() <=
               this.GetModel<GameCoreModel>().GameSaveData.SharedCurrencyDict[
                   itemManageSystem.GetItemConfig(dustId).CurrencyType];
    }

    /// <summary>
    /// Returns false when no item is selected. Otherwise the selected slot is expected to hold an
    /// item, because its ItemID is read directly.
    /// </summary>
    public bool IsCraftItemStone()
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1) return false;
        var itemToCraft =
            itemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType)
                .Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        return this.GetSystem<ItemManageSystem>().GetItemConfig(itemToCraft.ItemID).Type == ItemType.SkillStone;
    }

    /// <summary>
    /// No cap here. The matching level checks in CanMaterialAvailable stop the increment at 3.
    /// </summary>
    public void PolishSkillStone(SkillStone skillStone)
    {
        skillStone.SkillStoneLevel++;
    }

    /// <summary>
    /// The material must be one that can be shown for this item, must accept this item, and must
    /// have a non-zero stock. Skill stones draw that stock from shared currency, other items from
    /// material amounts.
    /// </summary>
    public bool CanContinueUseMaterial(Item item)
    {
        if (_PlayerModel.CraftInfo.CraftMaterialId == -1 ||
            !CanMaterialDisplayable(_PlayerModel.CraftInfo.CraftMaterialId))
            return false;

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var curMaterialAmount = IsCraftItemStone()
            ? this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(
                itemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CraftMaterialId).CurrencyType)
            : itemManageSystem.GetMaterialAmount(_PlayerModel.CraftInfo.CraftMaterialId);
        if (!CanMaterialAvailable(_PlayerModel.CraftInfo.CraftMaterialId, item) || curMaterialAmount == 0)
            return false;

        return true;
    }

    public bool CanMaterialDisplayable(int materialID)
    {
        var isStone = IsCraftItemStone();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        // Any material that PetCultivationRules recognises as a merge material is hidden from the
        // bench.
        if (PetCultivationRules.TryGetMergeMaterial(
                itemManageSystem.GetItemConfig(materialID).ItemName,
                out _,
                out _))
        {
            return false;
        }

        // With a skill stone selected, only upgrade and chaos materials show. Otherwise Litter
        // items and materials for the other mode are hidden.
        if (isStone && !CanStoneUseUpgradeMaterial(materialID)) return false;
        if (!isStone && (itemManageSystem.GetItemConfig(materialID).Type == ItemType.Litter ||
                         !IsModeCanUseCraftMaterial(
                             itemManageSystem.GetItemConfig(materialID) as CraftMaterialConfigSO)))
            return false;

        return true;
    }

    /// <summary>
    /// Per-material rules for whether a material can act on this item. The material's
    /// RequiredQualityTypes must include the item's quality when the item has one.
    /// </summary>
    public bool CanMaterialAvailable(int materialID, Item item)
    {
        if (item == null) return false;
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        var itemConfig = itemManageSystem.GetItemConfig(item.ItemID);

        var materialConfig = itemManageSystem.GetItemConfig(materialID) as CraftMaterialConfigSO;
        //判断物品是否可以使用材料替换词条
        if (item is IHasQuality hasQuality && !materialConfig.RequiredQualityTypes.Contains(hasQuality.GetQuality()))
            return false;

        var hasPrefixEntry = item as IHasPrefix;
        var hasSuffixEntry = item as IHasSuffix;

        switch (materialID)
        {
            case ItemDB.MagicStone:
                // The magic stone needs room for a prefix, so it works on fewer than 2 prefixes
                // and not on a cloak.
                return hasPrefixEntry != null && hasPrefixEntry.GetPrefixStatsEntries().Count < 2 && !IsCloak(item);
            case ItemDB.RefineStone:
                if (itemConfig.Type == ItemType.Equipment)
                {
                    if ((item as Equipment).EquipmentType == EquipmentType.BloodPotion ||
                        (item as Equipment).EquipmentType == EquipmentType.MagicPotion ||
                        (item as Equipment).EquipmentType == EquipmentType.Cloak)
                        return false;
                }

                // The refine stone needs fewer than 4 suffixes. Potions and cloaks are excluded.
                return hasSuffixEntry is { } && hasSuffixEntry.GetSuffixStatsEntries().Count < 4;
            case ItemDB.MysticalStone:
                if (itemConfig.Type == ItemType.Equipment)
                {
                    if ((item as Equipment).EquipmentType == EquipmentType.BloodPotion ||
                        (item as Equipment).EquipmentType == EquipmentType.MagicPotion ||
                        (item as Equipment).EquipmentType == EquipmentType.Cloak)
                        return false;
                }

                return hasPrefixEntry is { } && hasSuffixEntry is { };
            case ItemDB.LuckyStone:
                return itemConfig.Type == ItemType.Equipment &&
                       ItemDB.ItemToLegendaryDict.ContainsKey(itemConfig.ItemID);
            case ItemDB.AscensionStone:
                var hasTier = item as IHasTier;
                // The ascension stone needs a tier below 7, at least one prefix and one suffix,
                // and must not be used on a cloak, so PolishByAscensionStone always has lists to
                // work on.
                return hasTier != null && (hasTier.GetTier() < 7 &&
                                           hasPrefixEntry is { } &&
                                           hasPrefixEntry.GetPrefixStatsEntries().Count > 0 &&
                                           hasSuffixEntry is { } &&
                                           hasSuffixEntry.GetSuffixStatsEntries().Count > 0 &&
                                           !IsCloak(item));
            case ItemDB.ChaosStone:
                return true;

            case ItemDB.CuttingStone:
                return true;
            case ItemDB.BlendingStone:
                return true;
            // Each upgrade tier fits only the stone level just below it: Lv1 on level 0, Lv2 on 1,
            // Lv3 on 2.
            case ItemDB.SkillStoneUpgradeMaterialLv1:
                return itemConfig.Type == ItemType.SkillStone && (item as SkillStone).SkillStoneLevel == 0;
            case ItemDB.SkillStoneUpgradeMaterialLv2:
                return itemConfig.Type == ItemType.SkillStone && (item as SkillStone).SkillStoneLevel == 1;
            case ItemDB.SkillStoneUpgradeMaterialLv3:
                return itemConfig.Type == ItemType.SkillStone && (item as SkillStone).SkillStoneLevel == 2;
            case ItemDB.PerfectBlendStone:
                return true;
            case ItemDB.AdvanChaosStone:
                return true;
            case ItemDB.MirrorStone:
                return itemConfig.Type == ItemType.Equipment &&
                       !IsCloak(item) &&
                       itemManageSystem.CheckItemCanAddToInventory(itemConfig.ItemID, 1, InventoryType.Inventory);
            case ItemDB.LegancyStatsModifyStone:
                var statsEntryHasSuffix = item as IHasSuffix;
                if (statsEntryHasSuffix == null)
                    return false;
                List<int> canLegancyIndecies = new List<int>();
                for (int i = 0; i < statsEntryHasSuffix.GetSuffixStatsEntries().Count; i++)
                {
                    if (statsEntryHasSuffix.GetSuffixStatsEntries()[i].StatsModifiers.Count != 0)
                        canLegancyIndecies.Add(i);
                }

                // Mirrors the candidate scan in PolishByLegancyStatsModifyStone, so that method
                // never picks from an empty list.
                if (canLegancyIndecies.Count == 0)
                    return false;

                return !IsCloak(item);
        }

        return false;
    }

    /// <summary>
    /// Checks whether the selected suffix is a strong roll. The entry must be at least the item's
    /// tier, and then any one of its modifiers must reach a per-tier threshold.
    /// </summary>
    public bool IsNiceStats(Item item)
    {
        var suffixEntry = item as IHasSuffix;
        var tier = (item as IHasTier).GetTier();

        var statsEntry = suffixEntry.GetSuffixStatsEntries()[_PlayerModel.CraftInfo.StatsEntryIndex];
        if (statsEntry.StatsLevel < tier) return false;

        StatsModifierConfigSO statsModifierConfig =
            this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(statsEntry.StatsID);
        for (int j = 0; j < statsModifierConfig.statsModifierConfig.Count; j++)
        {
            var config = statsModifierConfig.statsModifierConfig[j];
            // Threshold = StandardValue + tier × StandardDiffValue + StandardDiffValue × (1 when
            // ShowNiceStatsTip is on, else 0.8). With 10, 2 and tier 3, the setting on gives 18.
            float standardVal = config.StandardValue + tier * config.StandardDiffValue;
            float denominator = this.GetModel<GameCoreModel>().GameSaveData.Settings.ShowNiceStatsTip ? 1 : 0.8f;
            var niceStandardValue = standardVal + config.StandardDiffValue * denominator;
            var statsValue = statsEntry.StatsModifiers[j].Value;

            // Multiply-type values are compared in hundredths. For 0.1, 0.02 and tier 1 with the
            // setting off, the threshold is 0.136, floored to 13, so a value of 0.14 (14) passes.
            if (config.ModifierType == ModifierType.Multiply ||
                config.ModifierType == ModifierType.MultiplySeperate)
            {
                statsValue = Mathf.RoundToInt(statsValue * 100f);
                niceStandardValue = Mathf.FloorToInt(niceStandardValue * 100f);
            }

            if (statsValue >= Mathf.FloorToInt(niceStandardValue))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the cutting, blending and perfect blend stones are refine materials; any other ID,
    /// including -1, maps to Polish.
    /// </summary>
    public CraftMode GetCraftModeOfCurrency(int itemID)
    {
        if (itemID == ItemDB.CuttingStone ||
            itemID == ItemDB.BlendingStone ||
            itemID == ItemDB.PerfectBlendStone)
        {
            return CraftMode.Refine;
        }

        return CraftMode.Polish;
    }

    /// <summary>
    /// Lists the materials that TryQuickCraft accepts. Magic and refine stones, the blending and
    /// cutting stones and the skill-stone upgrade materials are not in this list.
    /// </summary>
    public bool CanRightClickCurrency(int materialID)
    {
        return materialID == ItemDB.MysticalStone ||
               materialID == ItemDB.LuckyStone ||
               materialID == ItemDB.AscensionStone ||
               materialID == ItemDB.ChaosStone ||
               materialID == ItemDB.AdvanChaosStone ||
               materialID == ItemDB.MirrorStone ||
               materialID == ItemDB.LegancyStatsModifyStone;
    }
}
