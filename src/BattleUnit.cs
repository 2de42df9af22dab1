/// <summary>
/// A unit on the battlefield: its stats and buffs, current resources, skills and attack progress,
/// target and slot. UnitStats and the current resources are fields because buffs and condition
/// stats change them through ref.
/// </summary>
public class BattleUnit
{
    /// <summary>
    /// Shield regeneration starts this many seconds after the last hit that reset the shield timer.
    /// </summary>
    public const float SHIELDREGENDELAY = 3f;
    /// <summary>
    /// Share of the maximum regenerated per second once regeneration has started.
    /// </summary>
    public const float SHIELDREGENRATE = 0.2f;
    /// <summary>
    /// Life and mana steal heal at most this share of the maximum in each second.
    /// </summary>
    public const float MAXSTEALRATE = 0.2f;

    public int UnitId;
    public BattleUnitType UnitType;
    public BattlePosition BattlePosition;
    public int Level;
    public PickTargetType PickTargetType;
    public int SoulPointCost;

    public UnitStats UnitStats;
    public UnitBuffs UnitBuffs;
    public SuperNumber CurHp;
    public SuperNumber CurMp;
    public SuperNumber CurShield;

    public BattleUnit Target;

    public SkillInstance[] BaseAttackSkills;
    public SkillInstance[] ActiveSkills;
    /// <summary>
    /// The attack or skill chosen and paid for, waiting for its bar to fill; null when none is.
    /// </summary>
    public SkillInstance CurBaseAtk;
    public SkillInstance CurOffHandAtk;
    public SkillInstance CurSkillAtk;
    /// <summary>
    /// Index of the last active skill chosen; -1 so the round-robin starts at slot 0.
    /// </summary>
    public int CurSkillIdx = -1;

    public AttackProgress BaseAttackProgress = new AttackProgress();
    public AttackProgress OffHandAttackProgress = new AttackProgress();
    public AttackProgress SkillAttackProgress = new AttackProgress();

    public float SummonDuration;
    public float SummonLifeTimer;
    /// <summary>
    /// Set by the first death handling, so a unit hit again while dead is not handled twice.
    /// </summary>
    public bool DeathHandled;

    private float _ShieldTimer;
    private float _StealTimer;
    private SuperNumber _LifeStolen;
    private SuperNumber _ManaStolen;

    /// <summary>
    /// Fill of one attack bar, from 0 to 1.
    /// </summary>
    public class AttackProgress
    {
        public float Progress;
    }

    /// <summary>
    /// The unit starts at full HP, MP and shield. Skill arrays have room for a main and off-hand
    /// attack and the longest cast sequence; spawners may replace them.
    /// </summary>
    public BattleUnit(int unitId, BattleUnitType unitType, int position, UnitStats unitStats, int level,
        PickTargetType pickTargetType, float summonDuration = 0, int soulPointCost = 0)
    {
        UnitId = unitId;
        UnitType = unitType;
        BattlePosition = new BattlePosition(GetDisplayType(unitType), position);
        UnitStats = unitStats;
        Level = level;
        PickTargetType = pickTargetType;
        SummonDuration = summonDuration;
        SoulPointCost = soulPointCost;

        UnitBuffs = new UnitBuffs(this);
        CurHp = unitStats.MaxHP;
        CurMp = unitStats.MaxMP;
        CurShield = unitStats.MaxShield;

        BaseAttackSkills = new SkillInstance[2];
        ActiveSkills = new SkillInstance[6];
    }

    public bool IsAlive => CurHp > 0;

    /// <summary>
    /// A unit with a lifetime: it dies once SummonLifeTimer reaches SummonDuration.
    /// </summary>
    public bool IsSummon => SummonDuration > 0;

    public BattleUnitDisplayType GetDisplayType(BattleUnitType unitType)
    {
        switch (unitType)
        {
            case BattleUnitType.Player:
            case BattleUnitType.PlayerPet:
            case BattleUnitType.PlayerSummon:
                return BattleUnitDisplayType.Player;
            case BattleUnitType.Dummy:
                return BattleUnitDisplayType.Dummy;
            default:
                return BattleUnitDisplayType.Enemy;
        }
    }

    /// <summary>
    /// At or below the injured threshold the battle system uses for the Injured condition.
    /// </summary>
    public bool IsInjured()
    {
        return CurHp <= GameCore.Interface.GetSystem<BattleManageSystem>().GetInjuredThrehold(this);
    }

    public void ResetShieldTimer()
    {
        _ShieldTimer = 0f;
    }

    /// <summary>
    /// Starts a new steal second once a full second has passed.
    /// </summary>
    public void UpdateStealTimer(float deltaTime)
    {
        _StealTimer += deltaTime;
        if (_StealTimer >= 1f)
        {
            _StealTimer = 0f;
            _LifeStolen = SuperNumber.Zero;
            _ManaStolen = SuperNumber.Zero;
        }
    }

    /// <summary>
    /// HP regenerated over deltaTime: the flat regen (stored ten times) plus the percent of max HP,
    /// scaled by the regen enhance percent and by 1 + extraHpRegen.
    /// </summary>
    public SuperNumber AccumulateHpRegen(float deltaTime, float extraHpRegen)
    {
        SuperNumber perSecond = UnitStats.GetStatsValue(StatsType.HPRegenPerSec_TenTimes) * 0.1f
            + UnitStats.MaxHP * UnitStats.GetStatsValue(StatsType.HpRegenPercentPerSec) * 0.01f;
        return perSecond * (UnitStats.GetStatsValue(StatsType.HpRegenEnhance_Percent) * 0.01f * (1f + extraHpRegen) * deltaTime);
    }

    public SuperNumber AccumulateMpRegen(float deltaTime, float extraMpRegen)
    {
        SuperNumber perSecond = UnitStats.GetStatsValue(StatsType.MPRegenPerSec_TenTimes) * 0.1f
            + UnitStats.MaxMP * UnitStats.GetStatsValue(StatsType.MpRegenPercentPerSec) * 0.01f;
        return perSecond * (UnitStats.GetStatsValue(StatsType.MpRegenEnhance_Percent) * 0.01f * (1f + extraMpRegen) * deltaTime);
    }

    /// <summary>
    /// Advances the time since the last hit and returns the shield regenerated over deltaTime: none
    /// during the delay, then SHIELDREGENRATE of max shield per second, scaled by the shield regen
    /// enhance percent. The regen speed-up percent shortens the delay.
    /// </summary>
    public SuperNumber AccumulateShieldRegen(float deltaTime)
    {
        _ShieldTimer += deltaTime;
        return GetShieldRegenShare(deltaTime) * UnitStats.MaxShield;
    }

    /// <summary>
    /// HP regenerated the way the shield is: the same share, taken of max HP. Reads the timer
    /// AccumulateShieldRegen advanced this frame.
    /// </summary>
    public SuperNumber HpUseShieldRegen(float deltaTime)
    {
        return GetShieldRegenShare(deltaTime) * UnitStats.MaxHP;
    }

    private float GetShieldRegenShare(float deltaTime)
    {
        float delay = SHIELDREGENDELAY / (1f + UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent) * 0.01f);
        if (_ShieldTimer < delay)
        {
            return 0f;
        }
        return SHIELDREGENRATE * UnitStats.GetStatsValue(StatsType.ShieldRegenEnhance_Percent) * 0.01f * deltaTime;
    }

    /// <summary>
    /// Life stolen from damage that reached HP: the life steal percent of it, times efficiency.
    /// A gain is cut to what is left of this second's limit; a negative amount is returned whole.
    /// </summary>
    public SuperNumber GetLifeStealAmount(SuperNumber damage, float efficiency, UnitStats casterStats)
    {
        SuperNumber amount = damage * (casterStats.GetStatsValue(StatsType.LifeSteal_Percent) * 0.01f * efficiency);
        return LimitSteal(amount, casterStats.MaxHP, ref _LifeStolen);
    }

    public SuperNumber GetManaStealAmount(SuperNumber damage, UnitStats casterStats)
    {
        SuperNumber amount = damage * (casterStats.GetStatsValue(StatsType.ManaSteal_Percent) * 0.01f);
        return LimitSteal(amount, casterStats.MaxMP, ref _ManaStolen);
    }

    private static SuperNumber LimitSteal(SuperNumber amount, SuperNumber max, ref SuperNumber stolen)
    {
        if (amount <= 0)
        {
            return amount;
        }
        SuperNumber left = max * MAXSTEALRATE - stolen;
        if (left <= 0)
        {
            return SuperNumber.Zero;
        }
        if (amount > left)
        {
            amount = left;
        }
        stolen += amount;
        return amount;
    }
}
