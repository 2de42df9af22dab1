/// <summary>
/// Sent when the hero's body parts and hair colour have been saved.
/// </summary>
public struct PlayerAppearanceSetEvent
{
}
