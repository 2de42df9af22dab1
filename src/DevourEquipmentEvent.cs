/// <summary>
/// Sent after the cloak has devoured a piece of equipment.
/// </summary>
public struct DevourEquipmentEvent
{
}
