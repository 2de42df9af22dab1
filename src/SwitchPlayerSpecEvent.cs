/// <summary>
/// Sent after the player's spec (career) has been switched or reverted.
/// </summary>
public struct SwitchPlayerSpecEvent
{
}
