/*
 * Buff asset describing a damage pool with per-level growth, plus a polymorphically serialized
 * effect.
 */
using UnityEngine;

public class DmgChargeBuffSO : BuffSO
{
    public int MaxDamagePool;
    public int ExtraDamagePoolPerLevel;//每等级额外增加的伤害值
    public bool IsDealToSelf;
    [SerializeReference]
    public BuffEffect Effect;
}
