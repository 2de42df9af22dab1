/// <summary>
/// Sent when an auto next-stage or auto repeat choice is saved.
/// </summary>
public struct AutoFarmToggleEvent
{
}
