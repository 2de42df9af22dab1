using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary>
/// The idle item filter: a drop in battle that the hero's idle options keep, sell or break down
/// (DropItemView's auto pickup, with the options set through ItemFilterView's handlers), the
/// advanced rules (FilterManager) it is judged by, and the inventory batch rules.
/// </summary>
public class FilterTests : GameTest
{
    readonly IArchitecture core;
    readonly ItemManageSystem items;
    readonly FilterManager filters;
    readonly HeroSaveData hero;
    // Base equipment the code names only by number (ItemDB's WorldDropEquipmentId).
    const int Helmet = 83, LegendChest = 108;
    // Stats modifier ids of helmet affixes: AttackSpeed (prefix), Dexterity (suffix).
    const int AttackSpeed = 22, Dexterity = 31;

    public FilterTests()
    {
        hero = TestGame.NewHero(0);
        core = TestGame.Core;
        items = core.GetSystem<ItemManageSystem>();
        filters = core.GetUtility<FilterManager>();
        UnityEngine.Random.InitState(11);
    }

    int Gold => core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold);

    Inventory Bag => items.GetInventory(InventoryType.Inventory);

    /// <summary>A generated item of the given quality and, when given, tier (GetTier).</summary>
    Equipment Gen(int itemId, QualityType quality, int tier = -1)
    {
        Equipment item;
        do
        {
            item = (Equipment)items.GenerateItem(itemId, 1, 60, quality == QualityType.Epic ? 1900 : 0);
        }
        while (item.Quality != quality);
        if (tier >= 0)
        {
            item.SetTier(tier);
        }
        return item;
    }

    /// <summary>A rule as the advanced filter's detail panel saves it: Quality 0 any, else QualityType + 1; Tier 0 any, else "T{Tier} or better".</summary>
    static FilterRule Rule(RuleItemType type, int quality = 0, int tier = 0, bool enabled = true, params int[] affixes)
    {
        var rule = new FilterRule(type) { Quality = quality, Tier = tier, Enabled = enabled };
        if (affixes.Length > 0)
        {
            rule.AffixFilterIds = affixes;
        }
        return rule;
    }

    bool Passes(Item item, params FilterRule[] rules) => filters.IsPassFilter(item, items, rules.ToList());

    /// <summary>
    /// BattleManager.SpwanLoot for a DropItemEvent: the drop prefab's view gets the item; once the
    /// drop animation lands, AnimateEquipment auto-picks it up when AutoCollectRewards is on.
    /// </summary>
    DropItemView Drop(Item item)
    {
        DropItemView view = Make<DropItemView>(v => v.ItemInstance = item);
        view.GenerateItemEffect();
        view.IsDropComplete = true;
        if (hero.IdleOptionInfo.AutoCollectRewards)
        {
            view.AutoPickUpItem();
        }
        return view;
    }

    bool InBag(Item item) => Bag.Slots.Any(s => s.Item == item);

    [Fact]
    public void ADropTheRulesKeepIsPickedUpAndOneTheyDoNotIsSoldOrBrokenDown()
    {
        TestGame.StartBattle();
        // The idle panel: auto collect, apply rules, sell first; one rule, helmets of Epic or better.
        var panel = Make<ItemFilterView>();
        panel.SetAutoCollect(true);
        panel.ApplyFilterRule(true);
        panel.SoldFirst(true);
        hero.IdleOptionInfo.FilterRules.Add(Rule(RuleItemType.Helmet, quality: 3));

        Equipment epic = Gen(Helmet, QualityType.Epic);
        Drop(epic);
        Assert.True(InBag(epic));

        int gold = Gold;
        Equipment rare = Gen(Helmet, QualityType.Rare);
        Drop(rare);
        Assert.False(InBag(rare));
        Assert.Equal(gold + items.GetGoldGainAmount(rare.Price), Gold);

        // Break down first: a Rare item gives a magic stone fragment and no gold.
        panel.DecomposeFirst(true);
        gold = Gold;
        Equipment rare2 = Gen(Helmet, QualityType.Rare);
        Drop(rare2);
        Assert.False(InBag(rare2));
        Assert.Equal(gold, Gold);
        Assert.Equal(1, Bag.Slots.Where(s => s.Item?.ItemID == ItemDB.MagicStoneFragment).Sum(s => s.Amount));
    }

    [Fact]
    public void ADropThatCannotBeBrokenDownIsSoldAndWithNoOperationItStaysOnTheGround()
    {
        var panel = Make<ItemFilterView>();
        panel.SetAutoCollect(true);
        panel.ApplyFilterRule(true);
        panel.DecomposeFirst(true);
        hero.IdleOptionInfo.FilterRules.Add(Rule(RuleItemType.Ring));

        // A Normal helmet cannot be broken down, so it is sold.
        int gold = Gold;
        Equipment normal = Gen(Helmet, QualityType.Normal);
        Drop(normal);
        Assert.False(InBag(normal));
        Assert.Equal(gold + items.GetGoldGainAmount(normal.Price), Gold);

        // Unticking the option leaves a rejected drop where it lies, to be picked up by hand.
        panel.DecomposeFirst(false);
        Equipment rare = Gen(Helmet, QualityType.Rare);
        Drop(rare);
        Assert.Equal(gold + items.GetGoldGainAmount(normal.Price), Gold);
        Assert.False(InBag(rare));
        Assert.DoesNotContain(Bag.Slots, s => s.Item?.ItemID == ItemDB.MagicStoneFragment);
    }

    [Fact]
    public void ARuleMatchesItsItemKindOrCategoryAndQualityAndTierAtLeastItsOwn()
    {
        Equipment rare = Gen(Helmet, QualityType.Rare, tier: 4);
        // Kind: a ring rule does not take a helmet; the Armor category does.
        Assert.False(Passes(rare, Rule(RuleItemType.Ring)));
        Assert.True(Passes(rare, Rule(filters.GetCategoryMask(FilterRuleCategory.Armor))));
        // A rule saved by kind index (15, Helmet), or by category and sub type only, still matches.
        Assert.True(Passes(rare, Rule((RuleItemType)15)));
        Assert.True(Passes(rare, new FilterRule(0) { Category = FilterRuleCategory.Armor, SubType = 0 }));

        // Quality: Rare or better passes a Rare item, Epic or better does not.
        Assert.True(Passes(rare, Rule(RuleItemType.Helmet, quality: 2)));
        Assert.False(Passes(rare, Rule(RuleItemType.Helmet, quality: 3)));

        // Tier: GetTier 4 is T3, which passes "T3 or better" but not "T2 or better".
        Assert.True(Passes(rare, Rule(RuleItemType.Helmet, tier: 3)));
        Assert.False(Passes(rare, Rule(RuleItemType.Helmet, tier: 2)));
        // A legendary item (always GetTier 0, T7) passes any tier.
        Equipment legend = Gen(LegendChest, QualityType.Legend);
        Assert.True(Passes(legend, Rule(RuleItemType.Chest, tier: 1)));
    }

    [Fact]
    public void AnItemPassesWhenAnyEnabledRulePassesItAndFailsWhenNone()
    {
        Equipment rare = Gen(Helmet, QualityType.Rare);
        FilterRule epicHelmets = Rule(RuleItemType.Helmet, quality: 3);
        FilterRule rings = Rule(RuleItemType.Ring);
        FilterRule anyHelmet = Rule(RuleItemType.Helmet);
        FilterRule offHelmet = Rule(RuleItemType.Helmet, enabled: false);

        Assert.False(Passes(rare, epicHelmets, rings));
        // A later rule that passes it wins over an earlier one that does not, in either order.
        Assert.True(Passes(rare, epicHelmets, rings, anyHelmet));
        Assert.True(Passes(rare, anyHelmet, epicHelmets));
        // A disabled rule counts for nothing.
        Assert.False(Passes(rare, offHelmet, epicHelmets));
    }

    [Fact]
    public void AnAffixRuleNeedsEachChosenAffixOnTheItem()
    {
        Equipment helmet = Gen(Helmet, QualityType.Normal);
        helmet.PrefixStats.Add(new StatsEntry(items.GetStatsModifierConfig(AttackSpeed), 0));
        Assert.True(Passes(helmet, Rule(RuleItemType.Helmet, affixes: new[] { AttackSpeed, -1 })));
        Assert.False(Passes(helmet, Rule(RuleItemType.Helmet, affixes: new[] { AttackSpeed, Dexterity })));

        helmet.SuffixStats.Add(new StatsEntry(items.GetStatsModifierConfig(Dexterity), 0));
        Assert.True(Passes(helmet, Rule(RuleItemType.Helmet, affixes: new[] { AttackSpeed, Dexterity })));
    }

    [Fact]
    public void StonesAndMaterialsPassOnTheirOwnFiltersAndEquipmentOnlyOnRules()
    {
        var panel = Make<ItemFilterView>(v => v.StoneLevels = new[] { Make<TMPro.TMP_InputField>() });
        bool Pass(Item item) => Drop(item).IsPassFilter();

        // Skill stones: at least the level typed in the panel, and only while their kind is ticked.
        var stone = (SkillStone)items.GenerateItem(ItemDB.SkillStone, 1, 30);
        panel.SetStoneFilterLevel(0, stone.skill.Level.ToString());
        Assert.True(Pass(stone));
        panel.SetStoneFilterLevel(0, (stone.skill.Level + 1).ToString());
        Assert.False(Pass(stone));
        panel.SetStoneFilterLevel(0, "1");
        panel.ModifyStoneFilter(0, false);
        Assert.False(Pass(stone));

        // Materials: by their own tick.
        Item magicStone = items.GenerateItem(ItemDB.MagicStone);
        Assert.True(Pass(magicStone));
        panel.SetMaterialFilter(0, false);
        Assert.False(Pass(magicStone));

        // Equipment: anything while rules are off; with rules on and none saved, nothing; the old
        // panel's rules are used while there are no new ones.
        Equipment helmet = Gen(Helmet, QualityType.Normal);
        Assert.True(Pass(helmet));
        panel.ApplyFilterRule(true);
        Assert.False(Pass(helmet));
        hero.IdleOptionInfo.ItemFilterRules.Add(new ItemFilterRule { ItemType = RuleItemType.Helmet, AffixFilterIds = new[] { -1, -1 } });
        Assert.True(Pass(helmet));
        hero.IdleOptionInfo.FilterRules.Add(Rule(RuleItemType.Ring));
        Assert.False(Pass(helmet));
    }

    [Fact]
    public void BatchSaleMatchesUnlockedEquipmentByExactQualityCategoryAndTierRange()
    {
        var bench = new Inventory(5, InventoryType.Inventory);
        int next = 0;
        InventorySlot Slot(Item item)
        {
            InventorySlot slot = bench.Slots[next++];
            slot.Item = item;
            slot.Amount = 1;
            return slot;
        }
        InventorySlot rare = Slot(Gen(Helmet, QualityType.Rare, tier: 4));
        // Category 3 is armor; quality is exact (Rare + 1); tier range in T (GetTier 4 is T3).
        Assert.True(InventoryBatchRules.MatchesSale(rare, 3, 2, 3, 3));
        Assert.False(InventoryBatchRules.MatchesSale(rare, 1, 0, 0, 7));
        Assert.False(InventoryBatchRules.MatchesSale(rare, 0, 1, 0, 7));
        Assert.False(InventoryBatchRules.MatchesSale(rare, 0, 0, 4, 7));

        // A legendary item only with the whole tier range.
        InventorySlot legend = Slot(Gen(LegendChest, QualityType.Legend));
        Assert.True(InventoryBatchRules.MatchesSale(legend, 3, 4, 1, 7));
        Assert.False(InventoryBatchRules.MatchesSale(legend, 3, 4, 7, 7));

        // Never a locked item or slot, nor anything that is not equipment.
        rare.Item.IsLocked = true;
        Assert.False(InventoryBatchRules.MatchesSale(rare, 0, 0, 0, 7));
        Assert.False(InventoryBatchRules.MatchesSale(Slot(items.GenerateItem(ItemDB.MagicStone)), 0, 0, 0, 7));
    }

    [Fact]
    public void AStackMovesUpToTheTargetsRoomAndASplitStackGetsItsOwnItem()
    {
        InventorySlot[] slots = new Inventory(4, InventoryType.Inventory).Slots;
        InventorySlot source = slots[0], full = slots[1], empty = slots[2], other = slots[3];
        (source.Item, source.Amount) = (items.GenerateItem(ItemDB.MagicStone), 5);
        (full.Item, full.Amount) = (items.GenerateItem(ItemDB.MagicStone), 8);
        Assert.Equal(2, InventoryBatchRules.MoveStack(source, full, 10));
        Assert.Equal(10, full.Amount);
        Assert.Equal(3, source.Amount);

        // Into an empty slot with too little room: a copy, so the two stacks do not share one item.
        Assert.Equal(2, InventoryBatchRules.MoveStack(source, empty, 2));
        Assert.NotSame(source.Item, empty.Item);
        Assert.Equal(ItemDB.MagicStone, empty.Item.ItemID);
        Assert.Equal(1, source.Amount);

        // Not onto another item or a differently locked stack; the last unit empties the source.
        (other.Item, other.Amount) = (items.GenerateItem(ItemDB.RefineStone), 1);
        Assert.Equal(0, InventoryBatchRules.MoveStack(source, other, 10));
        empty.Item.IsLocked = true;
        Assert.Equal(0, InventoryBatchRules.MoveStack(source, empty, 10));
        empty.Item.IsLocked = false;
        Assert.Equal(1, InventoryBatchRules.MoveStack(source, empty, 10));
        Assert.Null(source.Item);
    }
}
