/// <summary>
/// Sent after a spec talent tree has been reset.
/// </summary>
public struct ResetSpecTreeEvent
{
}
