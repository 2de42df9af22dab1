/*
 * An event payload that carries which guild entry type was unlocked.
 */
using UnityEngine;

public struct GuildEntryUnlockEvent
{
    public GuildEntryUnlockType GuildEntryUnlockType;

    public GuildEntryUnlockEvent(GuildEntryUnlockType guildEntryUnlockType)
    {
        GuildEntryUnlockType = guildEntryUnlockType;
    }
}
