/*
 * Describes which slot of which inventory changed; when omitted, inventoryIdx defaults to 0 and
 * isSetSlot to false.
 */
using QFramework;
using UnityEngine;

public struct InventorySlotModifyEvent
{
    public InventoryType InventoryType;
    public int InventoryIdx;
    public int SlotIdx;
    public bool IsSetSlot;


    public InventorySlotModifyEvent(InventoryType inventoryType, int slotIdx, int inventoryIdx = 0, bool isSetSlot = false)
    {
        InventoryType = inventoryType;
        SlotIdx = slotIdx;
        InventoryIdx = inventoryIdx;
        IsSetSlot = isSetSlot;
    }
}
