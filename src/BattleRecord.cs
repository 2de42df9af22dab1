using System.Collections.Generic;

/// <summary>
/// Damage gathered for one skill in the current session: the total, the hit and critical counts,
/// and each damage and element type seen once.
/// </summary>
public class BattleRecord
{
    public SuperNumber SkillDamage;
    public List<DamageType> DamageTypes = new List<DamageType>();
    public List<ElementDamageType> ElementTypes = new List<ElementDamageType>();
    public int HitCnt;
    public int CrtCnt;
}
