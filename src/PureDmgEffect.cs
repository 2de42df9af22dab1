/*
 * Deals damage to a living target. The amount is a flat value plus the skill's modifier plus a
 * percentage of the target's max or current HP. When the player character casts Sweep with the
 * SweepRage special effect, the caster first gains a rage buff. Environment damage is also passed
 * through damage reduction before the battle system settles it.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

public class PureDmgEffect : SkillEffect
{
    public int Damage;
    public bool IsMaxThreshold;
    public float Percent;

    public ElementDamageType[] ElementDamageTypes;
    public DamageType[] DamageTypes;

    public bool IsEnvironment;  //是否结算环境伤害

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        PlayerModel playerModel = this.GetModel<PlayerModel>();

        //获取受击目标
        BattleUnit hitUnit = targetDiaplay.GetUnitInstance();
        // A missing or dead target ends the cast early, so the Sweep rage bonus is skipped as
        // well.
        if (hitUnit == null || !hitUnit.IsAlive)
        {
            return;
        }

        if (battleManageSystem.IsPlayerCharacterUnit(caster) && skillInstance.SkillID == SkillDB.Sweep)
        {
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepRage))
            {
                buffSystem.AddBuff(caster, caster, BuffDB.RageBuff);
            }
        }

        // IsMaxThreshold picks max HP. Otherwise current HP is used, so the percent part shrinks
        // as the target loses health.
        SuperNumber ThresholdValue = IsMaxThreshold ? hitUnit.UnitStats.MaxHP : hitUnit.CurHp;

        // Example: Damage 50, ModifyVaule 10 and Percent 0.1 against 400 current HP gives 50 + 10
        // + 40 = 100.
        Damage damage = new Damage(new HashSet<ElementDamageType>(ElementDamageTypes), DamageTypes, Damage + skillInstance.ModifyVaule + ThresholdValue * Percent);

        // Only environment damage gets reduction here. The damage is passed by ref, so it is
        // changed in place before settling.
        if (IsEnvironment)
        {
            battleManageSystem.CalculateDmgReduction(hitUnit, skillInstance, ref damage, null, null);
        }

        this.GetSystem<BattleManageSystem>().SettleUnitDamage(caster, hitUnit, skillInstance, damage, null);
    }
}
