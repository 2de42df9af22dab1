/// <summary>
/// Which group of display slots a unit stands in: the player side, the enemy grid, or the single
/// training dummy slot.
/// </summary>
public enum BattleUnitDisplayType
{
    Player,
    Enemy,
    Dummy,
}
