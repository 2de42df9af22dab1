/// <summary>
/// The three grades of a boss challenge, lowest first; the name is the "_Name" table key.
/// </summary>
public enum BossDiffGrad
{
    BossDiffGradFirst,
    BossDiffGradSecond,
    BossDiffGradThird,
}
