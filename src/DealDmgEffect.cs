/*
 * Resolves one damaging hit of a skill on a target, then launches its follow-up effects. CastSkill
 * works on a stat copy of the caster and adds the player's temporary stats and passive flags. It
 * builds damage from GetBaseDamage plus an optional conditional bonus from GetAdditionalDamage,
 * then runs support-gem multipliers and the battle system's pipeline through CalculateDamage. It
 * rolls crit, block and deflection, scales for penetrate and bounce counts, and hands a Damage
 * record to BattleManageSystem to finalize and settle. The settled value then seeds sweep, splash
 * and explode casts and a bleed buff, with many branches gated on PlayerModel special effects.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// Picks the check in CastSkill's switch that gates the extra damage; that switch handles
/// TargetHasBuff, CasterInjured, TargetInjured and InSolo.
/// </summary>
public enum AdditionalCondition{ None, TargetHasBuff, CasterInjured, TargetInjured,InSolo,SacrificeSummons, CasterHasBuff }

/// <summary>
/// Serialized skill-effect data set in the inspector; ConditionalField attributes show a field only
/// when the named field has the given value.
/// </summary>
[System.Serializable]
public class DealDmgEffect: SkillEffect
{

    /// <summary>
    /// Flat damage grown by 1.2^(RealLevel-1): 100 at RealLevel 3 gives 100×1.44 = 144.
    /// </summary>
    public int BaseDamage = 0;
    /// <summary>
    /// The stat multiplier is BaseAttackPowerMultiplier +
    /// AttackPowerMultiplierPerLevel×1.15^(RealLevel-1), so the per-level part already counts once
    /// at level 1: with 1.0 and 0.2, level 1 gives 1.2 and level 3 gives 1 + 0.2×1.3225 = 1.2645.
    /// </summary>
    public float BaseAttackPowerMultiplier;
    public float AttackPowerMultiplierPerLevel;

    /// <summary>
    /// Caster stat the multipliers scale; MaxHP, MaxMP and MaxShield are read through
    /// GetResourceStatsValue, all others through GetStatsValue.
    /// </summary>
    public StatsType DmgStatsType = StatsType.AttackPower;

    /// <summary>
    /// Starting no-crit flag; CantCrit can clear it for player casters through special effects.
    /// </summary>
    public bool CantCirt = false;
    /// <summary>
    /// Copied into a new HashSet on every hit, so per-hit additions never touch this array; it must
    /// not be null, though an empty array is fine.
    /// </summary>
    public DamageType[] DamageTypes;
    /// <summary>
    /// Copied into a new HashSet on every hit by GetElementDamageTypes, so it must not be null; an
    /// empty array gives a hit with no element.
    /// </summary>
    public ElementDamageType[] ElementalTypes;

    /// <summary>
    /// Base bleed chance as a percent; CastSkill adds bonuses, then scales the sum by the caster's
    /// BleedRate_Percent.
    /// </summary>
    public int BleedProb = 0;

    /// <summary>
    /// Treated as bit flags: CastSkill ORs more kinds into a local copy and tests each with a
    /// bitwise AND.
    /// </summary>
    public ExtraAttackType ExtraAttackType;
    /// <summary>
    /// Inspector shows this only when ExtraAttackType is exactly Sweep; at run time it is added to
    /// the caster's SweepCnt stat to give the sweep target count.
    /// </summary>
    [ConditionalField(nameof(ExtraAttackType),ExtraAttackType.Sweep)]
    public int SweepCnt = 0;

    /// <summary>
    /// Conditional bonus damage, added before support-gem and battle-system multipliers so those
    /// scale it too.
    /// </summary>
    [Header("Additional Damage")]
    public bool HasAdditionalDmg = false;
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public AdditionalCondition AdditionalDamageCondition;
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public int AddiBaseDmg;
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public float AddiAPMultiplier;//额外伤害攻击力提升
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public float AddiAPMultiplierPerLevel;
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public int ExtraCritChance = 0;
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public BuffCondition BuffConditional;//额外伤害条件:目标有异常状态
    [ConditionalField(nameof(AdditionalDamageCondition),AdditionalCondition.SacrificeSummons)]
    public SacrificeNumType SacrificeNum;

    /// <summary>
    /// ModifyVaule scaling grows linearly with RealLevel rather than by a power: base 0.5 and
    /// per-level 0.1 at level 2 give ModifyVaule×0.7.
    /// </summary>
    [Header("ModifyValueMultipliers")]
    public float BaseModifyValueMultiplier;//基础附加值倍率
    public float ModifyValueMultiplierPerLevel;

    /// <summary>
    /// penetrateCnt and bounceCnt each shrink damage by a power of the caster's matching percent
    /// stat, and penetrateCnt can also raise crit rate.
    /// </summary>
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit targetUnit = targetDiaplay.GetUnitInstance();
        // A target killed earlier in the same chain still has a display, so liveness is checked
        // before any stat or buff work.
        if (targetUnit == null || !targetUnit.IsAlive)//防止伤害过程中目标死亡
        {
            return;
        }

        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        PlayerModel playerModel = this.GetModel<PlayerModel>();

        // Every later stat read in this hit uses this separate UnitStats, so temporary additions
        // below apply only to this hit.
        UnitStats casterTempStats = new UnitStats(caster.UnitStats);
        bool isPlayer = battleManageSystem.IsPlayerCharacterUnit(caster);

        // Local copies let passives add flags and sweep targets for this hit without changing the
        // serialized fields.
        ExtraAttackType extraAtk = ExtraAttackType;
        int sweepCnt = SweepCnt;
        if (isPlayer)//如果是玩家,添加总绷临时属性值
        {
            // Player-only temporary stats are written into the copy by reference, before base
            // damage and crit rate are read from it.
            battleManageSystem.AddAllTempStats(ref casterTempStats, skillInstance, targetUnit);

            // Ignite with IgniteExplode, or any hit on a target stunned for this skill with
            // HitStunTargetExplode, adds an explosion.
            if ((skillInstance.SkillID == SkillDB.Ignite && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteExplode))
                ||
                (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HitStunTargetExplode) && buffSystem.IsStunnedForCondition(targetUnit,skillInstance,isPlayer)))
            {
                extraAtk |= ExtraAttackType.Explode;
            }
            if (skillInstance.SkillType == SkillType.ClickAttack && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickSweep))
            {
                extraAtk |= ExtraAttackType.Sweep;
                // ClickSweep and SweepSup each add one sweep target, so a SweepCnt of 0 with both
                // gives 2 before the stat is added.
                sweepCnt++;
            }
            // BleedSplash adds splash to the Bleed skill only on a successful 25 roll.
            if(skillInstance.SkillID == SkillDB.Bleed && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedSplash) && this.GetUtility<Utility>().IsSuccessTrigger(25))
            {
                extraAtk |= ExtraAttackType.Splash;
            }
            // Normal attacks explode once the caster's ElementPattern buff reaches at least 100
            // layers.
            if (skillInstance.SkillType == SkillType.NormalAttack && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementPatternEnhance)&& caster.UnitBuffs.GetBuffLayer(BuffDB.ElementPattern) >= 100)
            {
                extraAtk |= ExtraAttackType.Explode;
            }
            // For Disease-tagged skills with PlagueDmgEnh50, every plague buff on the target gets
            // ChangeBuffModifyValue with ceil(last value×0.5): a last value of 7 passes 4.
            if (this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Disease)&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PlagueDmgEnh50))
            {
                for (int i = 0; i < targetUnit.UnitBuffs.ActiveBuffs.Count; i++)
                {
                    if (buffSystem.IsPlagueBuff(targetUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID))
                    {
                        var plagueBuff = targetUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;
                        plagueBuff.ChangeBuffModifyValue(Mathf.CeilToInt(plagueBuff.GetLastModifyValue()*0.5f));
                    }
                }
            }
            // BlazingSpear explodes while the caster has RageBuff.
            if (skillInstance.SkillID == SkillDB.BlazingSpear && caster.UnitBuffs.HasBuff(BuffDB.RageBuff))
            {
                extraAtk |= ExtraAttackType.Explode;
            }
        }


        // The SweepSup gem is not gated on the player, so any caster's skill with it sweeps.
        if (skillInstance.ContainsSupportGem(SupportGemDB.SweepSup))
        {
            extraAtk |= ExtraAttackType.Sweep;
            sweepCnt++;
        }

        // Base damage comes from the stat copy, so the temporary stats added above already count.
        SuperNumber tempDamageValue = GetBaseDamage(casterTempStats, skillInstance, isPlayer);

        //额外伤害，比如给目标施加异常状态增伤等
        float criticalRate = casterTempStats.GetStatsValue(StatsType.CriticalRate_Percent);
        // Each case adds GetAdditionalDamage only when its condition holds; a value without a case
        // adds nothing.
        if (HasAdditionalDmg)
        {
            switch (AdditionalDamageCondition)
            {
                case AdditionalCondition.TargetHasBuff:
                    // Layers the condition needs and, when IsCostBuffLayer is set, removes:
                    // current layers for All, 1 for Single, LayerCnt for Multi.
                    int targetDebuffLayer = GetCostBuffLayers(targetUnit);
                    // Passes when the target holds enough layers, or when the condition buff is
                    // StunBuff and the target counts as stunned; with Multi and LayerCnt 3, a
                    // target with 5 layers passes and the bonus is counted 3 times.
                    if (targetUnit.UnitBuffs.GetBuffLayer(BuffConditional.BuffID) >= targetDebuffLayer||(BuffConditional.BuffID==BuffDB.StunBuff&&buffSystem.IsStunnedForCondition(targetUnit,skillInstance,isPlayer)))
                    {
                        tempDamageValue += GetAdditionalDamage(casterTempStats, skillInstance, targetDebuffLayer);
                        if (BuffConditional.IsCostBuffLayer)
                        {
                            // The skill instance goes to RemoveBuffLayers only when the caster
                            // hits itself; otherwise null is passed.
                            buffSystem.RemoveBuffLayers(targetUnit, BuffConditional.BuffID, targetDebuffLayer, targetUnit == caster ? skillInstance : null);
                        }
                        criticalRate += ExtraCritChance;
                    }
                    break;
                case AdditionalCondition.CasterInjured:
                    if (caster.IsInjured())
                    {
                        tempDamageValue += GetAdditionalDamage(casterTempStats, skillInstance);
                    }
                    break;
                case AdditionalCondition.TargetInjured:
                    if (targetUnit.IsInjured())
                    {
                        tempDamageValue += GetAdditionalDamage(casterTempStats, skillInstance);
                    }
                    break;
                case AdditionalCondition.InSolo:
                    {
                        // Needs a player-character caster and the Solo condition active in
                        // PlayerModel.
                        if (battleManageSystem.IsPlayerCharacterUnit(caster) && playerModel.AddedConditionStats.Contains(StatsConditionType.Solo))
                        {
                            tempDamageValue += GetAdditionalDamage(casterTempStats, skillInstance);
                        }
                    }
                    break;
            }
        }

        // Types are built once here and the same set and array go to both the damage calculation
        // and the Damage record.
        HashSet<ElementDamageType> elementDamageTypes = GetElementDamageTypes(isPlayer, skillInstance);
        DamageType[] damageTypes = GetDamageTypes(isPlayer, skillInstance);
        //玩家元素循环被动
        if (isPlayer&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementCycle))
        {
            // ElementCycle replaces the set with the one the battle system returns.
            elementDamageTypes = battleManageSystem.ApplyElementCycle(elementDamageTypes);
        }
        // Support-gem multipliers run first, then the battle system's calculation, both on
        // tempDamageValue by reference.
        CalculateDamage(casterTempStats, skillInstance, ref tempDamageValue, isPlayer, elementDamageTypes, damageTypes);

        //计算最终暴击造成的额外伤害
        bool isCrit = false;
        // The flat +25 is added before the CritRateSup multiplier, so it is scaled too: 20 + 25 =
        // 45, times 1.4 = 63.
        if(skillInstance.SkillID==SkillDB.Bleed&&isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedCrit))
        {
            criticalRate += 25;
        }
        if(skillInstance.ContainsSupportGem(SupportGemDB.CritRateSup))
        {
            criticalRate *= 1.4f;
        }
        // LockCirt fixes the rate at 3; otherwise ProjPenCrit multiplies by 1.15 per penetration,
        // so 63 after 2 penetrations is about 83.3 and is rounded up to 84 for the roll.
        criticalRate = GetActualCriticalRate(criticalRate, isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LockCirt),
                isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjPenCrit) ? penetrateCnt : 0);
        // When the skill cannot crit, isCrit stays false and none of the crit passives below
        // apply.
        if (!CantCrit(isPlayer,skillInstance))
        {
            bool steadyCrit = isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SteadyCritical);
            // SteadyCritical swaps the plain percent roll for the battle system's own roll on the
            // same rate.
            isCrit = steadyCrit ? battleManageSystem.RollSteadyCritical(criticalRate) : this.GetUtility<Utility>().IsSuccessTrigger(Mathf.CeilToInt(criticalRate));
            //玩家被动雷暴二段暴击

            if(!isCrit&&targetUnit.UnitBuffs.HasBuff(BuffDB.ThunderBuff)&&isPlayer&&!steadyCrit&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderTwiceCrit))
            {
                // ThunderTwiceCrit gives a second plain roll against a target with ThunderBuff,
                // only when the first failed and SteadyCritical is off.
                isCrit = this.GetUtility<Utility>().IsSuccessTrigger(Mathf.CeilToInt(criticalRate));
            }

            // DiseaseCrit forces a crit on Disease-tagged skills whatever the rolls gave.
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DiseaseCrit) && this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Disease))
            {
                isCrit = true;
            }
        }

        // A crit with SmashSup casts a level-1 SmashStun on the target's position before this
        // hit's damage is settled.
        if(skillInstance.ContainsSupportGem(SupportGemDB.SmashSup)&&isCrit)
        {
            battleManageSystem.CastSkill(caster, targetUnit.BattlePosition, new SkillInstance(SkillDB.SmashStun,1, SkillType.ExtraSkill, skillInstance.IsAutoRelease));
        }

        // Normal attacks can be blocked; for a player-character target, BlockSkill extends this to
        // active skills and NoBlock, checked last, overrides both.
        bool canBlock = false;
        if(skillInstance.SkillType==SkillType.NormalAttack)
        {
            canBlock = true;
        }
        if(battleManageSystem.IsPlayerCharacterUnit(targetUnit))
        {
            if (skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockSkill))
            {
                canBlock = true;
            }

            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoBlock))
            {
                canBlock = false;
            }
        }

        bool isBlock = false;
        // Block and deflection roll against the target's live UnitStats, not the caster's copy.
        if (canBlock&&this.GetUtility<Utility>().IsSuccessTrigger(targetUnit.UnitStats.GetStatsValue(StatsType.BlockRate_Percent)))
        {
            isBlock = true;
        }

        bool isDeflected = false;
        // Every skill type except BuffEffect can be deflected, with no player check.
        if(skillInstance.SkillType!=SkillType.BuffEffect && this.GetUtility<Utility>().IsSuccessTrigger(targetUnit.UnitStats.GetStatsValue(StatsType.DeflectionRate_Percent)))
        {
            isDeflected = true;
        }

        if(penetrateCnt>0)
        {
            // Each penetration multiplies by the percent stat over 100: PenetrateDmg_Percent 80
            // with 2 penetrations gives 0.8² = 0.64.
            tempDamageValue *= Mathf.Pow(casterTempStats.GetStatsValue(StatsType.PenetrateDmg_Percent) * 0.01f, penetrateCnt);
        }
        if(bounceCnt>0)
        {
            // Bounces scale the same way: BounceDmg_Percent 50 with 3 bounces gives 0.125.
            tempDamageValue *= Mathf.Pow(casterTempStats.GetStatsValue(StatsType.BounceDmg_Percent) * 0.01f, bounceCnt);
        }

        // Crit, block and deflection are only recorded here; CalculateFinalDamage below applies
        // them.
        Damage damage = new Damage(elementDamageTypes, damageTypes, tempDamageValue, isCrit, isBlock, isDeflected);

        //玩家被动火焰为元素基础攻击附加火焰元素
        if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkAsFire))
        {
            if(skillInstance.SkillType==SkillType.NormalAttack && targetUnit.UnitBuffs.HasBuff(BuffDB.Ignite))
            {
                // The hero's basic attack takes the Fire tag when the unit it hits is ignited.
                damage.ElementDamageTypes.Add(ElementDamageType.Fire);
            }
        }
        //烈焰外壳技能,造成的伤害会被附加火焰元素
        if (targetUnit.UnitBuffs.HasBuff(BuffDB.FlameSkin))
        {
            // FlameSkin on the target adds Fire for every caster, not just the player.
            damage.ElementDamageTypes.Add(ElementDamageType.Fire);
        }

        //获取最终的伤害
        battleManageSystem.CalculateFinalDamage(caster, casterTempStats, targetUnit, skillInstance, ref damage,skillInstance.ExtraDmgMultiplier);


        // Settlement can kill the target, which is why later steps recheck IsAlive;
        // damage.DamageValue read below is the value after CalculateFinalDamage changed it by
        // reference.
        battleManageSystem.SettleUnitDamage(caster, targetUnit, skillInstance, damage,casterTempStats);//计算下一步伤害，包括死亡判定

        if (isBlock)
        {
            // A successful block fires the target's Block buff events with the caster as the other
            // unit.
            buffSystem.TriggerBuffEvent(targetUnit, caster, EventBuffTriggerType.Block);
            {
                var bsModel = this.GetModel<BattleStatsModel>();
                // A living blocker with Linzhenyidai strikes back with the main-hand skill at most
                // once per 0.5 seconds; the ready time lives in BattleStatsModel.
                if (targetUnit.IsAlive && targetUnit.UnitBuffs.HasBuff(BuffDB.Linzhenyidai) && Time.time>=bsModel.LinzhenyidaiReadyTime)
                {
                    bsModel.LinzhenyidaiReadyTime = Time.time + 0.5f;
                    battleManageSystem.CastSkill(targetUnit, caster.BattlePosition, this.GetSystem<SkillSystem>().GetMainHandSkillInstance());
                }
            }
        }

        if (targetUnit.UnitBuffs.HasBuff(BuffDB.RotPlague)&&skillInstance.SkillID==SkillDB.RotPlagueStrike)
        {
            // RotPlagueStrike on a target with RotPlague spreads it to a random unit around the
            // target; nothing happens if none is found.
            var target = battleManageSystem.GetRandomUnitFormRoundUnits(targetUnit.BattlePosition);
            if (target != null)
            {
                PeriodicBuffInstance rotPlague = targetUnit.UnitBuffs.GetBuffInstance(BuffDB.RotPlague) as PeriodicBuffInstance;
                // The spread is cast by the buff's own caster at the level of the skill that
                // applied it, not by the striker.
                battleManageSystem.CastSkill(rotPlague.Caster, target.BattlePosition, new SkillInstance(SkillDB.RotPlague,rotPlague.AddBuffSkill.Level,SkillType.BuffEffect,skillInstance.IsAutoRelease));
            }

        }
        //额外攻击
        if ((extraAtk & ExtraAttackType.Sweep) != 0)
        {
            // Sweep target count is the local sweepCnt plus the caster's SweepCnt stat.
            BattleUnit[] sweepTargets = battleManageSystem.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Sweep,sweepCnt+casterTempStats.GetStatsValue(StatsType.SweepCnt));
            // Sweep damage is settled damage times SweepDmg_Percent/100: 1000 at 40 gives 400 for
            // each target.
            SuperNumber sweepDmgMultiplier = damage.DamageValue * casterTempStats.GetStatsValue(StatsType.SweepDmg_Percent) * 0.01f;

            if (isPlayer&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoWasteSweep))
            {
                for (int i = 0; i < sweepTargets.Length; i++)
                {
                    if (sweepTargets[i] == null || sweepTargets[i].IsAlive == false)
                    {
                        // NoWasteSweep refills empty or dead slots with a random living enemy; the
                        // refill may still be null, so the loop below checks again.
                        sweepTargets[i] = battleManageSystem.GetRandomAliveEnemy();
                    }
                }
            }
            bool hasTarget = false;
            for (int i = 0; i < sweepTargets.Length; i++)
            {
                if (sweepTargets[i] != null && sweepTargets[i].IsAlive)
                {
                    // Each target gets the 2.5x on its own.
                    SuperNumber targetSweepDmg = sweepDmgMultiplier;
                    if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepDmgEnh150))
                    {
                       targetSweepDmg *= 2.5f;
                    }
                    // Each living target gets its own level-1 Sweep cast carrying the computed
                    // amount.
                    battleManageSystem.CastSkill(caster, sweepTargets[i].BattlePosition, new SkillInstance(SkillDB.Sweep, 1, SkillType.ExtraSkill,skillInstance.IsAutoRelease),targetSweepDmg);

                    hasTarget = true;
                }
            }
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoOtherSweep)&&!hasTarget)
            {
                // With NoOtherSweep and no valid sweep target, one sweep hits the original target
                // instead.
                battleManageSystem.CastSkill(caster, targetUnit.BattlePosition, new SkillInstance(SkillDB.Sweep, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), sweepDmgMultiplier);
            }
        }

        // Splash fires on the Splash flag, a click on a stunned unit, a crit splash (not for
        // Thorns) or ReleaseAnger with a positive ModifyVaule.
        if ((extraAtk & ExtraAttackType.Splash) != 0 || battleManageSystem.IsClickStunUnitSplash(caster,targetUnit, skillInstance) || (skillInstance.SkillID != SkillDB.Thorns && battleManageSystem.IsCritSplash(caster, damage)) || IsReleaseAngerSplash(skillInstance))
        {
            // Range is 1 plus the SplashRange stat, plus 1 for SplashSup: a stat of 1 with the gem
            // gives 3.
            int splashRange = 1 + casterTempStats.GetStatsValue(StatsType.SplashRange);
            if (skillInstance.ContainsSupportGem(SupportGemDB.SplashSup))
            {
                splashRange++;
            }
            BattleUnit[] splashTargets = battleManageSystem.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Splash, splashRange);
            // Splash damage is settled damage times SplashDmg_Percent/100, doubled by
            // DoubleStunSplashDmg while the target counts as stunned.
            SuperNumber splashDmgMultiplier = damage.DamageValue * casterTempStats.GetStatsValue(StatsType.SplashDmg_Percent) * 0.01f;
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleStunSplashDmg) && buffSystem.IsStunnedForCondition(targetUnit, skillInstance, isPlayer))
            {
                splashDmgMultiplier *= 2;
            }
            int splashID = SkillDB.Splash;
            if(isPlayer&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepDealIceMagDmg))
            {
                // SweepDealIceMagDmg swaps the skill each splash target receives.
                splashID = SkillDB.SweepDealIceMagDmg;
            }

            for (int i = 0; i < splashTargets.Length; i++)
            {
                if (splashTargets[i] != null && splashTargets[i].IsAlive)
                {
                    battleManageSystem.CastSkill(caster, splashTargets[i].BattlePosition, new SkillInstance(splashID,1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), splashDmgMultiplier);
                }
            }
        }

        if ((extraAtk & ExtraAttackType.Explode) != 0)
        {
            // Range is 1 plus the ExplodeRange stat, plus 1 for ExlodeRangeSup.
            int explodeRange = 1 + casterTempStats.GetStatsValue(StatsType.ExplodeRange);
            if(skillInstance.ContainsSupportGem(SupportGemDB.ExlodeRangeSup))
            {
                explodeRange++;
            }
            BattleUnit[] extraTargets = battleManageSystem.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Explode, explodeRange);
            SuperNumber explodeDmgMultiplier = damage.DamageValue * casterTempStats.GetStatsValue(StatsType.ExplodeDmg_Percent) * 0.01f;
            if(skillInstance.ContainsSupportGem(SupportGemDB.ShrapnelSup))
            {
                // ShrapnelSup doubles the explosion amount.
                explodeDmgMultiplier *= 2;
            }
            if(isPlayer&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExplodeDmgEnh50))
            {
                int explodeTargetCnt = 0;
                for (int i = 0; i < extraTargets.Length; i++)
                {
                    if (extraTargets[i] != null && extraTargets[i].IsAlive)
                    {
                        explodeTargetCnt++;
                    }
                }
                // ExplodeDmgEnh50 multiplies by 1.5 per living target: 3 targets give 3.375, or
                // 6.75 with ShrapnelSup.
                explodeDmgMultiplier *= Mathf.Pow(1.5f, explodeTargetCnt);
            }
            for (int i = 0; i < extraTargets.Length; i++)
            {
                if (extraTargets[i] != null && extraTargets[i].IsAlive)
                {
                    battleManageSystem.CastSkill(caster, extraTargets[i].BattlePosition, new SkillInstance(SkillDB.Explode,1,SkillType.ExtraSkill, skillInstance.IsAutoRelease), explodeDmgMultiplier);
                }
            }

            // Fired after all explosion casts, with the caster as owner and the main target as the
            // other unit.
            buffSystem.TriggerBuffEvent(caster, targetUnit,EventBuffTriggerType.ExplodeTarget);//可在伤害后产生对释放技能者的效果，如攻击层
        }

        //出血Buff（流血buff可以被减伤，所以流血buff里会单独算一个伤害）
        int bleedProb = BleedProb;

        // Normal attacks add the caster's BaseAtkBleedRate_Percent to the base chance; the flat
        // bonuses below stack on top.
        if(skillInstance.SkillType==SkillType.NormalAttack)
        {
            bleedProb += casterTempStats.GetStatsValue(StatsType.BaseAtkBleedRate_Percent);
        }

        if(skillInstance.ContainsSupportGem(SupportGemDB.BleedSup))
        {
            bleedProb += 50;
        }

        if(isPlayer&&skillInstance.SkillID==SkillDB.BloodBullet&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance))
        {
            bleedProb += 100;
        }
        // PetSkillBleed is not gated on the player caster; it applies to active skills cast by a
        // player pet.
        if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSkillBleed)&&caster.UnitType==BattleUnitType.PlayerPet&&skillInstance.SkillType==SkillType.ActiveSkill)
        {
            bleedProb += 100;
        }
        if(caster.UnitBuffs.HasBuff(BuffDB.BlademailThorn)&&skillInstance.SkillID==SkillDB.Thorns)
        {
            bleedProb += 25;
        }
        if(isPlayer && skillInstance.SkillID==SkillDB.Qiangtiaosifang&&caster.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff))
        {
            bleedProb += 50;
        }
        if(isPlayer&&skillInstance.SkillID==SkillDB.PiercingSpear&&targetUnit.UnitBuffs.HasBuff(BuffDB.CompleteArmorBreak))
        {
            bleedProb += 100;
        }

        // LaceratedWoundSup stops this step from applying bleed at all; otherwise the sum is
        // scaled and rounded up: 50 with BleedRate_Percent 20 gives 60.
        if (bleedProb>0&&!skillInstance.ContainsSupportGem(SupportGemDB.LaceratedWoundSup))
        {
            bleedProb = Mathf.CeilToInt(bleedProb *(1+ casterTempStats.GetStatsValue(StatsType.BleedRate_Percent) * 0.01f));
            if (this.GetUtility<Utility>().IsSuccessTrigger(bleedProb))
            {
                // Bleed strength is 0.6 × settled damage × BleedDmg_Percent/100: 1000 at 100 gives
                // 600, and MoreBleedDmg plus a crit with CritBleedDouble make it 2400.
                SuperNumber bleedBuffDamage = 0.6f* damage.DamageValue * casterTempStats.GetStatsValue(StatsType.BleedDmg_Percent) * 0.01f;
                if (isPlayer)
                {
                    if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreBleedDmg))
                    {
                        bleedBuffDamage *= 2;
                    }
                    if(skillInstance.SkillID!=SkillDB.Thorns&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritBleedDouble)&&isCrit)
                    {
                        bleedBuffDamage *= 2;
                    }
                }

                if (skillInstance.ContainsSupportGem(SupportGemDB.CompoundSup) && targetUnit.UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                {
                    bleedBuffDamage *= 1.2f;
                }

                if(skillInstance.ContainsSupportGem(SupportGemDB.AbuseSup))
                {
                    bleedBuffDamage *= 2;
                }

                // The bleed amount is rounded up to an int and stored on the buff as its modified
                // value.
                buffSystem.AddBuff(caster, targetUnit, BuffDB.BleedBuff, buffmodifiedValue: bleedBuffDamage.CeilToInt());
            }
        }
    }
    /// <summary>
    /// Null type arguments are rebuilt through GetElementDamageTypes and GetDamageTypes; gem
    /// multipliers always run before the battle system's calculation.
    /// </summary>
    public void CalculateDamage(UnitStats casterStats, SkillInstance skillInstance, ref SuperNumber damageValue, bool isPlayer,HashSet<ElementDamageType> elementDamageTypes = null, DamageType[] damageTypes = null)
    {
        CalculateSupportGemEffect(skillInstance, ref damageValue);
        this.GetSystem<BattleManageSystem>().CalculateDamage(casterStats, skillInstance, elementDamageTypes == null ? GetElementDamageTypes(isPlayer, skillInstance) : elementDamageTypes, ref damageValue, isPlayer, damageTypes ?? GetDamageTypes(isPlayer, skillInstance));
    }

    /// <summary>
    /// Sums a level-grown flat part, a scaled caster stat and a ModifyVaule part: BaseDamage 100,
    /// stat 200 with multipliers 1.0 and 0.2, ModifyVaule 0, level 1 gives 100 + 200×1.2 = 340.
    /// </summary>
    public SuperNumber GetBaseDamage(UnitStats casterStats, SkillInstance skillInstance, bool isPlayer = false)
    {


        var baseDamageValue = (SuperNumber)(BaseDamage * Mathf.Pow(1.2f, skillInstance.RealLevel - 1))
            + GetUnitStats(casterStats) * (BaseAttackPowerMultiplier + AttackPowerMultiplierPerLevel * Mathf.Pow(1.15f, skillInstance.RealLevel - 1))
            + skillInstance.ModifyVaule * (BaseModifyValueMultiplier + skillInstance.RealLevel * ModifyValueMultiplierPerLevel);

        // SkillThorns adds the raw Thorns stat on top, unscaled by level.
        if (isPlayer && this.GetModel<PlayerModel>().PlayerStats.SpecialEffects.Contains(SpecialEffectType.SkillThorns))
        {

            baseDamageValue += casterStats.GetStatsValue(StatsType.Thorns);
        }

        if (skillInstance.SkillID == SkillDB.LifeFireSrike)
        {
            // The regen stat is stored ten times over, so 250 adds 25.
            baseDamageValue += casterStats.GetStatsValue(StatsType.HPRegenPerSec_TenTimes) / 10f;
        }

        return baseDamageValue;
    }

    /// <summary>
    /// Same level growth as the base damage but with no ModifyVaule part, multiplied by layer;
    /// returns 0 when HasAdditionalDmg is off.
    /// </summary>
    public SuperNumber GetAdditionalDamage(UnitStats casterStats, SkillInstance skillInstance, int layer = 1)
    {
        if (!HasAdditionalDmg)
        {
            return 0;
        }
        var layerAdditionalDmg = ((SuperNumber)(AddiBaseDmg * Mathf.Pow(1.2f, skillInstance.RealLevel - 1))
            + GetUnitStats(casterStats) * (AddiAPMultiplier + AddiAPMultiplierPerLevel * Mathf.Pow(1.15f, skillInstance.RealLevel - 1)));
        return layerAdditionalDmg* layer;
    }

    /// <summary>
    /// Reads the stat named by DmgStatsType from the given stats; the three resource stats use
    /// GetResourceStatsValue.
    /// </summary>
    public SuperNumber GetUnitStats(UnitStats casterStats)
    {
        SuperNumber ap;
        if (DmgStatsType==StatsType.MaxHP||DmgStatsType== StatsType.MaxMP||DmgStatsType== StatsType.MaxShield)
        {
            ap = casterStats.GetResourceStatsValue(DmgStatsType);
        }
        else
        {
            ap = casterStats.GetStatsValue(DmgStatsType);
        }
            
        return ap;
    }

    /// <summary>
    /// Multipliers compound in this order: SplashSup with SweepSup gives 0.8 × 0.9 = 0.72 of the
    /// damage.
    /// </summary>
    public void CalculateSupportGemEffect(SkillInstance skillInstance, ref SuperNumber damageValue)
    {
        if (skillInstance.ContainsSupportGem(SupportGemDB.ExpandSup))
        {
            damageValue *= 0.75f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.StrongProjectileSup))
        {
            damageValue *= 1.2f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.SharpProjectileSup))
        {
            damageValue *= 1.3f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.ReduceArmorSup))
        {
            damageValue *= 0.9f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.SplashSup))
        {
            damageValue *= 0.8f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.ExlodeRangeSup))
        {
            damageValue *= 0.6f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.RepeatAtkSup))
        {
            damageValue *= 0.4f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.FocusSup))
        {
            damageValue *= 1.3f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.MoreIgniteDmgSup))
        {
            damageValue *= 0.4f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.BounceSup))
        {
            damageValue *= 0.75f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.HeavyStrikeSup))
        {
            damageValue *= 1.5f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.CritRateSup))
        {
            damageValue *= 0.85f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.EleForceSup))
        {
            damageValue *= 1.3f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.SweepSup))
        {
            damageValue *= 0.9f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.AbuseSup))
        {
            damageValue *= 0.85f;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.ShrapnelSup))
        {
            damageValue *= 0.9f;
        }

    }


    /// <summary>
    /// Order matters: OathbreakerConversion sees Thunder added by ThunderThorns, RemovePhyEle
    /// clears every element added so far, and the final Ignite rule replaces the set with Chaos
    /// alone.
    /// </summary>
    public HashSet<ElementDamageType> GetElementDamageTypes(bool isCasterPlayer, SkillInstance skillInstance)
    {
        var playerModel = this.GetModel<PlayerModel>();
        HashSet<ElementDamageType> elementDamageTypes = new HashSet<ElementDamageType>(ElementalTypes);

        if (isCasterPlayer)
        {
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AddFireDmg))
            {
                elementDamageTypes.Add(ElementDamageType.Fire);
            }
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick) && skillInstance.SkillType == SkillType.ClickAttack)
            {
                elementDamageTypes.Add(ElementDamageType.Dark);
            }
            if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderThorns)&&skillInstance.SkillID==SkillDB.Thorns)
            {
                elementDamageTypes.Add(ElementDamageType.Thunder);
            }
            if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion)&&elementDamageTypes.Contains(ElementDamageType.Thunder))
            {
                elementDamageTypes.Add(ElementDamageType.Dark);
            }
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosClick) && skillInstance.SkillType == SkillType.ClickAttack)
            {
                elementDamageTypes.Add(ElementDamageType.Chaos);
            }
            if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosBleed)&&skillInstance.SkillID==SkillDB.Bleed)
            {
                elementDamageTypes.Add(ElementDamageType.Chaos);
            }
            if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkChaos)&&skillInstance.SkillType==SkillType.NormalAttack)
            {
                elementDamageTypes.Add(ElementDamageType.Chaos);
            }
            if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RemovePhyEle)&&GetDamageTypes(isCasterPlayer,skillInstance).Contains(DamageType.Physical))
            {
                elementDamageTypes.Clear();
            }
            if(skillInstance.SkillID==SkillDB.Ignite&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonIgniteAsPlayer)&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos))
            {
                elementDamageTypes.Clear();
                elementDamageTypes.Add(ElementDamageType.Chaos);
            }
        }

        return elementDamageTypes;
    }

    /// <summary>
    /// Returns the layer count for BuffConditional's LayerType, and 0 for any type without a case.
    /// </summary>
    public int GetCostBuffLayers(BattleUnit buffOwner)
    {
        int targetDebuffLayer = 0;
        switch (BuffConditional.LayerType)
        {
            case LayerType.All:
                targetDebuffLayer = buffOwner.UnitBuffs.GetBuffLayer(BuffConditional.BuffID);
                break;
            case LayerType.Single:
                targetDebuffLayer = 1;
                break;
            case LayerType.Multi:
                targetDebuffLayer = BuffConditional.LayerCnt;
                break;
        }

        return targetDebuffLayer;
    }

    /// <summary>
    /// ReleaseAnger splashes only when its ModifyVaule is above zero.
    /// </summary>
    public bool IsReleaseAngerSplash(SkillInstance skillInstance)
    {
        return skillInstance.SkillID == SkillDB.ReleaseAnger && skillInstance.ModifyVaule > 0;
    }

    /// <summary>
    /// Duplicates in the configured array collapse through the set; non-player casters get the
    /// configured types with no passives.
    /// </summary>
    public DamageType[] GetDamageTypes(bool isPlayer,SkillInstance skillInstance)
    {
        HashSet<DamageType> damageTypes = new HashSet<DamageType>(DamageTypes);
        if(!isPlayer)
        {
            return damageTypes.ToArray();
        }
        PlayerModel playerModel = this.GetModel<PlayerModel>();

        // PhyMagicClick makes clicks both Physical and Magical.
        if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhyMagicClick)&&skillInstance.SkillType==SkillType.ClickAttack)
        {
            damageTypes.Add(DamageType.Magical);
            damageTypes.Add(DamageType.Physical);
        }

        // This rolls a 10% chance on every call, so a hit rolls once and hands the same types to
        // its damage calculation and its Damage record.
        if(playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhysicAsMagic)&&!damageTypes.Contains(DamageType.Magical)&&this.GetUtility<Utility>().IsSuccessTrigger(10))
        {
            damageTypes.Add(DamageType.Magical);
        }

        return damageTypes.ToArray();
    }

    /// <summary>
    /// Locked rate is a flat 3; otherwise 1.15 per penetration, with negative counts treated as 0:
    /// 40 with 1 penetration gives 46.
    /// </summary>
    public static float GetActualCriticalRate(float criticalRate, bool locked, int penetrateCount)
    {
        return !locked ? criticalRate * Mathf.Pow(1.15f, Mathf.Max(0, penetrateCount)) : 3;
    }

    /// <summary>
    /// Non-player casters keep the serialized flag; for the player each matching special effect can
    /// only clear it, never set it.
    /// </summary>
    public bool CantCrit(bool isPlayer, SkillInstance skillInstance)
    {
        bool cantCirt = CantCirt;
        if (!isPlayer)
        {
            return cantCirt;
        }
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        if (skillInstance.SkillType == SkillType.ClickAttack && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickCanCrit))
        {
            cantCirt = false;
        }

        if(skillInstance.SkillID==SkillDB.Poison && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonCanCrit))
        {
            cantCirt = false;
        }

        if(skillInstance.SkillID==SkillDB.Bleed && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedCrit))
        {
            cantCirt = false;
        }

        if(skillInstance.SkillID==SkillDB.Thorns&&playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical))
        {
            cantCirt = false;
        }

        return cantCirt;
    }
}
