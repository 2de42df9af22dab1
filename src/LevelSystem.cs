/*
 * Tracks a level and the experience inside it, asking an injected IExpFormula for each level's
 * requirement. AddExp spends gained experience one level at a time and raises OnLevelUp once per
 * level, and GetLevel replays a total the same way. LevelUpEvent is a small payload holding a
 * DeployUnitType.
 */
using System;
using UnityEngine;

public struct LevelUpEvent
{
    public DeployUnitType DeployUnitType;
    public LevelUpEvent(DeployUnitType deployUnitType)
    {
        DeployUnitType = deployUnitType;
    }
}

[Serializable]
public class Level
{
    public int CurLevel;
    public int CurExp;
    /// <summary>
    /// Excluded from serialization, so listeners are not saved with the level.
    /// </summary>
    [NonSerialized]
    public Action OnLevelUp;

    public const int MAX_LEVEL = 100;
    private IExpFormula _ExpFormula;

    public Level(IExpFormula expFormula)
    {
        CurLevel = 1;
        CurExp = 0;
        _ExpFormula = expFormula;
    }

    public Level(int curLevel, int curExp, IExpFormula expFormula)
    {
        CurLevel = curLevel;
        CurExp = curExp;
        _ExpFormula = expFormula;
    }
    public int CurRequiedExp => GetReqExpForLevel(CurLevel);
    public int GetReqExpForLevel(int level)
    {
        return _ExpFormula.CalculateExpForLevel(level);
    }

    public int GetLevel(int totalExp)
    {
        int level = 1;

        // Subtracts each level's requirement from totalExp, starting at level 1. For example, with
        // requirements of 100 then 200 and totalExp 250, 150 is left after level 1, which is below
        // 200, so the result is level 2.
        for (int e = totalExp; e >= GetReqExpForLevel(level); e -= GetReqExpForLevel(level), level++)
        {
        }

        return level;
    }

    public void AddExp(int exp)
    {
        if (CurLevel >= MAX_LEVEL)
            return;
        if (exp < 0)
            return;
        CurExp += exp;

        // Overflow carries over, so one large gain can raise several levels. Reaching MAX_LEVEL
        // discards the remaining experience.
        while (CurExp >= GetReqExpForLevel(CurLevel))
        {
            CurExp -= GetReqExpForLevel(CurLevel);
            CurLevel++;
            OnLevelUp?.Invoke();
            if (CurLevel >= Level.MAX_LEVEL)
            {
                CurExp = 0;
                return;
            }
        }
    }
}
