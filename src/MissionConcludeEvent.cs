/// <summary>
/// Sent when the current mission is concluded and the next one has been generated.
/// </summary>
public struct MissionConcludeEvent
{
}
