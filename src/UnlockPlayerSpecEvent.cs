/// <summary>
/// Sent when spec levels or career talent points may have been unlocked.
/// </summary>
public struct UnlockPlayerSpecEvent
{
}
