/// <summary>
/// Sent when a pet's experience or level changed.
/// </summary>
public struct PetExpModifyEvent
{
}
