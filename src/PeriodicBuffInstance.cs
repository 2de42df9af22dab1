/*
 * Runtime periodic buff that holds a value pool and pays it out tick by tick. The constructor
 * scales the pool by the share of the configured duration this instance received. GetModifyValue
 * then removes each tick's share, spreading what is left evenly over the remaining ticks.
 * RefreshBuff tops the pool up through ChangeBuffModifyValue.
 */
using UnityEngine;

public class PeriodicBuffInstance : BuffInstance
{
    public float TriggerInterval;
    private int _BuffModifyValue;
    public PeriodicBuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null,
        float duration = 0, int layer = 1, int buffModifyValue = 0) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.PeriodicEffectBuff;
        // Example: a value of 100 with 5 of a configured 10 seconds gives a pool of 50.
        _BuffModifyValue = Mathf.RoundToInt(buffModifyValue * CurrentDuration / BuffSO.Config.Duration);
        TriggerInterval = ((PeriodicEffectBuffSO)buffSO).TriggerInterval;
    }

    public int GetModifyValue()
    {
        // This is the remaining time plus the tick being paid now, and it is never less than one
        // interval. Once the duration is spent, the ratio becomes 1 and the whole pool is paid.
        float timeToCompletion = (CurrentDuration + TriggerInterval>=TriggerInterval)? CurrentDuration + TriggerInterval: TriggerInterval;
        // Example: pool 50, interval 1 and 4 seconds left give 50 × 1/5 = 10, which leaves 40.
        // Rounding up means a positive pool pays at least 1.
        int modifyValue = Mathf.CeilToInt(_BuffModifyValue * (TriggerInterval / timeToCompletion));
        _BuffModifyValue -= modifyValue;
        return modifyValue;
    }

    public void ChangeBuffModifyValue(int ValueToAdd)
    {
        _BuffModifyValue += ValueToAdd;
    }

    //瞬时施放时需要
    public int GetLastModifyValue()
    {
        // Reads the remaining pool without draining it.
        return _BuffModifyValue;
    }
}
