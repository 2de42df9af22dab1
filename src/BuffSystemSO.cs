/*
 * Serializable buff asset data, plus effects that buffs run on a target. Each BuffEffect reaches
 * the game's systems through GameCore.Interface. One effect adds another buff to the target after
 * a chance roll, keeping the source buff's caster and adding skill. The other builds a skill at
 * the buff's level and casts it at the target's position, using a value taken from the buff.
 */
using System;
using System.Collections.Generic;
using QFramework;
using UnityEngine;

public class AuraBuffSO : BuffSO
{
    public BuffSO AuraAddBuff;
    public bool IsIncludeSelf;
}
[Serializable]
public abstract class BuffEffect : IController
{ 
    public abstract void ApplyEffect(BattleUnit target, BuffInstance buffInstance);
    
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}

[Serializable]
public class AddBuffOnEventTargetEffect : BuffEffect
{
    public int BuffID;
    public int TriggerChance = 100;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        if (target == null || !target.IsAlive ||
            !this.GetUtility<Utility>().IsSuccessTrigger(TriggerChance, 0, 100))
            return;
        this.GetSystem<BuffSystem>().AddBuff(buffInstance.Caster, target, BuffID, buffInstance.AddBuffSkill);
    }
}

public class CastSkillEffect : BuffEffect
{
    public int AutoCastSkillID;
    public bool NeedBuffValue;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        int beforeModify = 0;
        // The value is the periodic or damage-charge buff's modify value, raised to 1 if it is
        // zero, then multiplied by the layer count: 160 stored over 2 layers casts with 320.
        // Without NeedBuffValue the value stays 0 whatever the layers.
        if (NeedBuffValue)
        {
            if (buffInstance.BuffType == BuffType.PeriodicEffectBuff)
            {
                beforeModify = (buffInstance as PeriodicBuffInstance).GetModifyValue();
            }
            else if (buffInstance.BuffType == BuffType.DmgChargeBuff)
            {
                beforeModify = (buffInstance as DmgChargeBuffInstance).GetModifyValue();
            }

            if (beforeModify == 0)
                beforeModify = 1;
        }

        beforeModify *= buffInstance.Layer;

        var skil = new SkillInstance(AutoCastSkillID, buffInstance.BuffLevel, SkillType.BuffEffect);
        if (buffInstance.AddBuffSkill != null)
        {
            skil.CopySupportGems(buffInstance.AddBuffSkill);
            skil.IsAutoRelease = buffInstance.AddBuffSkill.IsAutoRelease;
        }

        if (target == null)
            return;
        this.GetSystem<BattleManageSystem>().CastSkill(buffInstance.Caster, target.BattlePosition, skil, beforeModify);
    }
}
