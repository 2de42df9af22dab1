/// <summary>
/// Adventure wave size setting, in the order of the raid panel's amount slider.
/// </summary>
public enum AdventureMonsterAmountType
{
    Few,
    Normal,
    Many,
}
