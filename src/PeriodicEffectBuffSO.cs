/*
 * Buff asset holding the tick interval and serialized effect used with PeriodicBuffInstance's
 * value pool.
 */
using UnityEngine;

public class PeriodicEffectBuffSO : BuffSO
{
    public float TriggerInterval;
    public bool IsDealToOwnersTarget;
    [SerializeReference]
    public BuffEffect Effect;
}
