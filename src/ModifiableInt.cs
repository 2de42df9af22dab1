/*
 * Integer stat whose modified value is recomputed from its base and its list of modifiers, then
 * announced through OnModifiedValueChange.
 */
using System;
using UnityEngine;

[Serializable]
public class ModifiableInt : ModifiableNum<int>
{
    public ModifiableInt() { }

    public ModifiableInt(int baseValue) : base(baseValue)
    { }

    public ModifiableInt(ModifiableInt modifiableInt) : base(modifiableInt)
    { }

    public override void UpdateModifiedValue()
    {
        float addValue = 0;
        float multiplier = 1f;
        float multiplierMax = 1f;
        if (modifiers != null)
        {
            for (int i = 0; i < modifiers.Count; i++)
            {
                modifiers[i].AddValue(ref addValue);
                modifiers[i].AddMultiValue(ref multiplier, ref multiplierMax);
            }
        }

        // Flat additions apply before both multipliers, and each multiplier is clamped to
        // 0..999999. For example, base 10, add 5, and multipliers 1.2 and 1 give RoundToInt(18) =
        // 18.
        SetModifiedValue(Mathf.RoundToInt((BaseValue + addValue) * Mathf.Clamp(multiplier, 0, 999999) * Mathf.Clamp(multiplierMax, 0, 999999)));
        OnModifiedValueChange?.Invoke();
    }
}
