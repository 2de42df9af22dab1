using System;

/// <summary>
/// A secret realm drawback: the skill id of its effect, and whether it is cast on the player or
/// on the enemies. Two drawbacks are equal when both fields match, so an active one is found in
/// a list by value.
/// </summary>
public struct SecretRealmNegative : IEquatable<SecretRealmNegative>
{
    public bool IsEffectPlayer;
    public int SecretRealmNagetiveEffectId;

    public SecretRealmNegative(bool isEffectPlayer, int effectId)
    {
        IsEffectPlayer = isEffectPlayer;
        SecretRealmNagetiveEffectId = effectId;
    }

    public bool Equals(SecretRealmNegative other)
    {
        return IsEffectPlayer == other.IsEffectPlayer && SecretRealmNagetiveEffectId == other.SecretRealmNagetiveEffectId;
    }

    public override bool Equals(object obj)
    {
        return obj is SecretRealmNegative other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(IsEffectPlayer, SecretRealmNagetiveEffectId);
    }
}
