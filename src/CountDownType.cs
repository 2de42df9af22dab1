/// <summary>
/// Key of BattleStatsModel.CountDownTimerDict; one running timer per kind.
/// </summary>
public enum CountDownType
{
    EverySecond,
    SpawnEnemy,
    StageCountDown,
    Plague,
    Thunder,
    InjuredGenEnergy,
    SpreadIgnite,
    InspirePet,
}
