/// <summary>
/// Names four positions a stat can hold, numbered 0 to 3 in declaration order.
/// </summary>
public enum StatsPositionType
{
    Primary,
    Prefix,
    Suffix,
    Chaos,
}
