/// <summary>
/// Kind of a buff; BuffInstance subclasses set their own and BuffSystem branches on it.
/// </summary>
public enum BuffType
{
    StatsBuff,          //属性Buff
    PeriodicEffectBuff, //持续效果Buff
    AuraBuff,           //光环Buff
    DmgChargeBuff,      //伤害蓄积Buff
    EventTriggerBuff,   //事件触发Buff
}
