/*
 * Tests the blacksmith's dust, the skill book and the views that show them, against a new hero
 * built by TestGame.NewHero(0), using the real systems fetched from TestGame.Core and components
 * built with Make. The constructor runs again for each test, then sets the main-screen game state
 * and seeds Unity's random generator. Give and Equip put items into the inventory the way play
 * does. Tests then assert on shared currency, slot contents, stats and the text of the views.
 */
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The blacksmith's dust, the skill book (a stone's skill equipped, a support gem socketed, a soul
/// skill activated) and the views that showed them wrongly: the skill book without an off-hand,
/// the craft preview refreshed while hidden, the tooltip of a skill without requirements.
/// </summary>
public class CraftSkillTests : GameTest
{
    /// <summary>
    /// Fetched in the constructor, after NewHero(0) has set up the hero, so each test reads them
    /// from that hero's core.
    /// </summary>
    readonly IArchitecture core;
    readonly ItemManageSystem items;
    readonly SkillSystem skills;
    readonly CraftSystem craft;
    readonly PlayerModel player;
    const int Helmet = 83;

    public CraftSkillTests()
    {
        TestGame.NewHero(0);
        core = TestGame.Core;
        items = core.GetSystem<ItemManageSystem>();
        skills = core.GetSystem<SkillSystem>();
        craft = core.GetSystem<CraftSystem>();
        player = core.GetModel<PlayerModel>();
        // The main scene's manager sets this; gear and skills can only be changed there.
        GameCore.GameState.Value = GameStates.MainScreen;
        // A fixed seed makes item rolls repeat from run to run, so the do-while loops below take
        // the same number of tries each time.
        UnityEngine.Random.InitState(5);
    }

    /// <summary>
    /// Returns the first inventory slot whose Item equals this instance; First throws
    /// InvalidOperationException if AddItem left no such slot.
    /// </summary>
    InventorySlot Give(Item item, int amount = 1)
    {
        items.AddItem(item, amount);
        return items.GetInventory(InventoryType.Inventory).Slots.First(s => s.Item == item);
    }

    /// <summary>
    /// Reads the saved balance, so an assertion sees what a command really spent, not a cached
    /// value.
    /// </summary>
    int Currency(SharedCurrencyType type) => core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(type);

    /// <summary>A stone whose skill was picked (SkillPickEntry.OnPick), dropped on skill book slot idx.</summary>
    SkillInstance Equip(int stoneId, int skillId, int idx)
    {
        InventorySlot stone = Give(items.GenerateItem(stoneId));
        ((SkillStone)stone.Item).skill.SkillID = skillId;
        // Drops the stone onto SkillEquip slot idx through the slot view's handler, and the next
        // line reads the skill instance at the same index.
        Make<InventorySlotView>().HandleSkillEquip(stone, items.GetInventory(InventoryType.SkillEquip).Slots[idx]);
        return skills.GetSkillInstance(idx);
    }

    [Fact]
    public void PolishingWithDustSpendsTheDustItsTierCosts()
    {
        Item helmet;
        // Generates helmets until one rolls Normal quality, so the polish starts from a helmet
        // with no prefixes.
        do helmet = items.GenerateItem(Helmet); while (((Equipment)helmet).Quality != QualityType.Normal);
        InventorySlot target = Give(helmet);
        craft.ModifyCraftItem(target.SlotIdx, InventoryType.Inventory);
        // One stack of two magic stones is the craft material.
        craft.ModifyCraftMaterial(Give(items.GenerateItem(ItemDB.MagicStone, 2), 2));
        items.ModifySharedCurrency(SharedCurrencyType.NormalBraveDust, 20);
        Assert.True(craft.CanPickDust());
        craft.SetDust(ItemDB.NormalBraveDust);

        core.SendCommand(new PolishItemCommand(target));
        // The expected balance is the 20 dust given minus the tier's cost; a cost of 5 would leave
        // 15.
        Assert.Equal(20 - craft.GenerateDustConsumeAmount(), Currency(SharedCurrencyType.NormalBraveDust));
        // The polished Normal helmet gains exactly one prefix stat.
        Assert.Single(((Equipment)helmet).PrefixStats);
    }

    [Fact]
    public void AStonesPickedSkillEquippedInTheSkillBookTakesTheFirstCastSlot()
    {
        SkillInstance skill = Equip(ItemDB.SkillStone, SkillDB.HeavySlash, 0);
        Assert.Equal(SkillDB.HeavySlash, skill.SkillID);
        // Slot 0 of the skill book is also the first entry of the cast sequence, as the same
        // object.
        Assert.Same(skill, skills.GetSkillInstanceFromSequence(0));
        // The stone leaves the inventory once it is equipped.
        Assert.DoesNotContain(items.GetInventory(InventoryType.Inventory).Slots, s => s.Item is SkillStone);
    }

    [Fact]
    public void AHeavyStrikeGemSocketedOnASkillSlowsItsCast()
    {
        SkillInstance skill = Equip(ItemDB.SkillStone, SkillDB.HeavySlash, 0);
        float interval = skills.GetAttackInterval(skill, 100);
        var gem = (SupportGem)items.GenerateItem(ItemDB.SupportGem);
        gem.SupportGemID = SupportGemDB.HeavyStrikeSup;
        // As a drop on the skill's first gem slot does (InventorySlotView.OnEndDrag).
        items.SwapItem(Give(gem), skill.SupportGems.Slots[0]);
        // The gem's effect is applied by its own call after the swap, as the drop handler does.
        skills.CalGemEffect(skill, gem.SupportGemID);

        Assert.True(skill.ContainsSupportGem(SupportGemDB.HeavyStrikeSup));
        // A cast interval of 1.2 becomes 1.2 / 0.6 = 2.0; the values are compared to 3 decimal
        // places.
        Assert.Equal(interval / 0.6f, skills.GetAttackInterval(skill, 100), 3);
    }

    [Fact]
    public void AnActivatedSoulSkillTakesItsSoulPointsAndGivesItsBonus()
    {
        // Slot 6 of the skill book holds the soul stone.
        SkillInstance soul = Equip(ItemDB.SoulStone, SkillDB.PetTraining, 6);
        items.ModifySharedCurrency(SharedCurrencyType.SoulPoint, 3);
        float damage = player.PlayerStats.GetStatsValue(StatsType.AllDamage_Percent);

        Assert.True(skills.TryActiveSoulSkill(6));
        Assert.True(skills.IsSoulSkillActive(soul.SkillID));
        // Of the 3 soul points given, activating the skill uses 2.
        Assert.Equal(2, player.UsedSoulPoint);
        Assert.NotEqual(damage, player.PlayerStats.GetStatsValue(StatsType.AllDamage_Percent));
    }

    /// <summary>
    /// Builds a slot view under a named parent object, which is itself parented to the view. Tests
    /// give the view that parent, so hiding a hand hides its slot too.
    /// </summary>
    SkillSlotView Hand(Component view, string name, int idx)
    {
        var slot = new GameObject("Slot").AddComponent<SkillSlotView>();
        slot.transform.SetParent(new GameObject(name).transform, false);
        slot.transform.parent.SetParent(view.transform, false);
        Placeholders.Fill(slot);
        slot.ViewType = SkillViewType.BaseAttack;
        slot.SlotIdx = idx;
        slot.IsShowEquipInfo = true;
        return slot;
    }

    [Fact]
    public void TheSkillBookOfAHeroWithNoOffHandHidesItAndShowsTheMainHandSkill()
    {
        // Set inside the setup lambda so the test can read the main hand's label after Make
        // returns.
        SkillSlotView main = null;
        var view = Make<SkillView>(v =>
        {
            v.ClickSkill = Hand(v, "Click", 0).transform.parent.gameObject;
            main = Hand(v, "MainHand", 1);
            v.MainHandBaseAttackSkill = main.transform.parent.gameObject;
            v.OffHandBaseAttackSkill = Hand(v, "OffHand", 2).transform.parent.gameObject;
        });

        Assert.False(view.OffHandBaseAttackSkill.activeSelf);
        // The label holds the raw key, so the assertion compares key text.
        Assert.Equal("BaseAttack_Name", main.SkillName.text);
    }

    [Fact]
    public void TheCraftPreviewRefreshedWhileHiddenListsTheStatsEachTime()
    {
        var guide = Make<CraftItemGuideView>(g =>
            g.ItemGuideStats = Player.Asset(() =>
            {
                var row = new GameObject("Row");
                new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(row.transform, false);
                return row;
            }));
        // The preview is hidden before it is refreshed.
        guide.gameObject.SetActive(false);
        Item helmet;
        do helmet = items.GenerateItem(Helmet); while (((Equipment)helmet).Quality != QualityType.Normal);
        craft.ModifyCraftItem(Give(helmet).SlotIdx, InventoryType.Inventory);
        craft.ModifyCraftMaterial(Give(items.GenerateItem(ItemDB.MagicStone)));

        // It is refreshed twice, and the rows are checked after the second refresh.
        guide.RefreshItemGuideStatsInfo();
        guide.RefreshItemGuideStatsInfo();
        var rows = guide.PrefixStatsRoot.GetComponentsInChildren<TextMeshProUGUI>(true);
        Assert.NotEmpty(rows);
        // No row is left with an empty string, including rows on inactive objects.
        Assert.All(rows, r => Assert.NotEqual("", r.text));
    }

    [Fact]
    public void AStatsRollBoundWhileItsPanelIsHiddenShowsTheRollsRange()
    {
        var roll = Make<StatsRollView>(r =>
        {
            // The row template is a Slider with a Range text child, made inactive.
            r.RowTemplate = new GameObject("Roll").AddComponent<UnityEngine.UI.Slider>();
            r.RowTemplate.transform.SetParent(r.transform, false);
            new GameObject("Range").AddComponent<TextMeshProUGUI>().transform.SetParent(r.RowTemplate.transform, false);
            r.RowTemplate.gameObject.SetActive(false);
        });
        roll.gameObject.SetActive(false);
        // An Epic helmet (the shop's extra rarity) has prefixes.
        StatsEntry entry = ((Equipment)items.GenerateItem(Helmet, 1, 1, 1900)).PrefixStats[0];

        roll.Bind(entry, items.GetStatsModifierConfig(entry.StatsID), true);
        // The last text found, inactive ones included, is the Range text under the row.
        var range = roll.GetComponentsInChildren<TextMeshProUGUI>(true).Last();
        Assert.StartsWith("InventoryBatch_RollRange", range.text);
    }

    [Fact]
    public void TheClickAttacksTooltipShowsItsName()
    {
        Make<DragDisplay>();
        var tooltip = Make<SkillTooltip>();
        tooltip.SetContent(new SkillInstruction(skills.GetClickSkillInstance(), int.MinValue, int.MinValue));
        Assert.Equal("ClickAttack_Name", tooltip.SkillNameText.text);
    }
}
