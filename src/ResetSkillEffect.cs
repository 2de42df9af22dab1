/*
 * Asks the battle system to reset the caster's skill with ResetSkillID; the target and the
 * triggering skill instance are not used.
 */
using QFramework;
using UnityEngine;

public class ResetSkillEffect : SkillEffect
{
    public int ResetSkillID;
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        this.GetSystem<BattleManageSystem>().ResetUnitSkill(caster, ResetSkillID);
    }
}
