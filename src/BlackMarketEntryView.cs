/*
 * Sells one piece of equipment at a fixed gold price when the entry is right-clicked. A click
 * checks gold first, then either buys at once when Ctrl is held or asks for confirmation in a
 * modal window. BuyItem picks an item ID through GenerateItemID and shows a notice and stops if no
 * ID is available or the bag has no room. Otherwise it generates the item at the hero's current
 * level, adds it, deducts the gold and reports the purchase to the quest system. The displayed
 * name is a localized "Mystic" prefix followed by an item or equipment type name.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.EventSystems;

public class BlackMarketEntryView : MonoBehaviour, IPointerClickHandler, IController
{
    public EquipmentType EquipmentType;
    public int Price;
    /// <summary>
    /// A negative value means the item is drawn at random from the world drop pool for
    /// EquipmentType; zero or above is used as the ID directly.
    /// </summary>
    public int FixedItemID = -1;
    public int[] ExcludedItemIDs;
    public string ItemNameLocalizationKey;
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI PriceText;
    private ItemManageSystem _ItemManageSystem;

    private void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    void Start()
    {
        PriceText.text = Price.ToString();
        ItemNameText.text = new LocalizedString("GameInfoTable", "Mystic").GetLocalizedString() + GetDisplayName();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // BuyItem does not recheck gold, so this check must run before either purchase path
            // below.
            if (!_ItemManageSystem.CheckGoldIsEnough(Price))
            {
                return;
            }

            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                BuyItem();
                return;
            }

            SystemManager.instance.ModalWindow.ShowWindow(
                "",
                new LocalizedString("GameInfoTable", "ConfirmToBuy").GetLocalizedString(Price, new LocalizedString("GameInfoTable", "Mystic").GetLocalizedString() + GetDisplayName()),
                null,
                new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
                new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
                "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                    BuyItem();
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                null
            );
        }
    }

    public void BuyItem()
    {
        var itemID = GenerateItemID();
        if (itemID == -1)
        {
            SystemManager.instance.ModalWindow.ShowWindow(
                "",
                new LocalizedString("GameInfoTable", "NotImplement").GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "",
                "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                null
            );
            return;
        }

        // Room is checked for the ID actually rolled, base or legendary, before any gold is spent.
        if (!_ItemManageSystem.CheckItemCanAddToInventory(itemID, 1, InventoryType.Inventory))
        {
            SystemManager.instance.ModalWindow.ShowWindow(
                "",
                new LocalizedString("GameInfoTable", "BagNotEnough").GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "",
                "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                null
            );
            return;
        }

        // The item level follows the hero's current level, and gold is deducted only after the
        // item has been added.
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        var item = _ItemManageSystem.GenerateItem(itemID, 1, heroSaveData.HeroLevel.CurLevel);
        _ItemManageSystem.AddItem(item, 1, InventoryType.Inventory);
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -Price);
        this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.BuyFromBlackMarket);
    }

    public int GenerateItemID()
    {
        var itemID = FixedItemID;
        if (itemID < 0)
        {
            // The pool is indexed by the equipment type's integer value. Excluded IDs are filtered
            // out, and a null exclusion array keeps the whole pool.
            var equipmentIds = ItemDB.WorldDropEquipmentId[(int)EquipmentType];
            var validIds = System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Where(equipmentIds, id =>
                    ExcludedItemIDs == null || !System.Linq.Enumerable.Contains(ExcludedItemIDs, id)));
            if (validIds.Length == 0)
            {
                return -1;
            }

            var index = UnityEngine.Random.Range(0, validIds.Length);
            itemID = validIds[index];
        }

        // Range(0, 1000) returns 0 to 999, so only 0, 1 and 2 pass. That is a 3 in 1000 chance to
        // swap to one of the item's legendary variants, and it applies to a fixed ID too.
        if (UnityEngine.Random.Range(0, 1000) < 3)
        {
            if (ItemDB.ItemToLegendaryDict.TryGetValue(itemID, out var legendaryItems) && legendaryItems.Length > 0)
            {
                itemID = legendaryItems[UnityEngine.Random.Range(0, legendaryItems.Length)];
            }
        }

        return itemID;
    }

    private string GetDisplayName()
    {
        // A null or empty localization key falls back to the equipment type's name as the
        // ItemTable key.
        var key = string.IsNullOrEmpty(ItemNameLocalizationKey) ? EquipmentType.ToString() : ItemNameLocalizationKey;
        return new LocalizedString("ItemTable", key).GetLocalizedString();
    }
}
