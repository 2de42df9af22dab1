/// <summary>
/// Sent after the player's stats have changed, so stat displays read them again.
/// </summary>
public struct PlayerStatsModifyEvent
{
}
