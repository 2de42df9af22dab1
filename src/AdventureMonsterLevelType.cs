/// <summary>
/// Adventure enemy level setting, in the order of the raid panel's level slider.
/// </summary>
public enum AdventureMonsterLevelType
{
    Normal,
    Low,
    VeryLow,
    Lowest,
}
