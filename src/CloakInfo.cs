/// <summary>
/// The cloak panel's current selection: the cloak being fed, the equipment chosen to be devoured
/// and the devour entry picked (-1 for none).
/// </summary>
public class CloakInfo
{
    public InventorySlot CloakSlot;
    public InventorySlot ConsumeEquipmentSlot;
    public int DevourEquipIndex;
    public bool MouseOverCloakEquipDevour;
}
