/// <summary>
/// Sent when the chosen merge materials, or the material slot being picked, changed.
/// </summary>
public struct PetMergeMaterialModifyEvent
{
}
