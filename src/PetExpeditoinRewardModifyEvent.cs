/// <summary>
/// Sent when the pending pet expedition rewards changed.
/// </summary>
public struct PetExpeditoinRewardModifyEvent
{
}
