/// <summary>
/// Names eleven temple skill effects, numbered upward from ShieldBlast at 0.
/// </summary>
public enum TempleSkillEffectType
{
    ShieldBlast = 0,
    JudgmentSplash,
    HolyPunishment,
    ConditionalStun,
    HolyExecution,
    HolyFlame,
    CreateBarrier,
    DetonateStuns,
    ExtendStun,
    RandomStun,
    HolyProtection,
}
