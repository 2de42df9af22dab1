/*
 * Keeps a base number and a list of modifiers, and stores a modified value that each subclass
 * recomputes from them. Setting BaseValue, adding, removing or clearing modifiers all call
 * UpdateModifiedValue, which subclasses implement by summing every modifier's additive part,
 * floored at zero, then applying its multiplier and diminishing-return factors. Constructors copy
 * the stored modified value directly rather than recomputing it.
 */
using System;

[System.Serializable]
public abstract class ModifiableNum<T> : IModifiable
{
    [UnityEngine.SerializeField]
    T _baseValue;
    [UnityEngine.SerializeField]
    T _modifiedValue;
    public T BaseValue
    {
        get
        {
            return _baseValue;
        }
        set
        {
            _baseValue = value;
            // Assigning the base recomputes at once, so ModifiedValue always follows the current
            // modifiers after a set.
            UpdateModifiedValue();
        }
    }
    public T ModifiedValue
    {
        get
        {
            return _modifiedValue;
        }
         private set
        {
            _modifiedValue = value;
        }
    }
    public void SetModifiedValue(T modifiedValue)
    {
        ModifiedValue = modifiedValue;
    }
    public System.Collections.Generic.List<IModifier> modifiers = new System.Collections.Generic.List<IModifier>();

    public ModifiableNum()
    {
        // BaseValue is still default(T) here, so the modified value starts at that default.
        ModifiedValue = BaseValue;
        modifiers = new System.Collections.Generic.List<IModifier>();
    }
    public ModifiableNum(T baseValue)
    {
        BaseValue = baseValue;
        // The setter above already recomputed, but this overwrites the result with the raw base
        // value.
        ModifiedValue = baseValue;
        modifiers = new System.Collections.Generic.List<IModifier>();
    }
    public ModifiableNum(ModifiableNum<T> modifiableNum)
    {
        // The recompute triggered here sees only the empty field-initialized list; the next line
        // then takes the source's modified value as is.
        BaseValue = modifiableNum.BaseValue;
        ModifiedValue = modifiableNum.ModifiedValue;
        modifiers = new System.Collections.Generic.List<IModifier>();
        foreach (IModifier modifier in modifiableNum.modifiers)
        {
            // The new list holds the same modifier references, so changes to a shared modifier
            // affect both numbers.
            modifiers.Add(modifier);
        }
    }
    public abstract void UpdateModifiedValue();
    public void AddModifier(IModifier modifier)
    {
        // A duplicate is ignored without recomputing.
        if (modifiers.Contains(modifier))
        {
            return;
        }
        modifiers.Add(modifier);
        UpdateModifiedValue();
    }
    public void RemoveModifier(IModifier modifier)
    {
        // Recomputes even when the modifier was not in the list.
        modifiers.Remove(modifier);
        UpdateModifiedValue();
    }

    public void Reset()
    {
        // Clears modifiers but keeps the base value, so the modified value returns to the base.
        modifiers.Clear();
        UpdateModifiedValue();
    }
    public System.Action OnModifiedValueChange;
}

[System.Serializable]
public class ModifiableSuperNum : ModifiableNum<SuperNumber>
{
    public ModifiableSuperNum() : base()
    {
    }
    public ModifiableSuperNum(SuperNumber baseValue) : base(baseValue)
    {
    }
    public ModifiableSuperNum(ModifiableSuperNum modifiableSuperNum) : base(modifiableSuperNum)
    {
    }
    public ModifiableSuperNum(ModifiableInt modifiableInt)
    {
        // The setter recomputes against the list from base(); the list is then replaced and the
        // source's modified value copied.
        BaseValue = (SuperNumber)modifiableInt.BaseValue;
        modifiers = new System.Collections.Generic.List<IModifier>();
        foreach (IModifier modifier in modifiableInt.modifiers)
        {
            modifiers.Add(modifier);
        }
        SetModifiedValue((SuperNumber)modifiableInt.ModifiedValue);
    }
    public override void UpdateModifiedValue()
    {
        float addValue = 0;
        float multiValue = 1;
        float diminishingReturnValue = 1;
        if (modifiers != null)
        {
            for (var i = 0; i < modifiers.Count; i++)
            {
                modifiers[i].AddValue(ref addValue);
                modifiers[i].AddMultiValue(ref multiValue, ref diminishingReturnValue);
            }
        }

        var returnValue = BaseValue + (SuperNumber)addValue;

        // A negative sum is floored at zero before the multipliers are applied.
        if (returnValue < (SuperNumber)0)
        {
            returnValue = (SuperNumber)0;
        }
        SetModifiedValue(returnValue * (SuperNumber)multiValue * (SuperNumber)diminishingReturnValue);
    }

}
[System.Serializable]
public class ModifiableULong : ModifiableNum<ulong>
{
    public override void UpdateModifiedValue()
    {
        float addValue = 0;
        float multiValue = 1;
        float diminishingReturnValue = 1;
        if (modifiers != null)
        {
            for (var i = 0; i < modifiers.Count; i++)
            {
                modifiers[i].AddValue(ref addValue);
                modifiers[i].AddMultiValue(ref multiValue, ref diminishingReturnValue);
            }
        }
        ulong returnValue;
        if (addValue < 0)
        {
            // Subtracts the magnitude instead, flooring at zero to avoid wrapping; e.g. base 5
            // with -7.5 truncates to 7, giving 0, while base 10 with -2.5 gives 8.
            returnValue = (BaseValue < (ulong)(-addValue)) ? 0 : BaseValue - (ulong)(-addValue);
        }
        else
        {
            returnValue = BaseValue + (ulong)addValue;
        }

        // The product is computed in float and truncated back, e.g. 8 × 1.5 × 1 gives 12.
        SetModifiedValue((ulong)(returnValue * multiValue * diminishingReturnValue));
    }
}
