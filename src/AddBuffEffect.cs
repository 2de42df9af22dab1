using System;
using QFramework;

/// <summary>
/// Adds Buff to the hit unit, or to the caster when IsEffectCaster is set, with AddBuffProb chance.
/// </summary>
[Serializable]
public class AddBuffEffect : SkillEffect
{
    public BuffSO Buff;
    public int layer = 1;                   //添加的层数
    /// <summary>
    /// Chance in percent on a 0 to 100 scale.
    /// </summary>
    public int AddBuffProb = 100;
    public float AddBuffDuration;           //基础持续时间，0为Buff配置的持续时间
    public float AddBuffDurationPerLevel;   //每等级增加的持续时间
    public int BuffModifyValue;             //Buff的数值
    public bool IsEffectCaster;             //是否作用于施加者

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit effectedUnit = IsEffectCaster ? caster : targetDisplay.GetUnitInstance();
        if (effectedUnit == null || !this.GetUtility<Utility>().IsSuccessTrigger(AddBuffProb))
        {
            return;
        }

        this.GetSystem<BuffSystem>().AddBuff(caster, effectedUnit, Buff.Config.BuffID, skillInstance,
            GetLevelDuration(skillInstance.RealLevel), layer, BuffModifyValue);
    }

    /// <summary>
    /// Linear in level, e.g. base 2 and 0.5 per level at level 4 gives 4.
    /// </summary>
    public float GetLevelDuration(int level)
    {
        return AddBuffDuration + AddBuffDurationPerLevel * level;
    }
}
