/// <summary>
/// Doubles as the potion slot index: slot 0 holds the HP potion, slot 1 the MP potion.
/// </summary>
public enum PotionType
{
    Hp,
    Mp,
}
