/// <summary>
/// Raised when a unit dies; displays match it by BattlePosition, and player-side slots stay visible
/// afterwards.
/// </summary>
public struct BattleUnitDieEvent
{
    public BattleUnit BattleUnit;

    public BattleUnitDieEvent(BattleUnit battleUnit)
    {
        BattleUnit = battleUnit;
    }
}

/// <summary>
/// Tells displays which one bar to refresh; the new values are read from the unit itself, not
/// carried in the event.
/// </summary>
public struct BattleUnitResourceModifyEvent
{
    public BattleUnit BattleUnit;
    public ResourceType ResourceType;

    public BattleUnitResourceModifyEvent(BattleUnit battleUnit, ResourceType resourceType)
    {
        BattleUnit = battleUnit;
        ResourceType = resourceType;
    }
}

public struct BattleUnitHealEvent
{
    public BattleUnit Target;
    public SuperNumber HealAmount;

    public BattleUnitHealEvent(BattleUnit target, SuperNumber healAmount)
    {
        this.Target = target;
        HealAmount = healAmount;
    }
}

/// <summary>
/// Displays match Target by reference, so it must be the same instance the battle system returns
/// for that position.
/// </summary>
public struct TakeDamageEvent
{
    public BattleUnit Attacker;
    public BattleUnit Target;
    public Damage Damage;

    public TakeDamageEvent(BattleUnit attacker, BattleUnit target, Damage damage)
    {
        Attacker = attacker;
        Target = target;
        Damage = damage;
    }
}

public struct DodgeEvent
{
    public BattleUnit Attacker;
    public BattleUnit Target;
    public SkillInstance SkillInstance;

    public DodgeEvent(BattleUnit attacker, BattleUnit target, SkillInstance skillInstance)
    {
        Attacker = attacker;
        Target = target;
        SkillInstance = skillInstance;
    }
}


/// <summary>
/// A Progress of exactly 0 hides the matching bar; any other value shows it and updates its
/// countdown.
/// </summary>
public struct BattleUnitAttackProgressModifyEvent
{
    public AttackProgressType ProgressType;
    public BattleUnit BattleUnit;
    public float Progress;
    public float TimeLeft;
    public SkillInstance SkillInstance;

    public BattleUnitAttackProgressModifyEvent(AttackProgressType type, BattleUnit battleUnit, float progress, float timeLeft, SkillInstance skillInstance)
    {
        ProgressType = type;
        BattleUnit = battleUnit;
        Progress = progress;
        TimeLeft = timeLeft;
        SkillInstance = skillInstance;
    }
}

/// <summary>
/// A unit has been placed at BattleUnitPosition; its display builds itself from the unit there.
/// </summary>
public struct SpawnUnitEvent
{
    public BattlePosition BattleUnitPosition;

    public SpawnUnitEvent(BattlePosition battleUnitPosition)
    {
        BattleUnitPosition = battleUnitPosition;
    }
}

public struct ReviveUnitEvent
{
    public BattlePosition BattleUnitPosition;
}

public struct RemoveBattleUnitEvent
{
    public BattleUnit BattleUnit;

    public RemoveBattleUnitEvent(BattleUnit battleUnit)
    {
        BattleUnit = battleUnit;
    }
}

/// <summary>
/// The player picked a new target; each display shows the marker only at this position.
/// </summary>
public struct PickTargetEvent
{
    public BattlePosition TargetPosition;

    public PickTargetEvent(BattlePosition targetPosition)
    {
        TargetPosition = targetPosition;
    }
}

/// <summary>
/// A filled attack bar: the caster's display plays the animation and casts the skill at Target
/// after DelayTime.
/// </summary>
public struct UnitCastSequenceEvent
{
    public BattleUnit Caster;
    public BattlePosition Target;
    public SkillInstance SkillInstance;
    public float DelayTime;

    public UnitCastSequenceEvent(BattleUnit caster, BattlePosition target, SkillInstance skillInstance, float delayTime)
    {
        Caster = caster;
        Target = target;
        SkillInstance = skillInstance;
        DelayTime = delayTime;
    }
}

/// <summary>
/// Casts a skill now; ExtraValue is handed to the skill as its modify value when it is not the
/// default.
/// </summary>
public struct UnitCastEvent
{
    public BattleUnit Caster;
    public BattlePosition TargetPosition;
    public SkillInstance SkillInstance;
    public SuperNumber ExtraValue;

    public UnitCastEvent(BattleUnit caster, BattlePosition targetPosition, SkillInstance skillInstance, SuperNumber extraValue)
    {
        Caster = caster;
        TargetPosition = targetPosition;
        SkillInstance = skillInstance;
        ExtraValue = extraValue;
    }
}

/// <summary>
/// SkillIdx is the cast sequence slot, or -1 for the click attack; the percent left is 0 when the
/// skill is ready.
/// </summary>
public struct SkillCooldownModifyEvent
{
    public int SkillIdx;
    public float CurrentCooldownPercent;

    public SkillCooldownModifyEvent(int skillIdx, float currentCooldownPercent = 0f)
    {
        SkillIdx = skillIdx;
        CurrentCooldownPercent = currentCooldownPercent;
    }
}
