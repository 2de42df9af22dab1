/// <summary>
/// Lists the ways a stats buff can be added, with None at zero.
/// </summary>
public enum StatsBuffAddType
{
    None = 0,
    Accumulate
}
