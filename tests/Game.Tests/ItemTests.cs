using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary>
/// Items through the systems as the inventory, shop, buyback and craft views call them, on the
/// main screen with a new hero.
/// </summary>
public class ItemTests : GameTest
{
    readonly IArchitecture core;
    readonly ItemManageSystem items;
    readonly CraftSystem craft;
    readonly PlayerModel player;
    // Base equipment the code names only by number (ItemDB's WorldDropEquipmentId).
    const int Helmet = 83, Ring = 97;

    public ItemTests()
    {
        TestGame.NewHero(0);
        core = TestGame.Core;
        items = core.GetSystem<ItemManageSystem>();
        craft = core.GetSystem<CraftSystem>();
        player = core.GetModel<PlayerModel>();
        // The main scene's manager sets this; the inventory can only be changed there.
        GameCore.GameState.Value = GameStates.MainScreen;
        UnityEngine.Random.InitState(7);
    }

    SoundManager madeSoundManager;

    public override void Dispose()
    {
        base.Dispose();
        // So that a scene the host loads later makes its own managers.
        if (madeSoundManager != null && ReferenceEquals(SoundManager.Instance, madeSoundManager))
        {
            typeof(SoundManager).GetProperty(nameof(SoundManager.Instance)).SetValue(null, null);
        }
    }

    int Gold
    {
        get => core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold);
        set => items.ModifySharedCurrency(SharedCurrencyType.Gold, value - Gold);
    }

    Inventory Bag => items.GetInventory(InventoryType.Inventory);

    /// <summary>Generates the item and adds it to the bag as a pickup does; returns its slot.</summary>
    InventorySlot Give(int itemId, int dropLv = 1, int extraRarity = 0, int amount = 1)
    {
        Item item = items.GenerateItem(itemId, amount, dropLv, extraRarity);
        Assert.True(items.CheckItemCanAddToInventory(itemId, amount, InventoryType.Inventory));
        items.AddItem(item, amount);
        return Bag.Slots.First(s => s.Item == item);
    }

    /// <summary>Like Give, for an item of Normal quality (no prefix or suffix).</summary>
    InventorySlot GiveNormal(int itemId)
    {
        Item item;
        do
        {
            item = items.GenerateItem(itemId);
        }
        while (((Equipment)item).Quality != QualityType.Normal);
        items.AddItem(item, 1);
        return Bag.Slots.First(s => s.Item == item);
    }

    /// <summary>Double click in the bag (InventorySlotView.OnPointerClick); returns the equipment slot.</summary>
    InventorySlot Wear(InventorySlot bagSlot)
    {
        InventorySlot equipSlot = items.GetEquipedSlot((Equipment)bagSlot.Item);
        Assert.True(items.CanSwap(bagSlot, equipSlot) && items.CheckCanEquip(bagSlot, equipSlot));
        items.SwitchEquipItem(bagSlot, equipSlot);
        return equipSlot;
    }

    /// <summary>Right click on a worn item: back to the first free bag slot.</summary>
    InventorySlot TakeOff(InventorySlot equipSlot)
    {
        Assert.True(items.CheckItemCanAddToInventory(equipSlot.Item.ItemID, equipSlot.Amount, InventoryType.Inventory));
        InventorySlot free = items.GetEmptySlotFromInventory(InventoryType.Inventory);
        Assert.True(items.CanSwap(equipSlot, free));
        items.SwitchEquipItem(equipSlot, free);
        return free;
    }

    /// <summary>The hero's stats a helmet's entries can touch.</summary>
    string HeroStats()
    {
        PlayerStats stats = player.PlayerStats;
        return string.Join(",", stats.GetStatsValue(StatsType.Armor), stats.GetStatsValue(StatsType.AttackSpeed_Percent),
            stats.GetResourceStatsValue(StatsType.MaxHP), stats.GetResourceStatsValue(StatsType.MaxMP));
    }

    /// <summary>Fills the unlocked bag pages with helmets.</summary>
    void FillBag()
    {
        while (items.CheckItemCanAddToInventory(Helmet, 1, InventoryType.Inventory))
        {
            items.AddItem(items.GenerateItem(Helmet), 1);
        }
    }

    /// <summary>Selects the item and material as ctrl + right click with the blacksmith open does.</summary>
    void SelectCraft(InventorySlot target, InventorySlot material)
    {
        Assert.True(craft.CanCraftItemInMode(target.Item, player.CraftInfo.CurrentCraftMode));
        craft.ModifyCraftItem(target.SlotIdx, target.InventoryType);
        Assert.True(craft.CanMaterialDisplayable(material.Item.ItemID));
        craft.ModifyCraftMaterial(material);
    }

    /// <summary>CraftView.OnClickPolish and OnClickRefine: checks, then the price, then the command.</summary>
    bool ClickCraft(int price)
    {
        if (player.CraftInfo.ItemSlotIndex == -1 || player.CraftInfo.CraftMaterialId == -1)
        {
            return false;
        }
        InventorySlot slot = items.GetInventory(player.CraftInfo.craftItemInventoryType).Slots[player.CraftInfo.ItemSlotIndex];
        CraftMode mode = player.CraftInfo.CurrentCraftMode;
        if (!items.CheckGoldIsEnough(price) || !craft.CanCraftItemInMode(slot.Item, mode) || !craft.CanContinueUseMaterial(slot.Item))
        {
            return false;
        }
        items.ModifySharedCurrency(SharedCurrencyType.Gold, -price);
        core.SendCommand<ICommand>(mode == CraftMode.Polish ? new PolishItemCommand(slot) : new RefineItemCommand(slot));
        return true;
    }

    [Fact]
    public void AGeneratedHelmetIsEquippedAndUnequippedWithItsArmor()
    {
        InventorySlot bagSlot = Give(Helmet);
        var helmet = (Equipment)bagSlot.Item;
        Assert.Equal(EquipmentType.Helmet, helmet.EquipmentType);
        int armor = player.PlayerStats.GetStatsValue(StatsType.Armor);

        InventorySlot equipSlot = Wear(bagSlot);
        Assert.Same(helmet, equipSlot.Item);
        Assert.Null(bagSlot.Item);
        // Its primary stat, and any prefix or suffix, give flat armor.
        float added = new[] { helmet.PrimaryStats }.Concat(helmet.PrefixStats).Concat(helmet.SuffixStats)
            .SelectMany(e => e.StatsModifiers).Where(m => m.AttributeType == StatsType.Armor).Sum(m => m.Value);
        Assert.True(added > 0);
        Assert.Equal(armor + (int)added, player.PlayerStats.GetStatsValue(StatsType.Armor));

        Assert.Same(helmet, TakeOff(equipSlot).Item);
        Assert.Null(equipSlot.Item);
        Assert.Equal(armor, player.PlayerStats.GetStatsValue(StatsType.Armor));
    }

    [Fact]
    public void RingsAreEquipmentForBothRingSlotsAndGearAboveTheHerosLevelIsRefused()
    {
        foreach (InventorySlot slot in new[] { Give(Ring), Give(Ring) })
        {
            var ring = Assert.IsType<Equipment>(slot.Item);
            Assert.Equal(EquipmentType.Ring, ring.EquipmentType);
            Assert.Null(items.GetEquipedSlot(ring).Item);
            Assert.Same(ring, Wear(slot).Item);
        }

        // Drop level 100 rolls tier 4 to 6, which needs hero level 49 or more.
        InventorySlot high = Give(Helmet, dropLv: 100);
        Assert.True(((Equipment)high.Item).GetTier() >= 4);
        Assert.False(items.CheckCanEquip(high, items.GetEquipedSlot((Equipment)high.Item)));
    }

    [Fact]
    public void ASoldItemIsBoughtBackForTheGoldItGave()
    {
        Gold = 1000;
        InventorySlot slot = Give(Helmet);
        Item helmet = slot.Item;
        // Ctrl + right click in the bag with the shop open.
        items.SellItem(slot);
        Assert.Null(slot.Item);
        int gained = Gold - 1000;
        Assert.True(gained > 0);
        BuybackEntry entry = items.GetBuybackItems()[0];
        Assert.Same(helmet, entry.Item);
        Assert.Equal(gained, entry.Gold);

        // A locked item (alt + left click) is not sold.
        InventorySlot kept = Give(Helmet);
        items.ModifyItemLockedStage(kept);
        items.SellItem(kept);
        Assert.NotNull(kept.Item);
        Assert.Equal(1000 + gained, Gold);

        // InventoryBuybackView.Buyback: refused without the gold, then without a free slot.
        Gold = gained - 1;
        Assert.False(items.TryBuyback(entry, out string error));
        Assert.Equal("BuybackNoGold", error);
        Gold = 1000;
        FillBag();
        Assert.False(items.TryBuyback(entry, out error));
        Assert.Equal("BuybackNoSpace", error);
        Assert.Equal(1000, Gold);

        InventorySlot freed = Bag.Slots.First(s => s.Item != null && !s.Item.IsLocked);
        items.SellItem(freed);
        Gold = 1000;
        Assert.True(items.TryBuyback(entry, out error));
        Assert.Same(helmet, freed.Item);
        Assert.Equal(1000 - gained, Gold);
        Assert.DoesNotContain(entry, items.GetBuybackItems());
    }

    [Fact]
    public void AShopItemIsBoughtForItsPriceIntoTheBag()
    {
        items.RefreshShop();
        Inventory shop = items.GetInventory(InventoryType.Shop);
        Assert.All(shop.Slots, s => Assert.NotNull(s.Item));
        InventorySlot offer = shop.Slots[0];
        Item item = offer.Item;
        int price = item.Price;

        // InventorySlotView.TryBuyItem checks the gold, then buys.
        Gold = price - 1;
        Assert.False(items.CheckGoldIsEnough(price));
        Gold = price + 10;
        Assert.True(items.CheckGoldIsEnough(price));
        items.BuyItem(offer);
        Assert.Null(offer.Item);
        Assert.Same(item, Bag.Slots[0].Item);
        Assert.Equal(10, Gold);
        // The resale price is rolled again, without the shop's elevenfold markup.
        Assert.InRange(item.Price, 1, price / 5);

        // With a full bag nothing is bought and nothing is charged.
        FillBag();
        Gold = 100000;
        items.BuyItem(shop.Slots[1]);
        Assert.NotNull(shop.Slots[1].Item);
        Assert.Equal(100000, Gold);
    }

    [Fact]
    public void ABossKillDropsLootThatIsPickedUp()
    {
        var drops = new List<Item>();
        IUnRegister listening = core.RegisterEvent<DropItemEvent>(e => drops.Add(e.DropItem));
        // BattleManager sends this for an enemy's BattleUnitDieEvent.
        core.SendCommand(new DropItemCommand(Vector3.zero, BattleUnitType.Boss, 10, UnitDB.GoblinBoss));
        listening.UnRegister();
        // A boss drops 3.05 items: three, and a fourth one time in twenty.
        Assert.InRange(drops.Count, 3, 4);

        // DropItemView.OnMouseEnter picks each one up.
        int gold = Gold;
        int coins = 0;
        foreach (Item drop in drops)
        {
            Assert.NotNull(drop);
            InventoryType type = items.GetPickupInventoryType(drop.ItemID);
            Assert.True(items.CheckItemCanAddToInventory(drop.ItemID, 1, type));
            items.AddItem(drop, 1, type);
            coins += drop is Litter litter ? litter.Amount : 0;
        }
        // Coins go to the gold, everything else into the bag (stones of one kind stack).
        Assert.Equal(gold + coins, Gold);
        Assert.Equal(drops.Count(d => !(d is Litter)), Bag.Slots.Sum(s => s.Amount));
    }

    [Fact]
    public void PolishingAWornHelmetWithMagicStonesCostsGoldAndStonesAndAddsUpToTwoPrefixes()
    {
        InventorySlot bagSlot = GiveNormal(Helmet);
        string bare = HeroStats();
        InventorySlot worn = Wear(bagSlot);
        var helmet = (Equipment)worn.Item;
        InventorySlot stones = Give(ItemDB.MagicStone, amount: 3);
        // The helmet dragged from its equipment slot onto the craft slot, the stone onto the material slot.
        SelectCraft(worn, stones);
        int price = craft.GetCraftPrice();
        Assert.Equal(30, price);

        Gold = 2 * price;
        Assert.True(ClickCraft(price));
        Assert.Equal(QualityType.Rare, helmet.Quality);
        Assert.Single(helmet.PrefixStats);
        Assert.Equal(price, Gold);
        Assert.Equal(2, stones.Amount);
        Assert.True(ClickCraft(price));
        Assert.Equal(2, helmet.PrefixStats.Count);
        Assert.Equal(0, Gold);
        Assert.Equal(1, stones.Amount);

        // A third prefix is refused, and neither gold nor stone is taken.
        Gold = price;
        Assert.False(ClickCraft(price));
        Assert.Equal(price, Gold);
        Assert.Equal(1, stones.Amount);

        // The hero wears the polished helmet's stats: taking it off leaves none of the old or new
        // ones, and putting it on again gives the same.
        string polished = HeroStats();
        Assert.NotEqual(bare, polished);
        craft.ResetCraft();
        InventorySlot off = TakeOff(worn);
        Assert.Equal(bare, HeroStats());
        Wear(off);
        Assert.Equal(polished, HeroStats());
    }

    [Fact]
    public void RefiningWithACuttingStoneCostsGoldAndRemovesTheChosenSuffix()
    {
        // The shop's extra rarity makes the helmet Epic, with suffixes to refine.
        InventorySlot target = Give(Helmet, extraRarity: 1900);
        var helmet = (Equipment)target.Item;
        var suffixes = helmet.SuffixStats.ToList();
        Assert.NotEmpty(suffixes);
        InventorySlot stone = Give(ItemDB.CuttingStone);
        // The Refine toggle (CraftView.SwitchMode), the item and stone, then the first suffix row.
        player.CraftInfo.CurrentCraftMode = CraftMode.Refine;
        SelectCraft(target, stone);
        craft.SetStatsEntryIndex(0);
        int price = craft.GetCraftPrice();
        Assert.Equal((helmet.GetTier() + 1) * 1400, price);

        Gold = price - 1;
        Assert.False(ClickCraft(price));
        Assert.Equal(suffixes, helmet.SuffixStats);
        Assert.Equal(1, stone.Amount);

        Gold = price;
        Assert.True(ClickCraft(price));
        Assert.Equal(suffixes.Skip(1), helmet.SuffixStats);
        Assert.Equal(0, Gold);
        Assert.Null(stone.Item);
        // Without suffixes it is Rare again.
        Assert.Equal(suffixes.Count == 1 ? QualityType.Rare : QualityType.Epic, helmet.Quality);
    }

    [Fact]
    public void APolishedPotionRebuildsItsStatsFromTheNewPrefix()
    {
        InventorySlot target = Give(ItemDB.HpPotion);
        var potion = Assert.IsType<Potion>(target.Item);
        var before = potion.StatsDict.ToDictionary(kv => kv.Key, kv => kv.Value.ModifiedValue);
        SelectCraft(target, Give(ItemDB.MagicStone));
        int price = craft.GetCraftPrice();
        Gold = 2 * price;
        Assert.True(ClickCraft(price));
        // The only stone is used up, so a second polish is refused and costs nothing.
        Assert.False(ClickCraft(price));
        Assert.Equal(price, Gold);

        StatsModifier added = Assert.Single(Assert.Single(potion.PrefixStats).StatsModifiers);
        foreach (var kv in before)
        {
            int gain = kv.Key == added.AttributeType ? Mathf.RoundToInt(added.Value) : 0;
            Assert.Equal(kv.Value + gain, potion.StatsDict[kv.Key].ModifiedValue);
        }
    }

    [Fact]
    public void QuickCraftWithARightClickedStoneChargesTheCraftPrice()
    {
        InventorySlot target = GiveNormal(Helmet);
        var helmet = (Equipment)target.Item;
        InventorySlot stones = Give(ItemDB.MysticalStone, amount: 2);
        // Right click on the stone outside the blacksmith picks it up for quick craft
        // (MouseSideDisplay.ShowSideDisplay sets the flag).
        Assert.True(craft.CanRightClickCurrency(ItemDB.MysticalStone));
        craft.ModifyCraftMaterial(stones);
        player.IsRightClickCraft = true;

        // Then a left click on the helmet. Tier 0 polish costs 30, as on the craft panel.
        Gold = 29;
        Assert.False(craft.TryQuickCraft(target));
        Assert.Equal(QualityType.Normal, helmet.Quality);
        Assert.Equal(2, stones.Amount);

        Gold = 30;
        Assert.True(craft.TryQuickCraft(target));
        Assert.Equal(QualityType.Epic, helmet.Quality);
        Assert.Equal(0, Gold);
        Assert.Equal(1, stones.Amount);
    }

    [Fact]
    public void BulkDecomposeLeavesTheItemInTheCraftSlot()
    {
        InventorySlot locked = Give(Helmet, extraRarity: 1900);
        Give(Helmet, extraRarity: 1900);
        Item kept = locked.Item;
        craft.ModifyCraftItem(locked.SlotIdx, InventoryType.Inventory);
        Assert.True(locked.IsLocked);
        if (SoundManager.Instance == null)
        {
            madeSoundManager = Make<SoundManager>();
        }

        // The "Epic and below" button, confirmed.
        Make<CraftView>().ConfirmDecomposeQualityAndBelow((int)QualityType.Epic);
        Assert.Same(kept, locked.Item);
        Assert.Single(Bag.Slots, s => s.Item is Equipment);
        InventorySlot fragment = Assert.Single(Bag.Slots, s => s.Item?.ItemID == ItemDB.RefineStoneFragment);
        Assert.Equal(1, fragment.Amount);
    }
}
