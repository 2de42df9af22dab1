/// <summary>
/// Sent when a secret realm round ends and the realm has rounds left.
/// </summary>
public struct SecretRealmRoundEndEvent
{
}
