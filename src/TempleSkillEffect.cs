/*
 * Temple skill and buff effects, chosen per asset by an enum. TempleSkillEffect.CastSkill switches
 * on EffectType and mostly produces its results by casting helper skills. CastHelper builds an
 * ExtraSkill SkillInstance that carries the source's level, support gems and consumed rage, then
 * casts it through the battle system with an optional value. The static damage and shield formulas
 * are shared with TempleBuffEffect, which runs buff-driven follow-ups. OnStunAdded takes a stun's
 * caster, target and duration; it grants infusion power to the player and spreads half-length
 * stuns across stun-linked units.
 */
using System;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// Each value selects one branch of TempleSkillEffect.CastSkill. Unity stores enum fields as
/// integers, so reordering the values changes what existing assets select.
/// </summary>
public enum TempleSkillEffectType
{
    ShieldBlast,
    JudgmentSplash,
    HolyPunishment,
    ConditionalStun,
    HolyExecution,
    HolyFlame,
    CreateBarrier,
    DetonateStuns,
    ExtendStun,
    RandomStun,
    HolyProtection
}

[Serializable]
public class TempleSkillEffect : SkillEffect
{
    public TempleSkillEffectType EffectType;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        // A missing or dead caster makes every effect type do nothing.
        if (caster == null || !caster.IsAlive)
        {
            return;
        }

        BattleManageSystem battle = this.GetSystem<BattleManageSystem>();
        BuffSystem buffs = this.GetSystem<BuffSystem>();
        // Target may be null; cases using target.BattlePosition skip that part without a unit.
        BattleUnit target = targetDisplay.GetUnitInstance();

        switch (EffectType)
        {
            // ShieldBlast ignores the chosen target and aims at the first living enemy.
            case TempleSkillEffectType.ShieldBlast:
                CastShieldBlast(caster, skillInstance, battle);
                break;
            case TempleSkillEffectType.JudgmentSplash:
                // Splash follows only when IsStunnedForCondition passes for the target, given
                // whether the caster is the player character. Each splash unit gets its own helper
                // cast.
                if (buffs.IsStunnedForCondition(target, skillInstance, battle.IsPlayerCharacterUnit(caster)))
                {
                    foreach (BattleUnit splash in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1))
                    {
                        CastHelper(caster, splash, skillInstance, SkillDB.TempleJudgmentSplash, default(SuperNumber));
                    }
                }
                break;
            case TempleSkillEffectType.HolyPunishment:
                // With three or more rage layers, three are spent, and every hit of the cast
                // carries helper value 1; otherwise the value is 0.
                bool hadMagicSurge = caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) >= 3;
                if (hadMagicSurge)
                {
                    buffs.RemoveBuffLayers(caster, BuffDB.RageBuff, 3, skillInstance);
                }
                foreach (BattleUnit enemy in AliveEnemies(battle))
                {
                    CastHelper(caster, enemy, skillInstance, SkillDB.TempleHolyPunishmentHit, hadMagicSurge ? 1 : 0);
                }
                break;
            case TempleSkillEffectType.ConditionalStun:
                // The stun is only tried when the skill's modifier value is positive. A temporary
                // AddBuffEffect with one layer, AddBuffProb 15 and AddBuffDuration 3 is built and
                // cast on the same target display.
                if (skillInstance.ModifyVaule > 0)
                {
                    AddBuffEffect stun = new AddBuffEffect
                    {
                        Buff = buffs.GetBuffSO(BuffDB.StunBuff),
                        layer = 1,
                        AddBuffProb = 15,
                        AddBuffDuration = 3
                    };
                    stun.CastSkill(caster, targetDisplay, skillInstance);
                }
                break;
            case TempleSkillEffectType.HolyExecution:
                // Requires MagicSurge on the caster. The sweep needs a target, but the repeat hit
                // on a random living enemy runs either way, and CastHelper drops it if no enemy is
                // found.
                if (caster.UnitBuffs.HasBuff(BuffDB.MagicSurge))
                {
                    if (target != null)
                    {
                        foreach (BattleUnit sweep in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Sweep, 1))
                        {
                            CastHelper(caster, sweep, skillInstance, SkillDB.TempleHolyExecutionSweep, default(SuperNumber));
                        }
                    }
                    CastHelper(caster, battle.GetRandomAliveEnemy(), skillInstance, SkillDB.TempleHolyExecutionRepeat, default(SuperNumber));
                }
                break;
            case TempleSkillEffectType.HolyFlame:
                int hitCount = 0;
                // Each living stunned enemy takes one hit, and the hits are counted.
                foreach (BattleUnit stunned in AliveEnemies(battle).Where((unit) => { return unit.UnitBuffs.HasBuff(BuffDB.StunBuff); }))
                {
                    CastHelper(caster, stunned, skillInstance, SkillDB.TempleHolyFlameHit, default(SuperNumber));
                    hitCount++;
                }
                if (hitCount > 0)
                {
                    // Shield regen is 5% of max shield per hit, capped at five hits. For example,
                    // 3 hits give 15% and 8 hits give 25%.
                    battle.UnitRegen(caster, caster.UnitStats.MaxShield * 0.05f * Mathf.Min(hitCount, 5), ResourceType.Shield);
                }
                break;
            case TempleSkillEffectType.CreateBarrier:
                // The barrier needs a unit at the target. Terrain is placed at the target's
                // position and at the position of each living splash neighbour.
                if (target == null)
                {
                    break;
                }
                SkillConfigSO barrier = this.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.TempleHolyBarrierTerrain);
                battle.GenerateTerrainEffect(caster, target.BattlePosition, barrier, skillInstance);
                foreach (BattleUnit adjacent in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1).Where((unit) => { return unit != null && unit.IsAlive; }))
                {
                    battle.GenerateTerrainEffect(caster, adjacent.BattlePosition, barrier, skillInstance);
                }
                break;
            case TempleSkillEffectType.DetonateStuns:
                // Materialized before the stuns are removed, so the count below still reflects the
                // stuns that were detonated.
                BattleUnit[] stunnedTargets = AliveEnemies(battle).Where((unit) => { return unit.UnitBuffs.HasBuff(BuffDB.StunBuff); }).ToArray();
                foreach (BattleUnit stunned in stunnedTargets)
                {
                    buffs.RemoveBuff(stunned, BuffDB.StunBuff);
                    buffs.AddBuff(caster, stunned, BuffDB.TempleDetonationVulnerability, skillInstance, 3);
                }
                if (stunnedTargets.Length > 0)
                {
                    // One damage cast on the first living enemy carries the per-stun damage times
                    // the count, capped at five. For example, four stuns at level 1 with 100
                    // attack power give 35 * 4 = 140.
                    int detonationCount = Mathf.Min(stunnedTargets.Length, 5);
                    CastHelper(caster, AliveEnemies(battle).FirstOrDefault(), skillInstance, SkillDB.TempleDetonationDamage,
                        GetDetonationDamage(caster.UnitStats, skillInstance.RealLevel) * detonationCount);
                }
                break;
            case TempleSkillEffectType.ExtendStun:
                if (target != null)
                {
                    // Only an existing stun is lengthened; the null-conditional skips units that
                    // have none.
                    target.UnitBuffs.GetBuffInstance(BuffDB.StunBuff)?.ExtendDuration(1.5f);
                }
                break;
            case TempleSkillEffectType.RandomStun:
                // The stun lasts a random length between 1 and 2.
                buffs.AddBuff(caster, target, BuffDB.StunBuff, skillInstance, UnityEngine.Random.Range(1f, 2f));
                break;
            case TempleSkillEffectType.HolyProtection:
                // Adds shield equal to max shield times the level-based percent below.
                battle.DealResourceModifyValueToUnit(caster, ResourceType.Shield, caster.UnitStats.MaxShield * GetHolyProtectionShieldPercent(skillInstance.RealLevel), null, false, true, true);
                break;
        }
    }

    public static float GetHolyProtectionShieldPercent(int level)
    {
        // 50% at level 1 plus 5% per level above it. For example, level 5 gives 0.7, and levels
        // below 1 stay at 0.5.
        return 0.5f + 0.05f * Mathf.Max(0, level - 1);
    }

    public static SuperNumber GetDetonationDamage(UnitStats stats, int level)
    {
        // 35% of attack power, raised 15% per level above 1, compounding. For example, level 3
        // gives 0.35 * 1.3225 ≈ 0.463 of attack power.
        return (SuperNumber)(stats.GetStatsValue(StatsType.AttackPower) * 0.35f * Mathf.Pow(1.15f, Mathf.Max(0, level - 1)));
    }

    public static SuperNumber GetInfusionDamage(UnitStats stats, int level, int power)
    {
        // Each power point adds 3% up to 10 points, so the ratio before level scaling is at most
        // 0.2 + 0.3 = 0.5.
        return (SuperNumber)(stats.GetStatsValue(StatsType.AttackPower) * (0.2f + 0.03f * Mathf.Min(power, 10)) * Mathf.Pow(1.15f, Mathf.Max(0, level - 1)));
    }

    public static SuperNumber GetShieldDescentDamage(UnitStats stats, int level)
    {
        // Half of attack power with the same level scaling; ShieldDescentEnd multiplies it by its
        // counter layers.
        return (SuperNumber)(stats.GetStatsValue(StatsType.AttackPower) * 0.5f * Mathf.Pow(1.15f, Mathf.Max(0, level - 1)));
    }

    private static void CastShieldBlast(BattleUnit caster, SkillInstance source, BattleManageSystem battle)
    {
        // Spends 40% of current shield; with no shield left, nothing happens.
        SuperNumber consumed = caster.CurShield * 0.4f;
        if (consumed <= 0)
        {
            return;
        }

        // The shield is deducted before the target search, so it is spent even when no living
        // enemy remains.
        battle.DealResourceModifyValueToUnit(caster, ResourceType.Shield, -consumed, null, false, false, true);
        BattleUnit target = AliveEnemies(battle).FirstOrDefault();
        if (target == null)
        {
            return;
        }

        SkillConfigSO blast = GameCore.Interface.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.TempleShieldBlastDamage);
        // Consuming more than 30% of max shield widens the blast to TwoByTwoTarget. For example,
        // with 1000 max, 500 current consumes 200 (20%) for a single target, while 1000 current
        // consumes 400 (40%) for the wide blast.
        TargetCountType countType = ShouldShieldBlastHitAll(consumed.ToFloat(), caster.UnitStats.MaxShield.ToFloat())
            ? TargetCountType.TwoByTwoTarget
            : TargetCountType.Single;
        foreach (BattlePosition position in battle.GetBattlePositionsByTargetCountType(target.BattlePosition, blast, source, 0, countType))
        {
            // Each hit carries the consumed shield amount as its value; empty positions are
            // dropped by CastHelper's null check.
            CastHelper(caster, battle.GetUnitInstance(position), source, SkillDB.TempleShieldBlastDamage, consumed);
        }
    }

    public static bool ShouldShieldBlastHitAll(float consumedShield, float maxShield)
    {
        // Returns false whenever max shield is zero or below, so a caster with no max shield never
        // gets the wide blast.
        return maxShield > 0 && consumedShield > maxShield * 0.3f;
    }

    private static BattleUnit[] AliveEnemies(BattleManageSystem battle)
    {
        // False selects the non-player side, matching OnStunAdded, which passes true for the
        // player side. Null and dead entries are filtered out.
        return battle.GetTargetBattleUnits(false).Where((unit) => { return unit != null && unit.IsAlive; }).ToArray();
    }

    public static void CastHelper(BattleUnit caster, BattleUnit target, SkillInstance source, int helperSkillId, SuperNumber value = default(SuperNumber))
    {
        // Null or dead targets are skipped, so callers can pass random or first-enemy lookups
        // unchecked.
        if (target == null || !target.IsAlive)
        {
            return;
        }

        // The helper keeps the source's real level and auto-release flag. Support gems and
        // consumed rage are copied so they still affect the follow-up.
        SkillInstance helper = new SkillInstance(helperSkillId, source.RealLevel, SkillType.ExtraSkill, source.IsAutoRelease);
        helper.CopySupportGems(source);
        helper.ConsumedRage = source.ConsumedRage;
        GameCore.Interface.GetSystem<BattleManageSystem>().CastSkill(caster, target.BattlePosition, helper, value);
    }

    public static void OnStunAdded(BuffSystem buffs, BattleUnit caster, BattleUnit target, float duration, bool allowPropagation = true)
    {
        BattleManageSystem battle = GameCore.Interface.GetSystem<BattleManageSystem>();
        BattleUnit player = battle.GetPlayerUnit();
        // Power goes to the player only when an enemy is stunned by a player-side caster and the
        // player holds the infusion stats buff.
        if (player != null && player.IsAlive && target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player && player.UnitBuffs.HasBuff(BuffDB.TempleHolyInfusionStats))
        {
            buffs.AddBuff(player, player, BuffDB.TempleHolyInfusionPower);
        }

        // Spreading needs propagation allowed and a stun link on the stunned unit.
        if (!allowPropagation || !target.UnitBuffs.HasBuff(BuffDB.TempleStunLink))
        {
            return;
        }

        bool playerSide = target.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        // Every other living unit on the same side that also carries a stun link gets half the
        // duration. For example, a 2 second stun spreads as 1 second stuns.
        foreach (BattleUnit linked in battle.GetTargetBattleUnits(playerSide).Where((unit) => { return unit != null && unit.IsAlive && unit != target && unit.UnitBuffs.HasBuff(BuffDB.TempleStunLink); }))
        {
            buffs.AddBuff(caster, linked, BuffDB.StunBuff, null, duration * 0.5f, 1, 0, false);
        }
    }
}

/// <summary>
/// Buff-driven temple follow-ups chosen by EffectType, reusing TempleSkillEffect's helper casts and
/// damage formulas with the buff's caster and source skill.
/// </summary>
[Serializable]
public class TempleBuffEffect : BuffEffect
{
    public TempleBuffEffectType EffectType;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        // Each case needs both a target and a buff caster.
        if (target == null || buffInstance?.Caster == null)
        {
            return;
        }

        BattleManageSystem battle = this.GetSystem<BattleManageSystem>();
        BuffSystem buffs = this.GetSystem<BuffSystem>();

        switch (EffectType)
        {
            case TempleBuffEffectType.InfusionShock:
                // Power layers on the buff's caster are capped at 10, the same cap
                // GetInfusionDamage uses.
                int power = Mathf.Min(buffInstance.Caster.UnitBuffs.GetBuffLayer(BuffDB.TempleHolyInfusionPower), 10);
                TempleSkillEffect.CastHelper(buffInstance.Caster, target, buffInstance.AddBuffSkill, SkillDB.TempleHolyInfusionShock,
                    TempleSkillEffect.GetInfusionDamage(buffInstance.Caster.UnitStats, buffInstance.AddBuffSkill.RealLevel, power));
                break;
            case TempleBuffEffectType.TransferStunLink:
                if (target.UnitBuffs.HasBuff(BuffDB.StunBuff))
                {
                    // While the target is stunned, the link passes to the first living splash
                    // neighbour without one. It lasts the current buff's remaining duration, but
                    // at least 1.
                    BattleUnit next = battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1).FirstOrDefault((unit) => { return unit != null && unit.IsAlive && !unit.UnitBuffs.HasBuff(BuffDB.TempleStunLink); });
                    if (next != null)
                    {
                        buffs.AddBuff(buffInstance.Caster, next, BuffDB.TempleStunLink, buffInstance.AddBuffSkill, Mathf.Max(1, buffInstance.CurrentDuration));
                    }
                }
                break;
            case TempleBuffEffectType.ShieldDescentEnd:
                // The counter is read before it is removed. Its layers multiply the explosion
                // damage, and with zero layers only the removal happens.
                int counter = target.UnitBuffs.GetBuffLayer(BuffDB.TempleShieldDescentCounter);
                buffs.RemoveBuff(target, BuffDB.TempleShieldDescentCounter);
                if (counter > 0)
                {
                    TempleSkillEffect.CastHelper(buffInstance.Caster, battle.GetRandomAliveEnemy(), buffInstance.AddBuffSkill, SkillDB.TempleShieldDescentExplosion,
                        TempleSkillEffect.GetShieldDescentDamage(buffInstance.Caster.UnitStats, buffInstance.AddBuffSkill.RealLevel) * counter);
                }
                break;
        }
    }
}
