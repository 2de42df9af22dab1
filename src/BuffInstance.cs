/*
 * Runtime state of one buff that a caster has applied: its level, its layer count, and its
 * remaining and total duration. The base class handles stacking, renewal, extension and per-frame
 * countdown, and it reports when the buff should be removed. For periodic buffs the countdown runs
 * faster according to the caster's frequency stats. Subclasses only fix BuffType and add their own
 * data: an aura tag, a damage pool that charges until full, or the event that triggers the buff.
 */
using UnityEngine;

public class AuraBuffInstance : BuffInstance
{
    public AuraBuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null,
        float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.AuraBuff;
    }
}

public abstract class BuffInstance
{
    public BuffSO BuffSO { get; private set; }
    public BattleUnit Caster;
    public int BuffLevel;
    public int Layer { get; set; }
    public int MaxLayer;
    public float TotalDuration { get; private set; }
    public float CurrentDuration { get; private set; }
    public BuffType BuffType;
    public SkillInstance AddBuffSkill;

    /// <summary>
    /// The level comes from the adding skill's RealLevel, or is 1 when there is no skill. A
    /// positive duration overrides the configured one, and TotalDuration starts equal to the
    /// remaining time.
    /// </summary>
    public BuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0f,
        int layer = 1)
    {
        Caster = caster;
        AddBuffSkill = addBuffSkill;
        BuffLevel = 1;
        if (addBuffSkill != null)
            BuffLevel = addBuffSkill.RealLevel;
        BuffSO = buffSO;
        Layer = layer;
        CurrentDuration = buffSO.Config.Duration;
        if (duration > 0f)
        {
            CurrentDuration = duration;
        }

        TotalDuration = CurrentDuration;
    }

    public void AddLayer(int layerCnt)
    {
        // Clamps the result into 0..MaxLayer: with Layer 3 and MaxLayer 5, adding 4 gives 5 and
        // adding -4 gives 0.
        Layer = Layer + layerCnt > MaxLayer ? MaxLayer : Layer + layerCnt;
        if (Layer <= 0)
            Layer = 0;
    }

    public void AddDuration(float duration)
    {
        if (BuffSO.Config.IsPermanent)
            return;
        // RefreshDuration resets the remaining time without touching TotalDuration; AddDuration
        // adds to both; any other renew type leaves the duration unchanged.
        switch (BuffSO.Config.RenewType)
        {
            case BuffRenewType.RefreshDuration:
                CurrentDuration = duration;
                break;
            case BuffRenewType.AddDuration:
                TotalDuration += duration;
                CurrentDuration += duration;
                break;
        }
    }

    /// <summary>
    /// 在原剩余时间基础上增加持续时间
    /// </summary>
    public void ExtendDuration(float duration)
    {
        if (BuffSO.Config.IsPermanent || duration <= 0f) return;
        TotalDuration += duration;
        CurrentDuration += duration;
    }

    public void ReduceDuration(float deltaTime)
    {
        if (BuffSO.Config.IsPermanent)
            return;
        // Scaling the elapsed time makes a periodic buff run out sooner when its frequency is
        // above 100%: at 1.5, one second removes 1.5 seconds.
        deltaTime *= GetExtraFreqValue();
        CurrentDuration -= deltaTime;
    }

    public bool IsBuffNeedToRemove()
    {
        // For a permanent buff this reports removal only once its layers reach 0.
        return (!BuffSO.Config.IsPermanent && CurrentDuration <= 0) || (Layer <= 0);
    }

    public float GetExtraFreqValue()
    {
        if (BuffType != BuffType.PeriodicEffectBuff)
            return 1;
        // Frequency stats are percentages read from the caster. Bleed and poison add their own
        // stat minus 100, so 120 with a bleed stat of 130 gives 150, which is returned as 1.5.
        float res = Caster.UnitStats.GetStatsValue(StatsType.ConsistentFreq_Percent);
        if (BuffSO.Config.BuffID == BuffDB.BleedBuff)
            res += Caster.UnitStats.GetStatsValue(StatsType.BleedFreq_Percent) - 100;
        if (BuffSO.Config.BuffID == BuffDB.PoisonBuff)
            res += Caster.UnitStats.GetStatsValue(StatsType.PoisonFreq_Percent) - 100;

        return res * 0.01f;
    }
}

public class DmgChargeBuffInstance : BuffInstance
{
    private int _MaxDamgePool;
    private int _CurDamage;
    public DmgChargeBuffInstance(BattleUnit caster, DmgChargeBuffSO buffSO, SkillInstance addBuffSkill = null,
        float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        _MaxDamgePool = buffSO.MaxDamagePool + buffSO.ExtraDamagePoolPerLevel * BuffLevel;
        _CurDamage = 0;
        BuffType = BuffType.DmgChargeBuff;
    }

    public bool CanCastDmgChargeSkill(ref SuperNumber damage)
    {
        // Once stored plus incoming damage reaches the pool, the excess is written back into
        // damage and the call returns true. Otherwise all damage is absorbed and damage becomes 0.
        // With a pool of 160, 100 stored and 80 incoming, 20 is passed on.
        if (_CurDamage + damage >= _MaxDamgePool)
        {
            damage = damage + _CurDamage - _MaxDamgePool;
            _CurDamage = _MaxDamgePool;
            return true;
        }
        else
        {
            _CurDamage = Mathf.Clamp(_CurDamage + damage.ToIntClamped(), int.MinValue, int.MaxValue);
            damage = 0;
        }

        return false;
    }

    public int GetModifyValue()
    {
        return _CurDamage;
    }
}
public class EventTriggerBuffInstance : BuffInstance
{
    public EventBuffTriggerType TriggerType;
    public EventTriggerBuffInstance(BattleUnit caster, EventTriggerBuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        TriggerType = buffSO.EventTriggerType;
        BuffType = BuffType.EventTriggerBuff;
    }
}
