/*
 * Settles one hit of already calculated damage onto a target unit, then runs every on-hit,
 * on-block, on-kill and leech effect tied to it. SettleUnitDamage first adjusts the hit's value
 * through the scepter bonus, the floor of 1, pet redirection and aegis negation. It then fires
 * buff triggers and events, and removes the damage from shield before HP via
 * DealResourceModifyValueToUnit. Kill rewards, player passives and life or mana steal come last
 * and are based on the amount that got past the shield and the buffers. Cooldown timestamps and
 * scepter storage live on _BattleStatsModel, and the method calls itself for pet-redirected damage
 * and for the thunder counter. UnitRegen is the shared helper that restores HP, shield or MP to a
 * living unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DamageNumbersPro;
using QFramework;
using UnityEngine;
using UnityEngine.Rendering;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// 结算单位伤害（发动攻击里不包含施加增益）
    /// </summary>
    public void SettleUnitDamage(BattleUnit caster, BattleUnit target, SkillInstance skill, Damage damage, UnitStats casterStats = null)
    {
        // A missing or already dead target settles nothing: no events, no buff triggers and no DPS
        // record.
        if (target == null || !target.IsAlive)
        {
            return;
        }

        // When no stat snapshot is passed in, the caster's current stats are used. The value stays
        // null when the caster is null too, and later crit, poison, kill and leech steps read
        // casterStats.
        if (casterStats == null)
        {
            casterStats = caster?.UnitStats;
        }

        BuffSystem _BuffSystem = this.GetSystem<BuffSystem>();

        // The scepter bonus is checked before the floor of 1 below. A hit whose value is zero or
        // less therefore consumes no stored scepter damage.
        bool isScepterAttack = IsScepterDirectHit(caster, target, skill, this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID));
        if (isScepterAttack && damage.DamageValue > 0)
        {
            // The two flags tell ConsumeScepterDamage which stored pools apply: block damage
            // stored at the Azure branch below, overkill stored after the HP loss.
            damage.DamageValue += _BattleStatsModel.ConsumeScepterDamage(
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AzureScepterReprisal),
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.VioletScepterOverkill));
        }

        // Thunder damage on a tile holding lightning rod terrain raises one trigger event per rod
        // instance there. Hits from the rod skill itself are excluded, so rod damage does not set
        // off further rod triggers.
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Thunder) && skill.SkillID != SkillDB.DeployLightningRod&&IsBattlePositionContainsTerrainType(target.BattlePosition, SkillDB.DeployLightningRod))
        {
            TerrainInstance[] terrainInstances = GetTerrainInstancesOfType(target.BattlePosition, SkillDB.DeployLightningRod);
            for (int i = 0; i < terrainInstances.Length; i++)
            {
                this.SendEvent<TerrainTriggerEvent>(new TerrainTriggerEvent(target.BattlePosition,terrainInstances[i]));
            }
        }
        // A Resonance hit ends every seismic pit terrain on the target's position, whether or not
        // the hit is later negated.
        if(skill.SkillID == SkillDB.Resonance)
        {
            TerrainInstance[] terrainInstances = GetTerrainInstancesOfType(target.BattlePosition, SkillDB.SeismicPit);
            foreach(var item in terrainInstances)
            {
                item.EndTerrain();
            }
        }
        
        // 确保造成的伤害至少为 1（如果原伤害不大于0）
        if (damage.DamageValue <= 0)
        {
            // Because this runs before the aegis and redirect steps, even a zero-damage hit goes
            // through the full settlement with a value of 1.
            damage.DamageValue = 1L;
        }
        
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GreaterHitAegis))
        {
            bool hasConsistentTag = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Consistent);
            // On a trigger the whole hit is dropped, before any event, buff trigger, HP change or
            // DPS record. The aegis then waits 8 seconds of Time.time before it can fire again.
            if (IsGreaterHitAegisTrigger(damage.DamageValue, target.UnitStats.MaxHP, hasConsistentTag, Time.time, _BattleStatsModel.GreaterHitAegisReadyTime))
            {
                _BattleStatsModel.GreaterHitAegisReadyTime = Time.time + 8f;
                return;
            }
        }

        // Manually cast player thorns add one thorns charge to the auto-cast energy pool here,
        // before the hit is mitigated, blocked or absorbed.
        if (IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns&&!skill.IsAutoRelease)
        {
            UpdateAutoCastSkillEnergyPool(GenEnergyType.Thorns, 1f);
        }

        if (IsPlayerCharacterUnit(target))
        {
            // 在一定条件下使宠物代替玩家承受伤害
            if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.PetTakeDmgInstead_Percent) > 0)
            {
                List<BattleUnit> availablePets = GetAlivePetUnits();
                if (availablePets.Count > 0)
                {
                    Damage damageToPet = new Damage(damage);
                    // Example: 200 damage with PetTakeDmgInstead_Percent at 30 gives 60 to a
                    // random living pet, and the player keeps 140. A portion of 1 or less is not
                    // redirected.
                    damageToPet.DamageValue = damage.DamageValue * _PlayerModel.PlayerStats.GetStatsValue(StatsType.PetTakeDmgInstead_Percent) * 0.01f;
                    if(damageToPet.DamageValue > 1)
                    {
                        // The pet's share is settled through a full recursive call with the same
                        // caster and skill. That call fires its own events, triggers and
                        // lifesteal.
                        SettleUnitDamage(caster, availablePets[UnityEngine.Random.Range(0, availablePets.Count)],
                            skill, damageToPet,
                            casterStats);
                        damage.DamageValue -= damageToPet.DamageValue;
                    }

                }
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RogueBootsDodgeDark))
            {
                // The dodge buff is added on every player hit that gets this far, including hits
                // that are later blocked or absorbed.
                _BuffSystem.AddBuff(target, target, BuffDB.RogueBootsDodgeDarkDodge,null);
            }

            
        }
        
        // The event carries the value after pet redirection, before charge, shield or HP are
        // touched.
        this.SendEvent<TakeDamageEvent>(new TakeDamageEvent(caster, target,damage));
        
        bool shouldResetShieldTimer = true;
        // Any hit normally resets the target's shield timer. With NonStopShield, a successful
        // IsSuccessTrigger(20) roll lets the player keep the timer running.
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NonStopShield) && this.GetUtility<Utility>().IsSuccessTrigger(20))
        {
            shouldResetShieldTimer = false;
        }
        if(shouldResetShieldTimer) target.ResetShieldTimer();
        
        // damageToProcess is the working amount, which charge, shield penetration, shield and the
        // heavy-hit buffers reduce in turn.
        SuperNumber damageToProcess = damage.DamageValue;
        // HP plus shield is captured before anything is removed, so the amount actually taken can
        // be measured later for thorns shield leech.
        SuperNumber damageToCalculateResidual = target.CurHp + target.CurShield;
        
        // For player thorns with ThornguardCritical, critical thorns hits skip the whole crit
        // block below. damage.IsCritical itself stays set.
        bool isThornguardCriticalActive = IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical);
        
        if (damage.IsCritical && !isThornguardCriticalActive)
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.Critical, skill.SkillType);
            if(IsPlayerCharacterUnit(caster) && ! skill.IsAutoRelease)
            {
                UpdateAutoCastSkillEnergyPool(GenEnergyType.Critical, 1f);
            }
            if (skill.ContainsSupportGem(SupportGemDB.AddKeenEyeSup))
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.KeenEyeBuff,
                    null);
            }
            // The chance to poison on a crit comes from casterStats, so a passed-in snapshot
            // decides it rather than the caster's current stats.
            int critPosionRate = casterStats.GetStatsValue(StatsType.CritPoisonChance_Percent);
            if (critPosionRate > 0 && this.GetUtility<Utility>().IsSuccessTrigger(critPosionRate))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.PoisonBuff, null);
            }
        }

        if (skill.SkillType == SkillType.NormalAttack)
        {
            int thornsDmg = target.UnitStats.GetStatsValue(StatsType.Thorns);
            if (thornsDmg > 0)
            {
                // Thorns strike back by casting the thorns skill at the caster with the target's
                // thorns stat as its value. That skill is typed ExtraSkill, so when its hit
                // settles it does not re-enter this NormalAttack branch, and thorns do not bounce
                // back and forth.
                CastSkill(target, caster.BattlePosition,
                    new SkillInstance(SkillDB.Thorns,1, SkillType.ExtraSkill, skill.IsAutoRelease) ,
                    thornsDmg);
            }

            _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeNormalAtk, SkillType.None);
        }

        if (skill.SkillType == SkillType.ActiveSkill)
        {
            _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeActiveSkillAtk, SkillType.None);
        }

        // Block handling uses damage.BlockPreventedDamage, the amount the block stopped. The value
        // being settled here is what got through.
        if (damage.IsBlocked)
        {
            if (IsPlayerCharacterUnit(target))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AzureScepterReprisal))
                {
                    // Stored block damage is paid out later as bonus damage on a scepter direct
                    // hit at the consume step above.
                    _BattleStatsModel.StoreScepterBlockDamage(damage.BlockPreventedDamage);
                }
                UpdateAutoCastSkillEnergyPool(GenEnergyType.Block, 1f);
            }
            if (target.UnitStats.GetStatsValue(StatsType.BlockHpRegen) != 0)
            {
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockHpRegen),
                    ResourceType.HP);
            }
            if (target.UnitStats.GetStatsValue(StatsType.BlockShieldRegen) != 0)
            {
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockShieldRegen),
                    ResourceType.Shield);
            }
            if (target.UnitStats.GetStatsValue(StatsType.BlockMpRegen) != 0)
            {
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockMpRegen),
                    ResourceType.MP);
            }
            if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkWall))
            {
                _BuffSystem.AddBuff(target, target, BuffDB.BulwarkWall);
            }

            if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkBlockShield))
            {
                // The 5% max-shield refund can fire at most once per second, tracked by
                // BulwarkBlockShieldReadyTime.
                if (Time.time >= _BattleStatsModel.BulwarkBlockShieldReadyTime)
                {
                    _BattleStatsModel.BulwarkBlockShieldReadyTime = Time.time + 1f;
                    UnitRegen(target, target.UnitStats.MaxShield * 0.05, ResourceType.Shield);
                }
            }
            SkillInstance thunderJudgmentSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.ThunderJudgment);
            if (thunderJudgmentSkill != null && IsPlayerCharacterUnit(target) && caster.IsAlive && damage.BlockPreventedDamage > 0)
            {
                // Counter example: 100 prevented damage, RealLevel 5 and ResearchSup give 100 ×
                // (0.3 + 0.1) × 1.1 = 44 magical thunder damage before reduction.
                float supportMultiplier = thunderJudgmentSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                Damage thunderDamage = new Damage(
                    new HashSet<ElementDamageType> { ElementDamageType.Thunder },
                    new[] { DamageType.Magical },
                    damage.BlockPreventedDamage * (0.3f + 0.02f * thunderJudgmentSkill.RealLevel) * supportMultiplier,
                    false, false, false);
                SkillInstance counterSkill = new SkillInstance(SkillDB.ThunderJudgment, thunderJudgmentSkill.RealLevel, SkillType.ExtraSkill, true);
                // The counter is reduced against the original caster's defenses and then settled
                // recursively with the roles swapped. Being thunder, it can also set off lightning
                // rods at the caster's tile.
                CalculateDmgReduction(caster, counterSkill, ref thunderDamage, target, target.UnitStats);
                SettleUnitDamage(target, caster, counterSkill, thunderDamage, target.UnitStats);
            }
        }

        if (target.UnitStats.GetStatsValue(StatsType.HitRageLayer) != 0)
        {
            // Each hit that gets here adds rage layers equal to the target's HitRageLayer stat,
            // blocked or not.
            this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.RageBuff, null, 0f,
                target.UnitStats.GetStatsValue(StatsType.HitRageLayer));
        }
        
        // 伤害被魔盾吸收

        _BuffSystem.CalculateDmgCharge(target, ref damageToProcess, caster);

        // Shield penetration sets a share aside that skips the shield and is added back
        // afterwards. Example: 100 damage at 20% holds back 20, and 80 hits a 50 shield. The
        // shield takes 50, 30 remains, and with the 20 added back, 50 goes on to HP.
        var supportChargedDamage = damageToProcess * (caster != null ? caster.UnitStats.GetStatsValue(StatsType.ShieldPenetrate_Percent) : 0) * 0.01;
            
        damageToProcess -= supportChargedDamage;
        
        // The test is >= 0, so the branch also runs with an empty shield. In that case nothing is
        // subtracted, because shield is 0.
        if (target.CurShield >= 0)
        {
            SuperNumber damageToShieldCaculate = damageToProcess;
            SuperNumber shield = target.CurShield;
            if (damage.ElementDamageTypes.Contains(ElementDamageType.Chaos))
            {
                // For chaos damage, the shield hit is scaled by ChaosDmgMultOnShield_Percent, and
                // the shield is divided by the same factor so leftover damage stays unscaled.
                // Example: at 200%, 100 damage against 150 shield deals 200, which breaks it. 100
                // − 150/2 = 25 then goes on.
                damageToShieldCaculate = caster.UnitStats.GetStatsValue(StatsType.ChaosDmgMultOnShield_Percent) *0.01 * damageToShieldCaculate;
                shield /= caster.UnitStats.GetStatsValue(StatsType.ChaosDmgMultOnShield_Percent) * 0.01;
            }
            DealResourceModifyValueToUnit(target,ResourceType.Shield,-damageToShieldCaculate,caster);
            // A shield that survives absorbed everything. A broken shield only takes its own
            // pre-hit value off the remainder.
            if (target.CurShield > 0)
            {
                damageToProcess = 0;
            }
            else
            {
                damageToProcess -= shield;
            }
        }

        // The penetrating share rejoins here, so it meets the heavy-hit buffers but never the
        // shield.
        damageToProcess += supportChargedDamage;


        //减伤后的伤害给机甲铁壁buff的承伤上限
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IroncladHeavyBuffer))
        {
            // The buffers cap the post-shield hit relative to max HP. Ironclad takes precedence,
            // so at most one buffer applies.
            damageToProcess = ApplyIroncladHeavyHitBuffer(damageToProcess, target.UnitStats.MaxHP);
        }
        else if (IsPlayerCharacterUnit(target)&&_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkHeavyBuffer))
        {
            damageToProcess = ApplyBulwarkHeavyHitBuffer(damageToProcess, target.UnitStats.MaxHP);
        }
        // The element and damage-type triggers below fire once for each matching type, so a hit
        // with several elements fires several events.
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Fire))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.FireDamage, SkillType.None);
        }
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Ice))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.IceDamage, SkillType.None);
        }
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Thunder))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.ThunderDamage, SkillType.None);
        }

        if (damage.DamageTypes.Contains(DamageType.Physical))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.PhysicsDmg, SkillType.None);
        }

        if (damage.DamageTypes.Contains(DamageType.Magical))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.MagicalDmg, SkillType.None);
        }

        if (skill.SkillID == SkillDB.Bleed)
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.BleedDamage, SkillType.None);
        }

        if (this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Terrian))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.TerrainDamage, SkillType.None);
        }
        if (skill.SkillID == SkillDB.Poison)
        {
            // Poison hits give the caster shield equal to PoisonRegenShield, read from
            // casterStats. Player casters may also regain 3% max MP and apply the attack-reduction
            // buff.
            UnitRegen(caster, casterStats.GetStatsValue(StatsType.PoisonRegenShield), ResourceType.Shield);
            if (IsPlayerCharacterUnit(caster))
            {
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonRegenMana))
                {
                    UnitRegen(caster, caster.UnitStats.MaxMP * 0.03f, ResourceType.MP);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonRedAP))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.PoisonRedAP);
                }
            }
        }

        if (skill.SkillID == SkillDB.Ignite)
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.IgniteDamage, SkillType.None);
        }

        // The target's TakeDamage trigger fires before HP is reduced, even when the shield
        // absorbed everything.
        _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeDamage, SkillType.None);
        // Overkill is measured before HP changes. 120 damage against 80 HP gives 40, and the value
        // is negative for non-lethal hits. It feeds scepter storage, OverkillShield and KillEvent.
        SuperNumber damageExceedingCurrentHealth = damageToProcess - target.CurHp;

        // These buff checks are captured before the HP loss, so the kill rewards below use the
        // buffs the target had when struck.
        bool electricRecovery = skill.ContainsSupportGem(SupportGemDB.ElectricRecoverySup)&& target.UnitBuffs.HasBuff(BuffDB.ThunderBuff);
        bool reapRecovery = skill.ContainsSupportGem(SupportGemDB.ReapSup)&& target.UnitBuffs.HasBuff(BuffDB.BleedBuff);
        // The final amount is removed from HP, credited to the caster.
        DealResourceModifyValueToUnit(target, ResourceType.HP, -damageToProcess, caster);
        if (isScepterAttack && !target.IsAlive && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.VioletScepterOverkill))
        {
            // Only lethal scepter hits store overkill, to be added to a later scepter direct hit.
            _BattleStatsModel.StoreScepterOverkillDamage(damageExceedingCurrentHealth);
        }

        // This is what HP plus shield actually lost. For example, 50 HP and 30 shield before, 20
        // and 0 after, gives 60. Thorns shield leech then returns 5%, which is 3.
        SuperNumber finalDamageToCalculateResidual = damageToCalculateResidual - target.CurHp - target.CurShield;
        if (IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns)
        {
            if (target.IsAlive && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardArmorBreak))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.ThornguardArmorBreak, skill);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardShieldLeech))
            {
                // The shield leech can fire at most once every half second.
                if (Time.time >= _BattleStatsModel.ThornguardShieldLeechReadyTime)
                {
                    _BattleStatsModel.ThornguardShieldLeechReadyTime = Time.time + 0.5f;
                    UnitRegen(caster, finalDamageToCalculateResidual * 0.05, ResourceType.Shield);
                }
            }
        }
        
        if (target.IsAlive && IsPlayerCharacterUnit(caster) &&
            damage.ElementDamageTypes.Contains(ElementDamageType.Dark) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerDarkConduct))
        {
            // Chance example: ThunderRate 40% against 25% resist gives 40 × 0.75 = 30, rounded up.
            // The clamp turns resist of 100% or more into 0 and keeps negative resist from raising
            // the rate.
            int thunderBuffRate = Mathf.CeilToInt(casterStats.GetStatsValue(StatsType.ThunderRate_Percent)*Mathf.Clamp01(1f-target.UnitStats.GetStatsValue(StatsType.ThunderResist_Percent)*0.01f));
            if (this.GetUtility<Utility>().IsSuccessTrigger(thunderBuffRate))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.ThunderBuff, skill);
            }
        }

        // A living player has a 5-point IsSuccessTrigger roll per hit to regain 5% max shield.
        if (target.IsAlive && IsPlayerCharacterUnit(target) &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakedmgShieldRegen) &&
            this.GetUtility<Utility>().IsSuccessTrigger(5))
        {
            UnitRegen(target, target.UnitStats.MaxShield * 0.05f,ResourceType.Shield);
        }

        // The record receives the damage object, whose value is the amount after pet redirection
        // rather than what reached HP.
        _PlayerModel.DPSStatisticsManager.RecordDamage(caster, target, damage, skill);

        // Every step below needs a living caster. Hits from a null or dead caster stop here,
        // skipping kill rewards, player passives and leech.
        if(caster == null || ! caster.IsAlive)
        {
            return;
        }
        

        // Kill rewards come from casterStats and from the support gem checks captured before the
        // HP loss.
        if (!target.IsAlive)
        {
            if (casterStats.GetStatsValue(StatsType.HpGenKill) > 0)
            {
                UnitRegen(caster, casterStats.GetStatsValue(StatsType.HpGenKill), ResourceType.HP);
            }

            if (casterStats.GetStatsValue(StatsType.MpGenKill) > 0)
            {
                UnitRegen(caster, casterStats.GetStatsValue(StatsType.MpGenKill), ResourceType.MP);
            }

            if (electricRecovery)
            {
                UnitRegen(caster, casterStats.MaxShield*0.04f, ResourceType.Shield);
            }

            if (reapRecovery)
            {
                UnitRegen(caster, casterStats.MaxHP * 0.05f, ResourceType.HP);
            }

            
            // OverkillShield turns the excess from the overkill measurement into shield for the
            // player.
            if (IsPlayerCharacterUnit(caster) && damageExceedingCurrentHealth > 0 &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OverkillShield))
            {
                UnitRegen(caster, damageExceedingCurrentHealth, ResourceType.Shield);
            }

            // 进行药剂充能
            ChargeAllPotions(target.UnitType, skill);

            if (IsPlayerCharacterUnit(caster))
            {
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SoulHarvest))
                {
                    _BuffSystem.AddBuff(caster, caster, BuffDB.SoulHarvest);
                }
            }
            if (IsPlayerCharacterUnit(caster)
                &&  _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjKillRegen)
                && this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).IsProjectile
               )
            {
                // 随机选一个敌方目标
                int targetIndex = GetRandomActiveIndex(false);
                // An index of -1 means no active enemy was found. Otherwise a new projectile of
                // the same skill flies from the killer to that enemy.
                if (targetIndex != -1)
                {
                    this.SendEvent<GenerateProjectileEvent>(
                        new GenerateProjectileEvent(
                            caster.BattlePosition,
                            _BattleStatsModel.EnemyUnits[targetIndex].BattlePosition,
                            skill,
                            this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID))
                    );
                }
            }
            // KillEvent carries the overkill amount and the hit's element types.
            this.SendEvent<KillEvent>(new KillEvent(caster, target,damageExceedingCurrentHealth, damage.ElementDamageTypes,skill));
        }

        if (IsPlayerCharacterUnit(target))
        {
            if (damage.IsBlocked)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockStun) &&
                    this.GetUtility<Utility>().IsSuccessTrigger(CalculateBlockStunChance(
                        target.UnitStats.GetStatsValue(StatsType.StunRateEnhance_Percent), caster.UnitStats.GetStatsValue(StatsType.StunResist_Percent)
                    )))
                {
                    _BuffSystem.AddBuff(target, caster, BuffDB.StunBuff);
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockBaseAtk))
                {
                    // BlockBaseAtk answers every block with the main-hand skill cast at the
                    // attacker, passing 0 as the value.
                    CastSkill(target, caster.BattlePosition,
                        this.GetSystem<SkillSystem>().GetMainHandSkillInstance(), 0);
                }  
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenArmorShield))
            {
                if (skill.SkillType == SkillType.NormalAttack)
                {
                    // Each normal attack taken restores shield equal to 5% of armor, rounded to a
                    // whole number.
                    UnitRegen(target,Mathf.RoundToInt(target.UnitStats.GetStatsValue(StatsType.Armor)*0.05f),
                        ResourceType.Shield);
                }
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InjureRegenHpPotion))
            {
                if (target.IsInjured())
                {
                    // Example: a potion with MaxCharge 10 gains 3 charges while the player is
                    // injured.
                    int extraCharge = Mathf.RoundToInt((float)GetPotion(true).MaxCharge * 0.30f);
                    ChargePotion(extraCharge, 0);
                }
            }
        }


        bool activateVampirism = false;
        // Normal attacks always leech. Player-only passives below can enable leech for active,
        // click and thorns hits.
        if(skill.SkillType == SkillType.NormalAttack)
        {
            activateVampirism = true;
        }
        float lifeStealEfficiency = 1;
        if (IsPlayerCharacterUnit(caster))
        {
            if (skill.SkillType == SkillType.ActiveSkill &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ActiveSkillLifeSteal))
            {
                activateVampirism = true;
            }

            if (skill.SkillType == SkillType.ClickAttack &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickLifeSteal) &&
                this.GetUtility<Utility>().IsSuccessTrigger(5))
            {
                activateVampirism = true;
            }

            if (skill.SkillID == SkillDB.Thorns && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThronsLifeSteal))
            {
                activateVampirism = true;
                // Thorns leech runs at a tenth of normal efficiency.
                lifeStealEfficiency =  0.1f;
            }

            if (skill.SkillID == SkillDB.Ignite)
            {
                UpdateAutoCastSkillEnergyPool(GenEnergyType.IgniteDamage, 1);
            }

            if ( _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HitStunRegenHp))
            {
                if (this.GetSystem<BuffSystem>().IsStunnedForCondition(target, skill))
                {
                    // HitStunRegenHp heals the player 1% of max HP for each hit on a target
                    // IsStunnedForCondition accepts.
                    UnitRegen(caster, caster.UnitStats.MaxHP*0.01f,ResourceType.HP);
                }
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosEleEffect) && damage.ElementDamageTypes.Contains(ElementDamageType.Chaos) &&
                this.GetUtility<Utility>().IsSuccessTrigger(25))
            {
                int[]effectBuffIds = {BuffDB.Ignite, BuffDB.ThunderBuff, BuffDB.FreezeBuff, BuffDB.DarkBuff };
                // One of four elemental buffs is picked uniformly at random for a chaos hit that
                // passes the 25-point roll.
                int triggerBuffId = effectBuffIds[UnityEngine.Random.Range(0, effectBuffIds.Length)];
                this.GetSystem<BuffSystem>().AddBuff(caster, target, triggerBuffId, skill);
            }

            if ( _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMark)&&this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Projectile))
            {
                int markChance = 5;
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMarkEnhance))
                {
                    // The projectile mark roll is 5, or 15 with the enhancement.
                    markChance += 10;
                }
                if (this.GetUtility<Utility>().IsSuccessTrigger(markChance))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.ProjMarkTrigger);
                }
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetAtkNoDodge) && damage.IsCritical &&
                skill.SkillType == SkillType.NormalAttack)
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.PetAtkNoDodge);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.Tetanus))
            {
                if (target.UnitBuffs.HasBuff(BuffDB.BleedBuff))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.Tetanus);
                }
            }
        }

        if (activateVampirism)
        {
            // Leech is based on damageToProcess, the amount that reached HP after shield and
            // buffers, and not on the original hit.
            SuperNumber lifeStealAmount = caster.GetLifeStealAmount(damageToProcess, lifeStealEfficiency, casterStats);
            if (lifeStealAmount > 0)
            {
                UnitRegen(caster, lifeStealAmount,
                    ResourceType.HP);
                if (caster.UnitType == BattleUnitType.PlayerPet)
                {
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetLSShare))
                    {
                        // With PetLSShare, pet leech heals the player by the same amount on top of
                        // healing the pet.
                        UnitRegen(GetPlayerUnit(), lifeStealAmount,
                            ResourceType.HP);
                    }
                }
            }
            else if (lifeStealAmount < 0)
            {
                // A negative leech result drains the caster's HP directly, with no heal event.
                DealResourceModifyValueToUnit(caster, ResourceType.HP, lifeStealAmount);
            }
        }

        // && binds tighter than ||, so mana steal applies to any normal attack, to player active
        // skills with ActiveSkillMagicSteal, or to pet active skills with PetSkillMpSteal.
        if (skill.SkillType == SkillType.NormalAttack || (IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.ActiveSkill &&
                                                          _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ActiveSkillMagicSteal)
                                                          || caster.UnitType == BattleUnitType.PlayerPet && skill.SkillType == SkillType.ActiveSkill && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSkillMpSteal)))
        {
            SuperNumber manaStealAmount = caster.GetManaStealAmount(damageToProcess, casterStats);
            if (manaStealAmount > 0)
            {
                UnitRegen(caster, manaStealAmount,
                    ResourceType.MP);
            }
            else if (manaStealAmount < 0)
            {
                DealResourceModifyValueToUnit(caster, ResourceType.MP, manaStealAmount);
            }
        }
    }


    /// <summary>
    /// Restores a resource to a living unit and does nothing for null or dead units. Only HP
    /// restores raise a heal event, and the change is applied without a source unit.
    /// </summary>
    public void UnitRegen(BattleUnit target, SuperNumber regenAmount, ResourceType resourceModifyType)
    {
        if (target == null || !target.IsAlive)
        {
            return;
        }
        if (resourceModifyType == ResourceType.HP)
        {
            this.SendEvent<BattleUnitHealEvent>(new BattleUnitHealEvent(target, regenAmount));
        }
        
        DealResourceModifyValueToUnit(target, resourceModifyType, regenAmount);
    }

}
