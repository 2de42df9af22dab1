using System;

/// <summary>
/// Pet experience curve. Saved with the pet's Level, so it must stay serializable.
/// </summary>
[Serializable]
public class PetExpFormula : IExpFormula
{
    /// <summary>
    /// 50 * level^2: level 1 needs 50, level 10 needs 5000.
    /// </summary>
    public int CalculateExpForLevel(int level)
    {
        return 50 * level * level;
    }
}
