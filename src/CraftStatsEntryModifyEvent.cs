/// <summary>
/// Value-type event payload holding a single int index of a craft stats entry.
/// </summary>
public struct CraftStatsEntryModifyEvent
{
	public int StatsEntryIndex;

	public CraftStatsEntryModifyEvent(int statsEntryIndex) => StatsEntryIndex = statsEntryIndex;
}
