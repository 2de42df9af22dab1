/// <summary>
/// Sent when a secret realm challenge and its drawback are chosen; the battle view then starts the round.
/// </summary>
public struct SecretRealmSelectedEvent
{
}
