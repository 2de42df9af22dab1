/// <summary>
/// Kind of a unit on the battlefield. The enemy kinds form one contiguous range ending at
/// EnhanceEnemy, which SpawnUnit reads as "goes into EnemyUnits"; the abyss Fury check reads
/// Enemy..Boss.
/// </summary>
public enum BattleUnitType
{
    Player,
    PlayerPet,
    PlayerSummon,
    Dummy,
    Enemy,
    Boss,
    EnemySummon,
    EnhanceEnemy,
}
