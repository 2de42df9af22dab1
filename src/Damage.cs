using System.Collections.Generic;

/// <summary>
/// One hit on its way through the damage pipeline. DamageValue is changed in place by the
/// reduction and bonus steps; BlockPreventedDamage is what the block took off.
/// </summary>
public class Damage
{
    public SuperNumber DamageValue;
    public SuperNumber BlockPreventedDamage;
    public HashSet<ElementDamageType> ElementDamageTypes;
    public DamageType[] DamageTypes;
    public bool IsCritical;
    public bool IsBlocked;
    public bool IsDeflect;

    /// <summary>
    /// Copies every value and its own sets, so changing the copy leaves the source as it was.
    /// </summary>
    public Damage(Damage damage)
    {
        DamageValue = damage.DamageValue;
        BlockPreventedDamage = damage.BlockPreventedDamage;
        ElementDamageTypes = new HashSet<ElementDamageType>(damage.ElementDamageTypes);
        DamageTypes = (DamageType[])damage.DamageTypes.Clone();
        IsCritical = damage.IsCritical;
        IsBlocked = damage.IsBlocked;
        IsDeflect = damage.IsDeflect;
    }

    public Damage(HashSet<ElementDamageType> elementDamageTypes, DamageType[] damageTypes, SuperNumber damageValue,
        bool isCritical, bool isBlocked, bool isDeflect)
    {
        ElementDamageTypes = elementDamageTypes;
        DamageTypes = damageTypes;
        DamageValue = damageValue;
        IsCritical = isCritical;
        IsBlocked = isBlocked;
        IsDeflect = isDeflect;
    }

    /// <summary>
    /// A plain hit: no critical, block or deflection.
    /// </summary>
    public Damage(HashSet<ElementDamageType> elementDamageTypes, DamageType[] damageTypes, SuperNumber damageValue)
        : this(elementDamageTypes, damageTypes, damageValue, false, false, false)
    {
    }
}
