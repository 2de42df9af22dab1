/// <summary>
/// How an active soul skill takes effect.
/// </summary>
public enum ConditionCastType
{
    None,
    ApplyStats,             //激活时施加属性加成
    BuffEffect,             //战斗开始时以Buff生效
    OverKillEnemy,          //溢出伤害击杀敌人时释放
    KillEnemyWhenInjured,   //受伤状态下击杀敌人时释放
}
