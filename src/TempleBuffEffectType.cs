/// <summary>
/// Names three temple buff effects, numbered 0 to 2 from InfusionShock.
/// </summary>
public enum TempleBuffEffectType
{
    InfusionShock = 0,
    TransferStunLink,
    ShieldDescentEnd,
}
