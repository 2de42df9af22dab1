/// <summary>
/// The five abyss floor effects, drawn as 0..4. The name plus "_Desc" is the BuffTable key.
/// </summary>
public enum AbyssEffectType
{
    StrongBuff,
    FuryBuff,
    StickyBuff,
    PlagueBuff,
    Thunder,
}
