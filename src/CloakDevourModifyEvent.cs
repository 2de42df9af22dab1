/// <summary>
/// Event struct carrying one InventorySlot, set by its constructor.
/// </summary>
public struct CloakDevourModifyEvent
{
    public InventorySlot EquipDevourSlot;

    public CloakDevourModifyEvent(InventorySlot equipDevourSlot)
    {
        EquipDevourSlot = equipDevourSlot;
    }
}
