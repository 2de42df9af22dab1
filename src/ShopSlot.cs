/*
 * Shows the price, and an optional special title, for the item in its paired InventorySlotView. It
 * redraws on Start and on any InventorySlotModifyEvent for the shop or pet shop whose slot index
 * and inventory type both match this slot.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// 注意添加Inventory
/// </summary>
public class ShopSlot : MonoBehaviour, IController {
    public TextMeshProUGUI SpecialItemNameText;
    public TextMeshProUGUI PriceText;
    public InventorySlotView InventorySlot;
    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }
    public void Start() {
        // 显示物品价格
        ShowPrice();
        // 监听刷新商店事件 并更新
        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            if (e.InventoryType == InventoryType.Shop || e.InventoryType == InventoryType.PetShop)
            {
                // Both the index and the type are compared, so a matching index in the other shop
                // does not trigger a redraw.
                if (e.SlotIdx == InventorySlot.SlotIdx && InventorySlot.GetInventorySlotInfo(InventorySlot).InventoryType == e.InventoryType)
                {
                    ShowPrice();
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void ShowPrice() {
        InventorySlot slotInfo = InventorySlot.GetInventorySlotInfo(InventorySlot);
        // An empty slot clears both texts. SpecialItemNameText is optional, so it is null-checked
        // on both paths.
        if (slotInfo.Item == null) {
            if (SpecialItemNameText != null) {
                SpecialItemNameText.text = "";
            }
            PriceText.text = "";
            return;
        }
        PriceText.text = slotInfo.Item.Price.ToString();
        if (SpecialItemNameText != null) {
            // Random.Range with ints excludes the upper bound, so the key runs from
            // ShopSuperTitle1 to ShopSuperTitle16. A new one is picked on every redraw.
            LocalizedString superTitleLocalizedString = new LocalizedString("ItemTable", "ShopSuperTitle" + UnityEngine.Random.Range(1, 17));
            // The text is the random title, a " --- " line, and then the item's localized name,
            // looked up under ItemName plus "_Name".
            string w = superTitleLocalizedString.GetLocalizedString()+"\n"+" --- "+"\n"+ new LocalizedString("ItemTable", slotInfo.Item.ItemName + "_Name").GetLocalizedString();
            SpecialItemNameText.text = w;
        }
    }
}
