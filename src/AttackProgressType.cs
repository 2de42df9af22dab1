/// <summary>
/// The three attack bars of a unit: main-hand attack, off-hand attack and skill cast.
/// </summary>
public enum AttackProgressType
{
    BaseAttack,
    SubBaseAttack,
    Cast,
}
