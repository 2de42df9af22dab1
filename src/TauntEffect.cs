/*
 * Makes a living target focus on the caster. A target that is not the player character has its
 * Target set to the caster directly. The player character instead has a target picked by the
 * battle system at the caster's position.
 */
using System;
using QFramework;
using UnityEngine;

[Serializable]
public class TauntEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        //获取受击目标
        BattleUnit hitUnit = targetDisplay.GetUnitInstance();
        if (hitUnit == null || !hitUnit.IsAlive)
        {
            return;
        }

        // The player character's target goes through the battle system rather than through the
        // Target field.
        if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(hitUnit))
        {
            this.GetSystem<BattleManageSystem>().PickPlayerTarget(caster.BattlePosition);
        }
        else
        {
            hitUnit.Target = caster;
        }
    }
}
