/*
 * Lets a right-click on a merged egg slot move its item into an empty slot of the main Inventory
 * through ItemManageSystem.SwapItem, after the base slot view has handled the click. If the item
 * can't be added or no slot is free, a modal notice appears instead and the item stays put.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using QFramework;

public class MergedEggSlotView : InventorySlotView
{
    private ItemManageSystem _ItemManageSystem;

    /// <summary>
    /// The new keyword hides the base Awake, so base.Awake must be called first to keep the base
    /// slot setup.
    /// </summary>
    public new void Awake()
    {
        base.Awake();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        if (eventData.button != PointerEventData.InputButton.Right) return;

        InventorySlot fromSlot = GetInventorySlotInfo(this);
        if (fromSlot.Item == null) return;

        InventorySlot emptySlot = _ItemManageSystem.GetEmptySlotFromInventory(InventoryType.Inventory);
        // Both the capacity check and a free slot are required; if either fails, only the notice
        // shows, and both its buttons just close it.
        if (!_ItemManageSystem.CheckItemCanAddToInventory(fromSlot.Item.ItemID, fromSlot.Amount, InventoryType.Inventory) || emptySlot == null)
        {
            SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "PetMergedEggBagFullHint").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            });
            return;
        }

        _ItemManageSystem.SwapItem(fromSlot, emptySlot);
    }
}
