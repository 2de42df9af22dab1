/// <summary>
/// Sent whenever the item count of an inventory changes.
/// </summary>
public struct ItemCountModifyEvent
{
}
