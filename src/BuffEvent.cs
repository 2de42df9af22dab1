
/// <summary>
/// Plain data carriers for buff events. BuffUpdateEvent pairs a unit with one of its buff
/// instances, ApplyBuffEvent records the caster, target and buff ID, and BuffAddEvent and
/// BuffRemoveEvent carry an owner and a buff ID.
/// </summary>
public struct BuffUpdateEvent
{
    public BattleUnit Owner;
    public BuffInstance BuffInstance;

    public BuffUpdateEvent(BattleUnit owner, BuffInstance buffInstance)
    {
        Owner = owner;
        BuffInstance = buffInstance;
    }
}

public struct ApplyBuffEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    public int BuffId;

    public ApplyBuffEvent(BattleUnit caster, BattleUnit target, int buffId)
    {
        Caster = caster;
        Target = target;
        BuffId = buffId;
    }
}

public struct BuffAddEvent
{
    public BattleUnit Owner;
    public int BuffId;

    public BuffAddEvent(BattleUnit owner, int buffId)
    {
        Owner = owner;
        BuffId = buffId;
    }
}

public struct BuffRemoveEvent
{
    public BattleUnit Owner;
    public int BuffId;

    public BuffRemoveEvent(BattleUnit owner, int buffId)
    {
        Owner = owner;
        BuffId = buffId;
    }
}
