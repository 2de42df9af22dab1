/// <summary>
/// A secret realm drawback: the skill id of its effect, and whether it is cast on the player or
/// on the enemies. A struct, so two drawbacks are equal when both fields match and an active one
/// is found in a list by value.
/// </summary>
public struct SecretRealmNegative
{
    public bool IsEffectPlayer;
    public int SecretRealmNagetiveEffectId;

    public SecretRealmNegative(bool isEffectPlayer, int effectId)
    {
        IsEffectPlayer = isEffectPlayer;
        SecretRealmNagetiveEffectId = effectId;
    }
}
