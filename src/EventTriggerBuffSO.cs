/*
 * Buff asset tying a serialized effect to an event trigger type, applied to the owner or to the
 * event's target.
 */
using UnityEngine;

public class EventTriggerBuffSO : BuffSO
{
    public EventBuffTriggerType EventTriggerType;
    public bool IsDealToSelf;
    [SerializeReference]
    public BuffEffect Effect;
}
