/*
 * Tests drive the bag and shop views against the item system and shared gold. The constructor
 * gives each test a fresh hero on the main screen. Each view is built with Make, its UI handlers
 * are called directly, and the inventory and gold are checked afterwards. Buying and selling only
 * open the modal window, so nothing changes until ModalWindow.Confirm. The last test instead runs
 * a scripted player session and quits the player afterwards.
 */
using System.Linq;
using System.Reflection;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// The bag's and the shop's views as the hub shows them: a page bought through its unlock button,
/// an item dropped on the shop's sell area, the rule editor's category names, the wares of each
/// equipment type and the bag search's labels.
/// </summary>
public class BagShopTests : GameTest
{
    readonly IArchitecture core;
    readonly ItemManageSystem items;

    public BagShopTests()
    {
        TestGame.NewHero(0);
        core = TestGame.Core;
        items = core.GetSystem<ItemManageSystem>();
        GameCore.GameState.Value = GameStates.MainScreen;
    }

    int Gold
    {
        // The setter moves gold by the difference from the current amount: from 150, setting 50
        // modifies it by -100.
        get => core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold);
        set => items.ModifySharedCurrency(SharedCurrencyType.Gold, value - Gold);
    }

    [Fact]
    public void TheSecondBagPageCostsAHundredGoldAfterTheConfirm()
    {
        // 150 gold covers the 100 the page costs. The slot count stays at 50 until the confirm,
        // then becomes 100 and leaves 50 gold.
        Gold = 150;
        var unlock = Make<UnlockInventoryView>(v => v.InventoryType = InventoryType.Inventory);
        unlock.TryUnlockInventory();
        Assert.Equal(50, items.GetUnlockedSlotCount(InventoryType.Inventory));
        SystemManager.instance.ModalWindow.Confirm();
        Assert.Equal(100, items.GetUnlockedSlotCount(InventoryType.Inventory));
        Assert.Equal(50, Gold);
    }

    [Fact]
    public void ABagItemDroppedOnTheSellAreaIsSoldAfterTheConfirm()
    {
        Make<DragDisplay>();
        var bag = Make<InventoryView>(v => v.InventoryType = InventoryType.Inventory);
        var slot = Make<InventorySlotView>(v => v.Parent = bag);
        var sellArea = Make<SoldArea>();
        Item helmet = items.GenerateItem(83, 1, 1);
        items.AddItem(helmet, 1);
        // Gold is zeroed after the item is added, so the balance after the sale equals exactly
        // what the buyback entry records.
        Gold = 0;

        var left = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
        // A left-button drag from slot 0 ends while the pointer is over the sell area. The helmet
        // must still be in the slot until the modal is confirmed.
        slot.OnBeginDrag(left);
        sellArea.OnPointerEnter(left);
        slot.OnEndDrag(left);
        Assert.Same(helmet, items.GetInventory(InventoryType.Inventory).Slots[0].Item);
        SystemManager.instance.ModalWindow.Confirm();
        Assert.Null(items.GetInventory(InventoryType.Inventory).Slots[0].Item);
        Assert.Equal(items.GetBuybackItems().Single().Gold, Gold);
        Assert.True(Gold > 0);
    }

    [Fact]
    public void TheRuleEditorNamesEachCategoryByItsOwnName()
    {
        var detail = Make<FilterRuleDetailPanel>();
        // GetCategoryName is private to the panel, so it is reached by reflection on the instance.
        var name = typeof(FilterRuleDetailPanel).GetMethod("GetCategoryName", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Equal("Accessory", name.Invoke(detail, new object[] { FilterRuleCategory.Accessory }));
        Assert.Equal("Other", name.Invoke(detail, new object[] { FilterRuleCategory.Other }));
    }

    [Fact]
    public void EveryEquipmentTypeDropsAndSellsItemsOfItsOwnType()
    {
        // The loop covers each equipment type up to, but not including, EquipmentTypeMax. Each
        // world-drop id listed for a type must resolve to a config of that same type.
        for (var type = EquipmentType.Weapon_Sword; type < EquipmentType.EquipmentTypeMax; type++)
        {
            Assert.NotEmpty(ItemDB.WorldDropEquipmentId[(int)type]);
            foreach (int id in ItemDB.WorldDropEquipmentId[(int)type])
                Assert.Equal(type, ((EquipmentConfigSO)items.GetItemConfig(id)).EquipmentType);
        }
    }

    [Fact]
    public void TheBagSearchLabelsItsPetSortButtonWhenReopenedWithItHidden()
    {
        var search = Make<InventorySearchView>(v =>
        {
            // The dropdown gets seven blank options, and a TextMeshPro child is parented under
            // SortPets to act as the label.
            v.PetSort.options = Enumerable.Range(0, 7).Select(i => new TMPro.TMP_Dropdown.OptionData("")).ToList();
            new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(v.SortPets.transform, false);
        });
        // The search passes true so it still finds the label once SortPets is made inactive below.
        var label = search.SortPets.GetComponentInChildren<TMPro.TMP_Text>(true);
        // Hidden unless the pet filter is chosen; the bag closed and opened again.
        search.SortPets.gameObject.SetActive(false);
        search.gameObject.SetActive(false);
        // The label is blanked so that only the view's re-enable can write the key asserted next.
        label.text = "";
        search.gameObject.SetActive(true);
        Assert.Equal("InventoryBatch_PetSortPage", label.text);
    }

    [Fact]
    public void KeysReleasedOverAnItemWithoutStatsLeaveTheNextEquipmentTooltipPlain()
    {
        // Quitting in finally stops the scripted player even when an assertion fails.
        try
        {
            // A ring worn and one in the bag, magic stone fragments beside it; Alt and Shift held over
            // the bag's ring, let go over the fragments, then the ring hovered again.
            TestGame.PlayNewHero("TestManager.inputField=97", "Button@GenerateItem", "key:I",
                "drag:InventorySlotView@Inventory/Slot0,InventorySlotView@Equipment/Ring", "Button@GenerateItem",
                "TestManager.inputField=11", "Button@GenerateItem", "InventorySlotView@Inventory/Slot0.OnPointerEnter",
                "hold:LeftAlt", "hold:LeftShift", "InventorySlotView@Inventory/Slot0.OnPointerExit",
                "InventorySlotView@Inventory/Slot1.OnPointerEnter", "release:LeftAlt", "release:LeftShift",
                "InventorySlotView@Inventory/Slot1.OnPointerExit", "InventorySlotView@Inventory/Slot0.OnPointerEnter", "--seconds", "0.1");

            // After the scripted 0.1 seconds exactly one tooltip exists. It shows the bag ring's
            // name and first stat, and its worn-equipment comparison root stays hidden.
            var tooltip = Object.FindObjectsByType<ItemTooltip>(FindObjectsSortMode.None).Single();
            Assert.Equal("Ring_Name", tooltip.ItemNameText.text);
            Assert.Equal("MaxHP Increase 17", tooltip.PrefixStatsEntryTexts[0].text.TrimEnd());
            Assert.False(tooltip.EquipedEquipmentRoot.activeSelf);
        }
        finally { TestGame.QuitPlayer(); }
    }
}
