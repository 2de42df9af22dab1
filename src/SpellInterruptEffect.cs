/*
 * Interrupts the hit unit's current skill attack by putting that skill on its full configured
 * cooldown and clearing it.
 */
using QFramework;
using UnityEngine;

public class SpellInterruptEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        //获取受击目标
        BattleUnit hitUnit = targetDisplay.GetUnitInstance();
        if (hitUnit == null)
        {
            return;
        }

        // Nothing happens if the unit has no skill in progress. Otherwise the cooldown is set from
        // the config before the reference is cleared.
        if (hitUnit.CurSkillAtk != null)
        {
            //获取技能
            hitUnit.CurSkillAtk.CurrentCooldown = this.GetSystem<SkillSystem>().GetSkillConfig(hitUnit.CurSkillAtk.SkillID).Cooldown;
            hitUnit.CurSkillAtk = null;
        }
    }
}
