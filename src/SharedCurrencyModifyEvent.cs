/*
 * Event naming which shared currency changed; listeners query the new amount themselves.
 */
using UnityEngine;

public struct SharedCurrencyModifyEvent
{
    public SharedCurrencyType SharedCurrencyType;
    public SharedCurrencyModifyEvent(SharedCurrencyType sharedCurrencyType)
    {
        SharedCurrencyType = sharedCurrencyType;
    }
}
