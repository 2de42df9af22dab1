/*
 * Abstract base for skill effects: each subclass implements CastSkill, and all of them resolve
 * QFramework systems and models through GameCore.Interface.
 */
using QFramework;
using UnityEngine;

[System.Serializable]
public abstract class SkillEffect : IController
{
    public abstract void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0);

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
