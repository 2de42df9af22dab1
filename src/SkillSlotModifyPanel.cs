/*
 * Two event payloads, each carrying only an index: a skill slot whose lock changes, and a soul
 * skill chosen for auto cast.
 */
using DG.Tweening;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public struct ModifySkillLockEvent
{
    public int SlotIdx;

    public ModifySkillLockEvent(int slotIdx)
    {
        SlotIdx = slotIdx;
    }
}

public struct SetSoulAutoCastSkillEvent
{
    public int SoulSkillIndex;

    public SetSoulAutoCastSkillEvent(int soulSkillIndex)
    {
        SoulSkillIndex = soulSkillIndex;
    }
}
