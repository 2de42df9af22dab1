/*
 * Restores HP, MP or shield to either the caster or the hit unit. The amount adds a flat part and
 * a percentage of the chosen resource's maximum, both scaled by skill level, plus the skill's
 * modifier. When HasAddiCondiRegen is set, an extra bonus is added if the condition on the target
 * or the caster holds. The total goes to the battle system's UnitRegen with the same resource
 * type.
 */
using QFramework;
using UnityEngine;
using UnityEngine.InputSystem;

public class RegenEffect : SkillEffect
{
    public int BaseRegenAmount;            //基础生命恢复量
    public int RegenAmountPerLevel;        //每等级增加的生命恢复量
    public float PercentRegen;            //基础百分比恢复量
    public float PercentRegenPerLevel;        //每等级增加的百分比恢复量
    public ResourceType resourceModifyType = ResourceType.HP;     //回复类型
    public bool IsEffectCaster;                 //是否作用于施加者
    public bool HasAddiCondiRegen;  //特殊标志，用于特殊技能额外增加回复逻辑
    [ConditionalField("HasAddiCondiRegen", true)]
    public AdditionalCondition AddiHealCondition;
    [ConditionalField("HasAddiCondiRegen", true)]
    public int AddiBaseHeal;
    [ConditionalField("HasAddiCondiRegen", true)]
    public float AddiHealMultiplier;
    [ConditionalField("HasAddiCondiRegen", true)]
    public float AddiHealMultiplierPerLevel;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        //获取受击目标
        BattleUnit hitUnit = targetDiaplay.GetUnitInstance();
        // When IsEffectCaster is false and no unit stands at the target display, nothing is
        // restored.
        BattleUnit effectedUnit = IsEffectCaster ? caster : hitUnit;
        if (effectedUnit == null)
        {
            return;
        }
        
        // The percent part is based on the maximum of the resource being restored, not on its
        // current value.
        SuperNumber unitResource = GetResource(effectedUnit.UnitStats);

        // Example: base 20, 5 per level, percent 0.02 plus 0.01 per level, RealLevel 2, max HP
        // 1000, modifier 0 gives 20 + 10 + 0.04 * 1000 = 70.
        SuperNumber regenAmount = BaseRegenAmount + RegenAmountPerLevel * skillInstance.RealLevel + (PercentRegen + PercentRegenPerLevel * skillInstance.RealLevel) * unitResource + skillInstance.ModifyVaule;

        if (HasAddiCondiRegen)
        {
            // Condition values not listed below add no bonus.
            switch (AddiHealCondition)
            {
                case AdditionalCondition.TargetInjured:
                    // The injury check looks at the hit unit even when the heal goes to the
                    // caster. The bonus still scales from the resource of the unit being healed.
                    if (hitUnit != null && hitUnit.IsInjured()) regenAmount += GetAddiRegenAmount(skillInstance, unitResource);
                    break;
                case AdditionalCondition.CasterInjured:
                    if (caster.IsInjured()) regenAmount += GetAddiRegenAmount(skillInstance, unitResource);
                    break;
            }
        }

        //调用BattleSystem中的回复生命
        this.GetSystem<BattleManageSystem>().UnitRegen(effectedUnit, regenAmount, resourceModifyType);
    }

    /// <summary>
    /// 获取需要修改内容数值
    /// </summary>
    /// <param name="unitStats"></param>
    /// <returns></returns>
    public SuperNumber GetResource(UnitStats unitStats)
    {
        // Starts at zero, so a resource type not listed below gives a zero percent part.
        SuperNumber resource = 0;
        switch (resourceModifyType)
        {
            case ResourceType.HP:
                resource = unitStats.MaxHP;
                break;
            case ResourceType.MP:
                resource = unitStats.MaxMP;
                break;
            case ResourceType.Shield:
                resource = unitStats.MaxShield;
                break;
        }
        return resource;
    }

    /// <summary>
    /// 获取修改数值的计算方法
    /// </summary>
    /// <param name="skillInstance">技能等级信息</param>
    /// <param name="resource">资源信息</param>
    /// <returns></returns>
    public SuperNumber GetRegenAmount(SkillInstance skillInstance, SuperNumber resource)
    {
        // Same formula as the inline calculation in CastSkill; a change to one needs the same
        // change in the other.
        return BaseRegenAmount + RegenAmountPerLevel * skillInstance.RealLevel + (PercentRegen + PercentRegenPerLevel * skillInstance.RealLevel) * resource + skillInstance.ModifyVaule;
    }


    public SuperNumber GetAddiRegenAmount(SkillInstance skill, SuperNumber resource)
    {
        // The flat bonus grows 15% per level, compounding. For example, AddiBaseHeal 100 at level
        // 2 gives 132.25, cast to SuperNumber, and then (multiplier + per-level multiplier *
        // level) times the resource is added.
        return (SuperNumber)(AddiBaseHeal * Mathf.Pow(1.15f, skill.RealLevel)) + (AddiHealMultiplier + AddiHealMultiplierPerLevel * skill.RealLevel) * resource;
    }
}
