using System;

/// <summary>
/// Star map experience curve. Saved with the star map's Level, so it must stay serializable.
/// </summary>
[Serializable]
public class StarMapExpFormula : IExpFormula
{
    /// <summary>
    /// 1000 * level: level 1 needs 1000, level 10 needs 10000.
    /// </summary>
    public int CalculateExpForLevel(int level)
    {
        return 1000 * level;
    }
}
