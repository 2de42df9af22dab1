/// <summary>
/// Sent when the hero's equipment appearances (transmog) are set or cleared.
/// </summary>
public struct PlayerOutfitSetEvent
{
}
