/// <summary>
/// Sent when the current mission's goal is met; its rewards wait for ConcludeMission.
/// </summary>
public struct MissionAchieveEvent
{
}
