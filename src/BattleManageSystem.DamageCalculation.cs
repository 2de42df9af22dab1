/*
 * Works out how much damage a skill hit deals, in two separate stages. CalculateDamage scales a
 * raw SuperNumber by the caster's percent stats, support gems, player special effects and
 * per-element bonuses. CalculateDmgReduction scales a Damage record by the target's armor, element
 * resistances, ignore chances and block. Both stages read player-wide special effects from
 * _PlayerModel and counters from _BattleStatsModel, and both use GetElementDmpMultplier, so the
 * Thunder/Dark blend of the oathbreaker effect is weighted by the same caster numbers on each
 * side. Steady criticals and element cycling keep their progress in _BattleStatsModel between
 * calls, through static cores that take the counter by ref.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

public partial class BattleManageSystem : AbstractSystem
{

    // 自此， 这里只负责处理那些对目标的伤害乘算
    // 目标比率
    // 1. 护盾抵挡后的伤害   => BlockComponent 获得护盾抵挡的伤害就行

    /// <summary>
    /// 伤害类型只有运作时类型，一个方法就可以算完
    /// 暴击计算单独算
    /// </summary>
    /// <param name="target"></param>
    /// <param name="damage"></param>
    public void CalculateDmgReduction(BattleUnit target, SkillInstance skill, ref Damage damage, BattleUnit caster = null, UnitStats casterStats = null)
    {
        // Every reduction factor below is multiplied into this single value, and DamageValue is
        // scaled only once near the end. Because of that, a zero from any branch (an ignore roll
        // or a zero Oathbreaker weight) wipes the whole hit before block is measured.
        float dmgMultiplier = 1;

        // 计算防御（含暴击穿透警戒者）
        int armor = target.UnitStats.GetStatsValue(StatsType.Armor);
        // Thorns partly bypasses armor through the caster's stat. For example, armor 200 with
        // ThornsIgnoreArmor_Percent 40 gives RoundToInt(200 * 0.6) = 120. The crit doubling below
        // then works on this reduced armor.
        if (skill.SkillID == SkillDB.Thorns && caster != null)
            armor = Mathf.RoundToInt(armor * (1 - caster.UnitStats.GetStatsValue(StatsType.ThornsIgnoreArmor_Percent) * 0.01f));
     

        // 如果是Projectile
        if (this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Projectile))
            dmgMultiplier *= 1 - target.UnitStats.GetStatsValue(StatsType.TakeLessProjectDmg_Percent) * 0.01f;


        // 警戒者 - 遭受暴击时，护甲提升100% => 小电击直接忽略
        if (IsPlayerCharacterUnit(target) && damage.IsCritical)
        {
            // The doubled armor feeds only the physical multiplier and the magical
            // BulwarkSteelFaith bonus computed further down. It does not change the DamageTaken or
            // element factors.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExtraArmorToCrit))
                armor *= 2;
        }


        // 忍魂者 - 受到物理伤害减少75%
        if (IsPlayerCharacterUnit(target))
        {
            // Physical-typed hits on the player unit keep a quarter of their damage, so 400
            // becomes 100 before the other factors apply.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FewPhyDmg))
            {
                if (damage.DamageTypes.Contains(DamageType.Physical))
                    dmgMultiplier *= .25f;
            }
        }

        // 巡游者 - 每召唤1个单位就会使全体小队成员的伤害-减免
        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumDmgRed))
            {
                // Each unit in PlayerSummonedUnitAmount takes off 3 percentage points. For
                // example, 5 summons give 1 - 0.15 = 0.85.
                dmgMultiplier *= 1 - _BattleStatsModel.PlayerSummonedUnitAmount * 0.03f;
            }
        }


        // 云游医者
        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessHpMoreDmgRed))
            {
                // The reduction follows the share of max HP that is missing, times 0.3, so it is 0
                // at full health and grows as CurHp falls.
                dmgMultiplier *= 1 - ((target.UnitStats.MaxHP - target.CurHp) / target.UnitStats.MaxHP * 0.3f).ToFloat();
            }
        }

        // 点燃分支
        if (skill.SkillID == SkillDB.Ignite)
        {
            // IgniteDmgReduction_Percent works as a straight percentage cut. A value of 40 gives
            // (100 - 40) * 0.01 = 0.6.
            dmgMultiplier *= (100 - target.UnitStats.GetStatsValue(StatsType.IgniteDmgReduction_Percent)) * 0.01f;
        }




        // 计算各元素伤害
        bool isPlayerCaster = caster != null && IsPlayerCharacterUnit(caster);
        // This needs a player caster whose effects include OathbreakerConversion but not
        // AllDmgToChaos, and a hit that carries both Thunder and Dark. It mirrors the same flag in
        // CalculateDamage, so both stages treat the pair as one blended element.
        bool useOathbreakerConversion = isPlayerCaster
                                        && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion)
                                        && !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos)
                                        && damage.ElementDamageTypes.Contains(ElementDamageType.Thunder)
                                        && damage.ElementDamageTypes.Contains(ElementDamageType.Dark);

        if (useOathbreakerConversion)
        {
            // On this side the caster's Thunder and Dark bonuses are used only as weights for
            // averaging the target's two resistances. They do not amplify the damage here.
            float thunderMultplier = GetElementDmpMultplier(ElementDamageType.Thunder, casterStats);
            float darkMultplier = GetElementDmpMultplier(ElementDamageType.Dark, casterStats);
            float totalMultplier = thunderMultplier + darkMultplier;
            // true is passed because useOathbreakerConversion already requires a player caster,
            // which lets ExcessResistPenetration apply to both resistances.
            float thunderReduction = GetElementRedMultiplier(ElementDamageType.Thunder, casterStats, target, true);
            float darkReduction = GetElementRedMultiplier(ElementDamageType.Dark, casterStats, target, true);

            // This is a weighted mean. Thunder weight 1.5 and Dark weight 0.5, with reductions 0.8
            // and 0.6, give (1.2 + 0.3) / 2.0 = 0.75. If both weights sum to 0 or less, the hit is
            // zeroed.
            dmgMultiplier *= totalMultplier > 0f ? (thunderMultplier * thunderReduction + darkMultplier * darkReduction) / totalMultplier : 0f;
        }
            

        // Each element type on the hit multiplies in its own resistance factor, so a Fire+Ice hit
        // against 0.8 and 0.5 keeps 0.4. Types not handled by GetElementRedMultiplier contribute
        // 1.
        foreach (var elementType in damage.ElementDamageTypes)
        {
            // Thunder and Dark were already folded into the weighted mean above, and applying them
            // again would count them twice.
            if (useOathbreakerConversion && (elementType == ElementDamageType.Thunder || elementType == ElementDamageType.Dark))
                continue;

            dmgMultiplier *= GetElementRedMultiplier(elementType, casterStats, target, isPlayerCaster);
        }


        // 总防减伤计算
        if (damage.IsDeflect)
            dmgMultiplier *= (100 - target.UnitStats.GetStatsValue(StatsType.DeflectionDmg_Percent)) * 0.01f;

        // DamageTaken_Percent is an offset on 1, so 20 amplifies by 1.2 and -30 softens to 0.7.
        dmgMultiplier *= 1 + target.UnitStats.GetStatsValue(StatsType.DamageTaken_Percent) * 0.01f;

        // 最终伤害
        bool isPhysical = damage.DamageTypes.Contains(DamageType.Physical);
        bool isMagical = damage.DamageTypes.Contains(DamageType.Magical);
        // This flag comes from the caster side and requires a player caster.
        bool weakestTargetDefense = caster != null && IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.WeakestTargetDefense);
        // This flag comes from the target side and requires the target to be the player unit.
        bool strongestSelfDefense = IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.StrongestSelfDefense);
        // The special path applies only to hits typed physical or magical, and it replaces the
        // separate physical and magical handling below with a single factor.
        bool useStrongestWeakestSpecial = (isPhysical || isMagical) && (weakestTargetDefense || strongestSelfDefense);

        // Both multipliers are computed on every call, even when only one type ends up being used.
        float physicalMultiplier = GetPhysicalDamageMultiplier(target, armor);
        float magicalMultiplier = GetMagicalDamageMultiplier(target, armor);
        if (useStrongestWeakestSpecial)
        {
            // The lower (better for the defender) multiplier is chosen only when the target has
            // StrongestSelfDefense and the caster lacks WeakestTargetDefense. If both are present,
            // the caster's effect wins and the higher multiplier is used.
            bool takeBettertDefendMultiplier = !weakestTargetDefense && strongestSelfDefense;

            // The ignore chance is taken from whichever defense will be applied. When the lower
            // multiplier is used, physical is picked if physical <= magical. Otherwise physical is
            // picked if physical >= magical. Ties go to physical.
            StatsType ignorType = (takeBettertDefendMultiplier ? 
                    physicalMultiplier <= magicalMultiplier : 
                    physicalMultiplier >= magicalMultiplier) ? StatsType.IgnorePhyDmg_Percent : StatsType.IgnoreMagDmg_Percent;
            // If the Utility check on the chosen ignore stat succeeds, the whole hit is nullified
            // instead of being scaled.
            if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(ignorType), 0, 100))
            {
                dmgMultiplier = 0f;
            }
            else
            {
                // A hit typed both physical and magical gets only this one factor on the special
                // path, not both.
                dmgMultiplier *= SelectUnifiedDamageMultiplier(physicalMultiplier, magicalMultiplier, takeBettertDefendMultiplier);
            }
        }
        else
        {
            // On the normal path, a hit typed both physical and magical goes through both checks
            // and both multipliers. A success on either ignore check leaves the total at zero.
            if (isPhysical)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(StatsType.IgnorePhyDmg_Percent), 0, 100))
                {
                    // Setting the total to zero discards every factor gathered so far, and the
                    // later multiplications keep it at zero.
                    dmgMultiplier = 0f;
                }
                else
                {
                    dmgMultiplier *= physicalMultiplier;
                }

            }

            // This check runs independently of the physical one above, so magical damage makes its
            // own ignore check even when the physical check has already zeroed the hit.
            if (isMagical)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(StatsType.IgnoreMagDmg_Percent), 0, 100))
                {
                    dmgMultiplier = 0f;
                }
                else
                {
                    dmgMultiplier *= magicalMultiplier;
                }


            }

        }




        // All factors land here in one step, and block is measured afterwards on the
        // already-reduced value.
        damage.DamageValue *= dmgMultiplier;
        // The target's block percent is capped at 75 plus ExtraMaxBlockRate_Percent. For example,
        // 90 with an extra 5 is capped to 80, and ApplyScepterBlockMeasurement limits the fraction
        // again to 0..1.
        ApplyScepterBlockMeasurement(ref damage, Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.BlockDmgReduction_Percent), 0, (75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxBlockRate_Percent))));

    }

    /// <summary>
    /// BlockPreventedDamage is always overwritten: it becomes 0 unless the hit is blocked and still
    /// positive. For example, 200 damage at 40% records 80 prevented and leaves 120.
    /// </summary>
    public static void ApplyScepterBlockMeasurement(ref Damage damage, float reductionPercent)
    {
        // “约定之手杖”被考量：实际损伤减为 (100 - 格挡减伤%)/100
        damage.BlockPreventedDamage = damage.IsBlocked && damage.DamageValue > 0
            ? damage.DamageValue * Mathf.Clamp01(reductionPercent * 0.01f)
            : 0;
        // The subtraction always runs. When nothing was blocked it subtracts the 0 set just above.
        damage.DamageValue -= damage.BlockPreventedDamage;

    }

    /// <summary>
    /// This is a pure predicate with no state. The null checks come first so that the later member
    /// accesses short-circuit safely when caster, target, skill or config is missing.
    /// </summary>
    public static bool IsScepterDirectHit(BattleUnit caster, BattleUnit target, SkillInstance skill, SkillConfigSO config)
    {
        // A direct hit needs a living Player caster aiming at a unit on the other DisplayType side
        // with a non-buff skill. Thorns, ThunderJudgment and Consistent-tagged skills never count.
        return caster != null
            && caster.IsAlive
            && caster.UnitType == BattleUnitType.Player
            && target != null
            && target.BattlePosition.DisplayType != caster.BattlePosition.DisplayType
            && skill != null
            && config != null
            && skill.SkillType != SkillType.BuffEffect
            && skill.SkillID != SkillDB.Thorns
            && skill.SkillID != SkillDB.ThunderJudgment
            && !config.Tags.Contains(SkillTag.Consistent);
    }

    /// <summary>
    /// 暴击伤害在技能调用时计算
    /// </summary>
    /// <param name="target"></param>
    /// <param name="armor"></param>
    /// <returns></returns>
    private float GetPhysicalDamageMultiplier(BattleUnit target, int armor)
    {
        // The result is armor mitigation times the percentage cut. A defence rate of 0.4 with
        // PhysicalDmgReduction_Percent 20 gives (1 - 0.4) * 0.8 = 0.48.
        float enhance = target.UnitStats.GetStatsValue(StatsType.PhysicalDmgReduction_Percent);

        // 固若金汤
        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkImmovable))
            {
                // The extra 15 points apply once the BulwarkWall buff has at least 5 layers. Extra
                // layers add nothing more.
                if (target.UnitBuffs.GetBuffLayer(BuffDB.BulwarkWall) >= 5)
                {
                    enhance += 15f;
                }

            }
        }

        // 物理防御减值
        return (1 - CalculateCurrentDefenceRate(armor, target.Level)) * (100 - enhance) * 0.01f;
    }


    /// <summary>
    /// Armor is passed in only for the BulwarkSteelFaith bonus. Otherwise magical mitigation
    /// depends only on MagicDmgReduction_Percent, so 25 gives 0.75.
    /// </summary>
    private float GetMagicalDamageMultiplier(BattleUnit target, int armor)
    {
        // 看起来应该是永久减值
        float enhance = target.UnitStats.GetStatsValue(StatsType.MagicDmgReduction_Percent);
        // 坚韧信念：额外/1格挡 => 按當前格數取得額外减值
        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkSteelFaith))
            {            
                // The current defence rate becomes extra magic reduction at 30 points per full
                // rate. A rate of 0.5 adds 15 points.
                enhance += CalculateCurrentDefenceRate(armor, target.Level) * 30f;

            }
        }

        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkImmovable))
            {
                // This is the same BulwarkWall bonus as on the physical side, so a player with 5
                // or more layers gets 15 points on both multipliers.
                if (target.UnitBuffs.GetBuffLayer(BuffDB.BulwarkWall) >= 5)
                {
                    enhance += 15f;
                }

            }
        }


        // 魔法防御减值
        return 1 - enhance * 0.01f;
    }

    /// <summary>
    /// Multipliers are fractions of damage kept, so Min favours the defender and Max favours the
    /// attacker. For 0.48 and 0.75, passing true returns 0.48.
    /// </summary>
    public static float SelectUnifiedDamageMultiplier(float physicalMultiplier, float magicalMultiplier, bool useHigherReduction)
    {
        if (!useHigherReduction)
            return Mathf.Max(physicalMultiplier, magicalMultiplier);

        return Mathf.Min(physicalMultiplier, magicalMultiplier);
    }

    /// <summary>
    /// 伤害加成计算
    /// </summary>
    public void CalculateDamage(UnitStats casterStats, SkillInstance skill, HashSet<ElementDamageType> elementalTypes, ref SuperNumber damage, bool isPlayerUnit, DamageType[] damageTypes)
    {
        // enhance collects additive percent offsets around a base of 100. Stats named like
        // BaseAtkDmg_Percent are stored around 100 and added as (value - 100), while the
        // *Enhance_Percent stats are added raw. A normal physical attack with BaseAtkDmg 120 and
        // PhysicalDmg 130 ends at enhance 150, and the final step multiplies damage by 1.5 *
        // AllDamage_Percent/100 * dmgMultiplier.
        int enhance = 100;
        // dmgMultiplier gathers the separate multiplicative factors: gems, special effects and
        // element bonuses.
        float dmgMultiplier = 1f;
        // 按技能类型乘算
        if (skill.SkillType == SkillType.NormalAttack)
        {
            enhance += casterStats.GetStatsValue(StatsType.BaseAtkDmg_Percent) - 100;
        }
        SkillConfigSO config = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);

        // 点击加成
        if (config.Tags.Contains(SkillTag.Click) || (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickEffectProj) && config.IsProjectile && !config.Tags.Contains(SkillTag.Click)))
        {
            // The flat ExtraClickAtk is added before any scaling, so the final multiplication
            // enlarges it too.
            damage += casterStats.GetStatsValue(StatsType.ExtraClickAtk);
            enhance += casterStats.GetStatsValue(StatsType.ClickDmg_Percent) - 100;
            if (isPlayerUnit)
            {
                // 黑魔江豚 - 点击额外加成
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick))
                    enhance += casterStats.GetStatsValue(StatsType.DarkEffectEnhance_Percent);
            }
        }

        // 法术伤害加成
        if (skill.SkillType == SkillType.ActiveSkill)
        {
            enhance += casterStats.GetStatsValue(StatsType.CastAtkDmg_Percent) - 100;
        }

        // 饰品
        if (skill.SkillType == SkillType.TrinketSkill)
        {
            enhance += casterStats.GetStatsValue(StatsType.TrinketEffectEnhance_Percent);
        }




        // 物理加成
        if (damageTypes.Contains(DamageType.Physical))
        {
            enhance += casterStats.GetStatsValue(StatsType.PhysicalDmg_Percent) - 100;
        }

        // 魔法加成
        if (damageTypes.Contains(DamageType.Magical))
        {
            enhance += casterStats.GetStatsValue(StatsType.MagicDmg_Percent) - 100;
        }

        // 范围加成
        if (config.Tags.Contains(SkillTag.AreaOfEffect))
        {
            enhance += casterStats.GetStatsValue(StatsType.RangeDmg_Percent) - 100;
        }

        // 持续加成
        if (config.Tags.Contains(SkillTag.Consistent))
        {
            enhance += casterStats.GetStatsValue(StatsType.ConsistentEnhance_Percent);
        }

        // 投掷加成
        if (config.Tags.Contains(SkillTag.Projectile))
        {
            enhance += casterStats.GetStatsValue(StatsType.ProjectileDmg_Percent) - 100;
        }

        // 地形伤害加成
        if (config.Tags.Contains(SkillTag.Terrian))
        {
            enhance += casterStats.GetStatsValue(StatsType.TerrainDmg_Percent) - 100;
        }
        // 精通加成
        // 火精通
        if (skill.SkillID == SkillDB.FirePower)
        {
            enhance += casterStats.GetStatsValue(StatsType.FireEffectEnhance_Percent);
        }

        //  冰精通
        if (skill.SkillID == SkillDB.IcePower)
        {
            enhance += casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent);
        }

        // 雷精通
        if (skill.SkillID == SkillDB.ThunderPower)
        {
            enhance += casterStats.GetStatsValue(StatsType.ThunderEffectEnhance_Percent);
        }

        // 武士道
        if (skill.ContainsSupportGem(SupportGemDB.BushidoSup))
        {
            // Bushido gives 1.3x, but any Fire, Ice, Thunder or Chaos element cancels the hit
            // completely. Dark and untyped hits keep the bonus.
            dmgMultiplier *= 1.3f;
            if (elementalTypes.Contains(ElementDamageType.Fire) || elementalTypes.Contains(ElementDamageType.Ice) || elementalTypes.Contains(ElementDamageType.Thunder) || elementalTypes.Contains(ElementDamageType.Chaos))
                dmgMultiplier = 0f;

        }





        if (isPlayerUnit)
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoEquipSkillDmg))
                dmgMultiplier *= 1 + 0.15f * this.GetSystem<SkillSystem>().GetUnEquipedSkillSlotCount();

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjectileSpdDmg))
            {
                if (config.Tags.Contains(SkillTag.Projectile))
                {
                    // 投掷物速度
                    float multi = Mathf.Clamp(_PlayerModel.PlayerStats.GetStatsValue(StatsType.ProjectileSpeed_Percent) * 0.01f, 0.01f, 100f);

                    // 投掷强度
                    if (skill.ContainsSupportGem(SupportGemDB.StrongProjectileSup))
                        multi *= 0.8f;

                    // 弹射
                    if (skill.ContainsSupportGem(SupportGemDB.SharpProjectileSup))
                        multi *= 1.3f;

                    // Any distance from 1 raises damage in either direction. A speed factor of 1.5
                    // and one of 0.5 both give 1.5, and a factor of exactly 1 gives 1.
                    dmgMultiplier *= 1 + Mathf.Abs(multi - 1);

                }

            }

            // 斯巴达之魂
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SpartanSoul))
            {
                // Each enemy in CurrentEnemyAmount adds 3%, so 4 enemies give 1.12.
                dmgMultiplier *= (1 + _BattleStatsModel.CurrentEnemyAmount * 0.03f);
            }

            // 因地制宜
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LowestStatsDmg))
            {
                int lowestStats = Mathf.Min(casterStats.GetStatsValue(StatsType.Strength), casterStats.GetStatsValue(StatsType.Dexterity), casterStats.GetStatsValue(StatsType.Intelligence));
                // The integer division counts only full steps of 10 points, 1% each. A lowest stat
                // of 57 gives 57 / 10 = 5, so 1.05.
                dmgMultiplier *= 1 + (lowestStats / 10) * 0.01f;
            }

            // 真我
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NonConsistLowDmg))
            {
                // Every non-Consistent skill keeps 70% while this effect is held.
                if (!config.Tags.Contains(SkillTag.Consistent))
                    dmgMultiplier *= 0.7f;
            }

            // 全巢
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BastAtkRandom))
            {
                if (skill.SkillType == SkillType.NormalAttack)
                    dmgMultiplier *= Random.Range(0.01f, 2.5f);

            }
        }

        // 破誓雷王：雷暗共演时忽略主属性选项，由 Thunder 与 Dark 按当前比例折中。
        bool useOathbreakerConversion = isPlayerUnit
                                        && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion)
                                        && !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos)
                                        && elementalTypes.Contains(ElementDamageType.Thunder)
                                        && elementalTypes.Contains(ElementDamageType.Dark);

        // With FireToIce, Ice absorbs the Fire bonus and Fire-typed hits are cancelled entirely.
        bool fireToIceCaster = isPlayerUnit && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce);

        // 倒反天罡：无混沌或火冰转换时伤害清零。
        if (isPlayerUnit)
        {
            // Both conditions end in zero damage, so the function returns before the element loops
            // and the final multiplication.
            bool allDamageLostNonChaos = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos) && !elementalTypes.Contains(ElementDamageType.Chaos);
            bool fireBlockedByFireToIce = fireToIceCaster && elementalTypes.Contains(ElementDamageType.Fire);
            if (allDamageLostNonChaos || fireBlockedByFireToIce)
            {
                // Because of the early return, damage is set to 0 outright instead of going
                // through the enhance scaling.
                damage = 0;
                return;
            }
        }


        // && binds tighter than ||. Since useOathbreakerConversion already requires isPlayerUnit,
        // this branch is entered only for the player unit that holds one of the conversion
        // effects.
        if (isPlayerUnit && IsContainsSpecialEffect() || useOathbreakerConversion)
        {
            // Oathbreaker is checked first, and its flag already excludes AllDmgToChaos, so a
            // player holding both effects falls through to the Chaos branch.
            if (useOathbreakerConversion)
            {
                foreach (var elementType in elementalTypes)
                {
                    // 雷暗共演不是简单的“忽略主属性”，而是把雷击与暗元素伤害按当前比例折中。
                    if (elementType == ElementDamageType.Thunder || elementType == ElementDamageType.Dark)
                        continue;

                    if (fireToIceCaster && elementType == ElementDamageType.Ice)
                        dmgMultiplier *= Mathf.Max(0, GetElementDmpMultplier(elementType, casterStats) + GetElementDmpMultplier(ElementDamageType.Fire, casterStats) - 1f);
                    else
                        dmgMultiplier *= GetElementDmpMultplier(elementType, casterStats);
                }

                // The Thunder and Dark bonuses are averaged with equal weights. For 1.4 and 1.0
                // this gives 1.2 instead of the 1.4 product of the default path.
                dmgMultiplier *= 0.5f * GetElementDmpMultplier(ElementDamageType.Thunder, casterStats)
                                    + 0.5f * GetElementDmpMultplier(ElementDamageType.Dark, casterStats);
            }
            else if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos))
            {
                // 统一视为混沌
                if (!elementalTypes.Contains(ElementDamageType.Chaos))
                {
                    damage *= 0;
                }
                else
                {
                    // With AllDmgToChaos, the bonus is built from these five element stats
                    // whatever elements the hit actually carries, once Chaos is present.
                    ElementDamageType[] coreElements = { ElementDamageType.Fire, ElementDamageType.Ice, ElementDamageType.Thunder, ElementDamageType.Dark, ElementDamageType.Chaos };

                    // 倍率仅从五种元素属性中叠加，其他元素攻击不计入
                    float totalMulti = 1;
                    foreach (var elementType in coreElements)
                    {
                        // Bonuses are summed around 1 instead of multiplied. Fire 1.2, Ice 1.1,
                        // Thunder 1.0, Dark 1.0 and Chaos 1.3 give 1 + 0.2 + 0.1 + 0 + 0 + 0.3 =
                        // 1.6, floored at 0.
                        totalMulti += GetElementDmpMultplier(elementType, casterStats) - 1f;
                    }

                    dmgMultiplier *= Mathf.Max(0, totalMulti);

                }

            }
            else if (fireToIceCaster)
            {
                // The Fire check is repeated here although the early return above already ends
                // such hits.
                if (elementalTypes.Contains(ElementDamageType.Fire))
                {
                    damage *= 0;
                }
                else
                {
                    // 将火加成累加到冰属性里
                    foreach (var elementType in elementalTypes)
                    {
                        if (elementType == ElementDamageType.Ice)
                            dmgMultiplier *= Mathf.Max(0, GetElementDmpMultplier(elementType, casterStats) + GetElementDmpMultplier(ElementDamageType.Fire, casterStats) - 1f);
                        else
                            dmgMultiplier *= GetElementDmpMultplier(elementType, casterStats);
                    }
                }
            }
        }
        else
        {
            // The default path is a plain product of per-element factors, and an empty set leaves
            // dmgMultiplier unchanged.
            foreach (var elementType in elementalTypes)
                dmgMultiplier *= GetElementDmpMultplier(elementType, casterStats);

        }

        // 万象归一乘算
        damage *= (enhance * 0.01f * casterStats.GetStatsValue(StatsType.AllDamage_Percent) * 0.01f * dmgMultiplier);

    }

    /// <summary>
    /// 是否含有任一特殊词缀
    /// </summary>
    public bool IsContainsSpecialEffect()
    {
        // This is true when the player holds AllDmgToChaos or FireToIce. CalculateDamage uses it
        // to route the element bonuses through the conversion branches.
        return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos) || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce);
    }

    public bool RollSteadyCritical(float criticalRate)
    {
        // The progress is stored in _BattleStatsModel, so every caller of this method shares one
        // running counter.
        return AdvanceSteadyCritical(ref _BattleStatsModel.SteadyCriticalProgress, criticalRate);
    }

    public static bool AdvanceSteadyCritical(ref float progress, float criticalRate)
    {
        // Crit chance builds up as a deterministic counter instead of a roll, and negative rates
        // add nothing. At a rate of 30 the progress goes 30, 60, 90, 120, so the fourth call crits
        // and 20 carries over.
        progress += Mathf.Max(0f, criticalRate);
        if (progress < 100f)
            return false;

        // Only one crit is paid out per call, and the rest carries forward. At a rate of 250 the
        // first call leaves 150, so the next call crits as well.
        progress -= 100f;

        return true;
    }

    public HashSet<ElementDamageType> ApplyElementCycle(HashSet<ElementDamageType> elementTypes)
    {
        // The cycle position persists in _BattleStatsModel between hits.
        return CycleElementDamageTypes(elementTypes, ref _BattleStatsModel.ElementCycleIndex);
    }

    public static HashSet<ElementDamageType> CycleElementDamageTypes(HashSet<ElementDamageType> elementTypes, ref int cycleIndex)
    {
        ElementDamageType[] cycleTypes = { ElementDamageType.Fire, ElementDamageType.Ice, ElementDamageType.Thunder, ElementDamageType.Dark };
        // The method works on a copy, so the caller's set is never modified.
        HashSet<ElementDamageType> cycledElements = new HashSet<ElementDamageType>(elementTypes);

        // Sets without Fire, Ice, Thunder or Dark are returned unchanged and do not advance the
        // index.
        if (!cycleTypes.Any(cycledElements.Contains))
            return cycledElements;

        // Every cycled element is stripped and exactly one is put back, while other types such as
        // Chaos stay. {Fire, Chaos} at index 2 becomes {Thunder, Chaos}.
        for (int i = 0; i < cycleTypes.Length; i++)
            cycledElements.Remove(cycleTypes[i]);

        // The modulo keeps a stored index of 4 or more inside the array. The index is then
        // advanced and wrapped so the next hit moves on to the next element.
        cycledElements.Add(cycleTypes[cycleIndex % cycleTypes.Length]);
        cycleIndex = (cycleIndex + 1) % cycleTypes.Length;

        return cycledElements;
    }

    /// <summary>
    /// 伤害加成
    /// 1 - 火， 2 - 冰，3 - 雷，4 - 暗
    /// </summary>
    /// <param name="casterStats"></param>
    /// <param name="elementType"></param>
    /// <returns></returns>
    public float GetElementDmpMultplier(ElementDamageType elementType, UnitStats casterStats)
    {
        // A stat of 100 means x1, so FireDmg_Percent 150 returns 1.5. Element types not listed
        // here fall through to a neutral 1.
        switch (elementType)
        {
            case ElementDamageType.Fire:
                return casterStats.GetStatsValue(StatsType.FireDmg_Percent) * 0.01f;
            case ElementDamageType.Ice:
                return casterStats.GetStatsValue(StatsType.IceDmg_Percent) * 0.01f;
            case ElementDamageType.Thunder:
                return casterStats.GetStatsValue(StatsType.ThunderDmg_Percent) * 0.01f;
            case ElementDamageType.Dark:
                return casterStats.GetStatsValue(StatsType.DarkDmg_Percent) * 0.01f;
            case ElementDamageType.Chaos:
                return casterStats.GetStatsValue(StatsType.ChaosDmg_Percent) * 0.01f;
        }

        return 1f;
    }


    /// <summary>
    /// This returns the fraction of damage kept after resistance. The target's reduction is capped
    /// at 75 plus its extra-max stat, with that cap itself kept within 0..90. The floor of -100000
    /// lets negative resistance amplify damage, so -20 returns 1.2.
    /// </summary>
    public float GetElementRedMultiplier(ElementDamageType elementType, UnitStats casterStats, BattleUnit target, bool isPlayerCaster = false)
    {
        switch (elementType)
        {
            case ElementDamageType.Fire:
                {
                    // 算上穿透
                    int enhance = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.FireDmgReduction_Percent), -100000, Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxFireDmgReduction_Percent), 0, 90));
                    // Penetration applies only to positive resistance and when casterStats is
                    // given, and the result is clamped to 0..90. For example, 75 minus 30
                    // penetration gives 45, so 0.55 is kept, and penetration can never push
                    // resistance below 0.
                    if (enhance > 0 && casterStats != null)
                    {
                        enhance = Mathf.Clamp(enhance - GetElementPenetration(casterStats, StatsType.IgnoreFireDmgReduction_Percent, StatsType.FireResist_Percent, isPlayerCaster), 0, 90);
                    }
                    return 1f - enhance * 0.01f;
                }


            case ElementDamageType.Ice:
                {
                    // 算上穿透
                    int enhance = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.IceDmgReduction_Percent), -100000, Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxIceDmgReduction_Percent), 0, 90));
                    if (enhance > 0 && casterStats != null)
                    {
                        enhance = Mathf.Clamp(enhance - GetElementPenetration(casterStats, StatsType.IgnoreIceDmgReduction_Percent, StatsType.IceResist_Percent, isPlayerCaster), 0, 90);
                    }
                    return 1f - enhance * 0.01f;
                }


            case ElementDamageType.Thunder:
                {
                    // 算上穿透
                    int enhance = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.ThunderDmgReduction_Percent), -100000, Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxThunderDmgReduction_Percent), 0, 90));
                    if (enhance > 0 && casterStats != null)
                    {
                        enhance = Mathf.Clamp(enhance - GetElementPenetration(casterStats, StatsType.IgnoreThunderDmgReduction_Percent, StatsType.ThunderResist_Percent, isPlayerCaster), 0, 90);
                    }
                    return 1f - enhance * 0.01f;
                }


            case ElementDamageType.Dark:
                {
                    // 算上穿透
                    int enhance = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.DarkDmgReduction_Percent), -100000, Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxDarkDmgReduction_Percent), 0, 90));
                    if (enhance > 0 && casterStats != null)
                    {
                        enhance = Mathf.Clamp(enhance - GetElementPenetration(casterStats, StatsType.IgnoreDarkDmgReduction_Percent, StatsType.DarkResist_Percent, isPlayerCaster), 0, 90);
                    }
                    return 1f - enhance * 0.01f;
                }


            case ElementDamageType.Chaos:
                {
                    // 算上穿透
                    int enhance = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.ChaosDmgReduction_Percent), -100000, Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxChaosDmgReduction_Percent), 0, 90));
                    if (enhance > 0 && casterStats != null)
                    {
                        // Chaos uses only the caster's IgnoreChaos stat, without the
                        // excess-resistance bonus that GetElementPenetration adds for the other
                        // four elements.
                        enhance = Mathf.Clamp(enhance - casterStats.GetStatsValue(StatsType.IgnoreChaosDmgReduction_Percent), 0, 90);
                    }
                    return 1f - enhance * 0.01f;
                }


        }

        // Element types outside the five above leave damage unchanged.
        return 1f;
    }

    private int GetElementPenetration(UnitStats casterStats, StatsType penetrationType, StatsType resistanceType, bool isPlayerCaster)
    {
        // This starts from the caster's flat ignore stat for the element.
        int penetration = casterStats.GetStatsValue(penetrationType);

        // Only a player caster with ExcessResistPenetration turns its own resistance above 100
        // into extra penetration. FireResist_Percent 130 adds 30.
        if (isPlayerCaster && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExcessResistPenetration))
            penetration += GetExcessResistancePenetration(casterStats.GetStatsValue(resistanceType));

        return penetration;
    }

    public static int GetExcessResistancePenetration(int resistance)
    {
        // Only the part above 100 counts, and anything at or below 100 gives 0.
        return Mathf.Max(0, resistance - 100);
    }


}
