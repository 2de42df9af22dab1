/// <summary>
/// Saved per potion slot and used as the idle panel's toggle index. 0, the saved default, is no
/// member, so TryAutoUsePotion drinks nothing automatically.
/// </summary>
public enum AutoUsePotionType
{
    LowThreshold = 1,
    CanUse,
    KeepPotionInCharge,
}
