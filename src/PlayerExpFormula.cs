using System;

/// <summary>
/// Hero experience curve. Saved with the hero's Level, so it must stay serializable.
/// </summary>
[Serializable]
public class PlayerExpFormula : IExpFormula
{
    /// <summary>
    /// 100 * level^2: level 1 needs 100, level 10 needs 10000.
    /// </summary>
    public int CalculateExpForLevel(int level)
    {
        return 100 * level * level;
    }
}
