/// <summary>
/// The craft panel's current selection. A class, so every holder sees the same selection; -1
/// marks an empty slot, material, dust or stats entry.
/// </summary>
public class CraftInfo
{
    public int ItemSlotIndex = -1;
    public InventoryType craftItemInventoryType = InventoryType.Inventory;

    public int CraftMaterialId = -1;
    public int CraftMaterialIndex = -1;
    public InventoryType craftMaterialInventoryType = InventoryType.Inventory;

    public int CurrentDustCurrencyID = -1;
    public int StatsEntryIndex = -1;
    public CraftMode CurrentCraftMode = CraftMode.Polish;

    public bool IsMouseOverCraftItem;
    public bool IsMouseOverCraftMaterial;
}
