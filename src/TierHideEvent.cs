/// <summary>
/// Sent when the hide-tier setting changes; inventory slots redraw their items.
/// </summary>
public struct TierHideEvent
{
}
