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
