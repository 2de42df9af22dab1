/*
 * Event carrying a secret realm stone type; the slot view and reward view react to it.
 */
using UnityEngine;

public struct SecretRealmStoneSelectedEvent
{
    public SharedCurrencyType SecretRealmStoneType;
    public SecretRealmStoneSelectedEvent(SharedCurrencyType secretRealmStoneType)
    {
        SecretRealmStoneType = secretRealmStoneType;
    }
}
