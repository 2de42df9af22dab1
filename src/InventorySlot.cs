using System.Collections.Generic;

[System.Serializable]
public class InventorySlot
{
    /// <summary>
    /// 슬롯안에 있는 아이템
    /// </summary>
    public Item Item;

    public int Amount;

    /// <summary>
    /// 인벤토리 내 슬롯의 인덱스
    /// </summary>
    public int SlotIdx;

    // 허용된 아이템 리스트
    public List<ItemType> AllowedItemTypes;
    public InventoryType InventoryType;
    /// <summary>
    /// IsLocked is not serialized, so every slot loads unlocked.
    /// </summary>
    [System.NonSerialized]
    public bool IsLocked;
    /// <summary>
    /// 인벤토리 인덱스, Character.cs에 저장된 인벤토리 리스트의 인덱스
    /// </summary>
    public int InventoryIdx;

    public bool IsAvaliable;
    /// <summary>
    /// When IsReqItemID is set, the slot accepts only ReqItemId, and -1 means no required item.
    /// </summary>
    public bool IsReqItemID = false;
    public int ReqItemId = -1;

    public bool IsIgnoreStackSize;
    public InventorySlot(Inventory parent, int slotIdx)
    {
        Item = null;
        Amount = 0;
        SlotIdx = slotIdx;
        AllowedItemTypes = new List<ItemType>();
        InventoryType = parent.Type;
        IsAvaliable = true;
        IsIgnoreStackSize = false;
        ReqItemId = -1;
        IsReqItemID = false;
    }
}
