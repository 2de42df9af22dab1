/// <summary>
/// Where an item can be obtained, listed on its config for display.
/// </summary>
public enum DropSourceType
{
    WorldDrop,
    BossDrop,
    Craft,
}
