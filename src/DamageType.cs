/// <summary>
/// Physical or magical kind of a hit; a hit lists its kinds in Damage.DamageTypes.
/// </summary>
public enum DamageType
{
    Physical,
    Magical,
}
