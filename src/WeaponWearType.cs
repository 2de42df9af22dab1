/// <summary>
/// Names six ways a weapon is worn, numbered 0 to 5 from OneHand.
/// </summary>
public enum WeaponWearType
{
    OneHand = 0,
    TwoHand,
    Staff,
    Bow,
    DuelWear,
    Wand,
}
