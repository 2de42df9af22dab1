/// <summary>
/// Sent when a gold check finds less gold than the price; the system manager shows the notice.
/// </summary>
public struct GoldNotEnoughEvent
{
}
