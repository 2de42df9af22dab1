/*
 * Removes the caster from battle through the battle system, but only while the caster is still
 * alive; the target and skill data are ignored.
 */
using QFramework;

public class EscapeEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        if (caster.IsAlive)
        {
            //回收环境单位
            this.GetSystem<BattleManageSystem>().RemoveUnit(caster);
        }
    }
}
