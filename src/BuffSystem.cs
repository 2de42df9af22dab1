/*
 * Applies, refreshes, advances and removes buffs on battle units, and derives their durations,
 * layer caps and strengths from the caster's stats and the player's special effects. AddBuff is
 * the entry point for applying a buff. It filters the request, resolves oil and ignite reactions,
 * builds an instance through GenerateBuffInstance, stores or refreshes it in the owner's
 * UnitBuffs, toggles player condition stats and may call itself for follow-on buffs. Each frame
 * UpdateBuffStatusPerFrame walks the player, enemy and dummy units to advance cooldowns, stun
 * thorns, periodic ticks and durations, then expires buffs through RemoveBuff, which undoes
 * condition stats and aura spreading. Aura sources are shared through BattleStatsModel's per-side
 * dictionaries, and the cached models are only set once OnInit has run.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuffSystem : AbstractSystem
{
    /// <summary>
    /// Shared battle state: unit arrays, the per-side aura dictionaries, player battle stats and
    /// the shield throttle timestamp used when thunder is applied.
    /// </summary>
    private BattleStatsModel _BattleStatsModel = null;
    /// <summary>
    /// Its PlayerStats.SpecialEffects set gates most of the player-specific branches in this class.
    /// </summary>
    private PlayerModel _PlayerModel = null;
    protected override void OnInit()
    {
        // Both fields stay null until this runs, so the methods below depend on the system being
        // initialised first.
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    public BuffSO GetBuffSO(int buffId)
    {
        // No existence check is made here; an unknown ID fails in the lookup itself.
        return this.GetModel<GameDBModel>().BuffDB.Buffs[buffId];
    }
    
    /// <summary>
    /// Feeds the auto-cast energy pool when a player character lands stun, frozen, thunder or dark
    /// on an enemy-displayed unit. Stun passes its duration as the amount and the other three pass
    /// 1.0, so a 2.5 s stun adds 2.5 and a thunder adds 1.0.
    /// </summary>
    public void AutoCastEnergyInc(BattleUnit caster,BattleUnit buffOwner,int buffId,float buffDuration)
    {
        var bms = this.GetSystem<BattleManageSystem>();
        if (bms.IsPlayerCharacterUnit(caster))
        {
            GenEnergyType genType = GenEnergyType.None;
            float duration = 1.0f; 
            if (buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
            {
                if (buffId == BuffDB.StunBuff)
                {
                    genType = GenEnergyType.Stun;
                    duration = buffDuration;
                }
                if (buffId == BuffDB.FrozenBuff)
                {
                    genType = GenEnergyType.FrozenTarget;
                }
                if (buffId == BuffDB.ThunderBuff)
                {
                    genType = GenEnergyType.ThunderTarget;
                }
                if (buffId == BuffDB.DarkBuff)
                {
                    genType = GenEnergyType.Dark;
                }
                // Any other buff ID leaves the type at None and the pool is left untouched.
                if(genType == GenEnergyType.None) return;
                bms.UpdateAutoCastSkillEnergyPool(genType, duration);
            }
        }
    }

    /// <summary>
    /// Main entry for applying a buff. It checks for dead units, blocked buffs, the plague cap and
    /// player immunities, then handles element reactions and refreshes or adds the instance, then
    /// runs the follow-on effects. It calls itself for chained buffs. isTemp (soul skill and
    /// legendary buffs granted at battle start) and isAddPlague (plague spread copies) only mark
    /// where a call comes from; such buffs are added like any other.
    /// </summary>
    public void AddBuff(BattleUnit caster ,BattleUnit buffOwner,int buffId,
        SkillInstance addBuffSkill = null,float duration = 0,int layer = 1,int buffmodifiedValue = 0, bool allowTempleStunPropagation = true,
        bool isTemp = false, bool isAddPlague = false)
    {
        // The SO is needed by CanAddBuff, the cooldown and duration steps below; a null or dead
        // caster or owner ends the call before any event is sent.
        var buffSO = GetBuffSO(buffId);
        if(caster == null || buffOwner == null || !caster.IsAlive || !buffOwner.IsAlive) return;
        if(!buffOwner.UnitBuffs.CanAddBuff(buffSO)) return;
        // The plague cap is checked only for the three plague IDs; see CanAddPlagueBuff for the
        // counting rule.
        if (IsPlagueBuff(buffId) && !CanAddPlagueBuff(caster, buffOwner, buffId)) return;
        BattleManageSystem bms = this.GetSystem<BattleManageSystem>();
        
        // These immunities apply only when the owner is a player character, and each one returns
        // before ApplyBuffEvent is sent.
        if (bms.IsPlayerCharacterUnit(buffOwner))
        {
            // With StatsResistElement the player ignores an element whose matching attribute is
            // strictly the highest, as decided by IsImmuneEffect.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.StatsResistElement) && IsImmuneEffect(buffOwner.UnitStats, buffId)) return;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnorePoison) && buffId == BuffDB.PoisonBuff) return;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreIgnite) && buffId == BuffDB.Ignite) return;
        }

        // Ignite from a pet or summon is reattributed to the player unit when the matching special
        // effect is present, so duration, ignite damage and every later caster check use the
        // player's stats.
        if (buffId == BuffDB.Ignite)
        {
            if ((caster.UnitType == BattleUnitType.PlayerPet && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetIgniteAsPlayerCast)) ||
                (caster.UnitType == BattleUnitType.PlayerSummon && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonIgniteAsPlayer)))
            {
                caster = bms.GetPlayerUnit();
            }
        }

        // Sent after all filters but before the oil reaction, so listeners see the application
        // even when oil consumes it and returns below.
        this.SendEvent(new ApplyBuffEvent(caster,buffOwner,buffId));



        // Oil landing on an ignited target explodes at once: the player unit casts OilExplode at
        // the owner's position and the oil buff itself is never added.
        if (buffId == BuffDB.OilBuff && buffOwner.UnitBuffs.HasBuff(BuffDB.Ignite))
        {
            this.SendEvent(new UnitCastEvent(bms.GetPlayerUnit(), buffOwner.BattlePosition,
                   new SkillInstance(SkillDB.OilExplode,  1,  SkillType.ActiveSkill),  SuperNumber.Zero));
            return;
        }
        else if (buffId == BuffDB.Ignite && buffOwner.UnitBuffs.HasBuff(BuffDB.OilBuff))
        {
            // Ignite landing on an oiled target also explodes, strips the oil and then carries on,
            // so the ignite is still applied.
            this.SendEvent(new UnitCastEvent(bms.GetPlayerUnit(), buffOwner.BattlePosition,
                   new SkillInstance(SkillDB.OilExplode, 1, SkillType.ActiveSkill), SuperNumber.Zero));
            this.RemoveBuff(buffOwner,BuffDB.OilBuff);
        }
        
        // The owner's cooldown for this SO starts on both the new and the refresh path.
        buffOwner.UnitBuffs.StartBuffCoolDown(buffSO);
        
        // Computed once and reused for the refresh, the new instance, stun propagation and
        // auto-cast energy.
        var finalDuration = GenerateBuffDuration(duration, buffSO, bms.IsPlayerCharacterUnit(caster), caster.UnitStats, buffOwner.UnitStats, addBuffSkill);
        
        if (buffId == BuffDB.FreezeBuff)
        {
            // ExtraFreezeLayer adds stacks per application. For example, layer 1 with
            // ExtraFreezeLayer 2 applies 3 stacks, and GenerateBuffInstance later clamps the
            // result to MaxLayer.
            layer += caster.UnitStats.GetStatsValue(StatsType.ExtraFreezeLayer);
            // TriggerBuffEvent runs the caster's own event-trigger buffs and may remove buffs the
            // caster set to be consumed by this event.
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyFreezeBuff);
        }

        if (buffId == BuffDB.ThunderBuff)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyThunderBuff);
        }

        if (buffId == BuffDB.DarkBuff)
        {
            // With DarkClick, every dark applied by a player character also makes the player unit
            // cast the current click skill at the target.
            if (bms.IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick))
            {
                this.SendEvent(new UnitCastEvent(bms.GetPlayerUnit(), buffOwner.BattlePosition,
                    this.GetSystem<SkillSystem>().GetClickSkillInstance(), SuperNumber.Zero));
            }    
            // Dark applied by the ExtraDark skill skips the ApplyDarkBuff triggers; any other
            // source, including a null skill, fires them.
            if (addBuffSkill == null || addBuffSkill.SkillID != SkillDB.ExtraDark)
            {
                TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyDarkBuff);
            }
        }

        // For Ignite and Poison the passed value is replaced by a stat-derived one, ArmorBreak is
        // scaled by its support gem, and any other ID passes through rounded up.
        buffmodifiedValue = GetBuffModifiedValue(caster.UnitStats, buffId, addBuffSkill, buffmodifiedValue, buffOwner.UnitBuffs, bms.IsPlayerCharacterUnit(caster));

        if (buffId == BuffDB.Ignite)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyIgniteBuff);
        }

        if (buffId == BuffDB.CompleteArmorBreak)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyCompleteArmorBreak);
        }

        BuffInstance buffInstance = null;
        
        // Refresh path: a fresh instance is still built so that its modifiers, after the armor
        // split, can be handed to RefreshBuff together with the stored instance.
        if (buffOwner.UnitBuffs.HasBuff(buffId))
        {
            // Matched by SO reference, so it finds the same entry that HasBuff reported for this
            // ID.
            buffInstance = buffOwner.UnitBuffs.ActiveBuffs.Find(b => b.BuffSO == buffSO);
            var newBuff = GenerateBuffInstance(caster, buffSO, addBuffSkill,
                finalDuration, layer, buffmodifiedValue, buffOwner);
            // TryAddArmorBreak may move armor reductions into a separate ArmorBreak buff before
            // CalArmorBreak checks the ArmorBreak case for a complete break.
            TryAddArmorBreak(newBuff, caster, buffOwner);
            CalArmorBreak(newBuff, caster, buffOwner);
            // The modified value passed here is scaled by the duration extend rate; for example,
            // 40 with a rate of 1.5 becomes 60 after rounding.
            buffOwner.UnitBuffs.RefreshBuff(buffInstance, finalDuration, layer, Mathf.RoundToInt(buffmodifiedValue * CalculateDurationExtendRate(buffSO, caster.UnitStats)), newBuff);
            this.SendEvent(new BuffUpdateEvent(buffOwner, buffInstance));

            // Only a reapplication fires ReapplyThunderBuff; ApplyThunderBuff has already fired
            // earlier for both paths.
            if (buffId == BuffDB.ThunderBuff)
            {
                TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ReapplyThunderBuff);
            }
        }
        else
        { 
            // New path: the instance is built, split for armor and stored before the aura and
            // condition bookkeeping, which need it present on the owner.
            buffInstance = GenerateBuffInstance(caster, buffSO, addBuffSkill, 
                finalDuration, layer, buffmodifiedValue, buffOwner);
            TryAddArmorBreak(buffInstance, caster, buffOwner);
            CalArmorBreak(buffInstance, caster, buffOwner);
            buffOwner.UnitBuffs.AddBuff(buffInstance);
            // Aura buffs also register their source position and spread the linked buff to allies
            // through AddAuraBuff.
            if(buffInstance.BuffType == BuffType.AuraBuff) this.AddAuraBuff(buffOwner,buffId);

            // Condition stats are switched on only when a buff is newly added to a player
            // character; RemoveBuff switches the matching ones off. Potions set both their own
            // condition and the shared WhenUsingPotion.
            if (bms.IsPlayerCharacterUnit(buffOwner))
            {
                if (buffId == BuffDB.RageBuff)
                {
                    bms.AddConditionStats(StatsConditionType.RageActive, ref buffOwner.UnitStats);
                }
                if (buffId == BuffDB.MagicSurge)
                {
                    bms.AddConditionStats(StatsConditionType.MagicSurgeActive, ref buffOwner.UnitStats);
                }
                if (buffId == BuffDB.HpPotionBuff)
                {
                    bms.AddConditionStats(StatsConditionType.WhenUsingHpPotion, ref buffOwner.UnitStats);
                    bms.AddConditionStats(StatsConditionType.WhenUsingPotion, ref buffOwner.UnitStats);
                }
                if (buffId == BuffDB.MpPotionBuff)
                {
                    bms.AddConditionStats(StatsConditionType.WhenUsingMpPotion, ref buffOwner.UnitStats);
                    bms.AddConditionStats(StatsConditionType.WhenUsingPotion, ref buffOwner.UnitStats);
                }
                if(IsControlBuff(buffId))bms.AddConditionStats(StatsConditionType.BeControlled, ref buffOwner.UnitStats);
                if(buffId == BuffDB.Ignite) bms.AddConditionStats(StatsConditionType.IsIgnite, ref buffOwner.UnitStats);
                // HasBuff is added for any newly added positive buff; RemoveBuff clears it only
                // once no positive buff remains.
                if(buffSO.Config.IsBuff)bms.AddConditionStats(StatsConditionType.HasBuff, ref buffOwner.UnitStats);
                if(buffId == BuffDB.KeenEyeBuff)bms.AddConditionStats(StatsConditionType.KeenEyeActive, ref buffOwner.UnitStats);
                if (buffId == BuffDB.FrozenBuff) bms.AddConditionStats(StatsConditionType.BeFrozen, ref buffOwner.UnitStats);
            }
            
            // BuffAddEvent is sent only for new instances; refreshes report through the
            // BuffUpdateEvent above.
            this.SendEvent(new BuffAddEvent(buffOwner, buffId));
            if (buffId == BuffDB.StunBuff)
            {
                // Only newly added stuns reach the temple handler, which receives the final
                // duration and the caller's propagation flag.
                TempleSkillEffect.OnStunAdded(this, caster, buffOwner, finalDuration, allowTempleStunPropagation);
            }
        }

        // Buffs from auto-released skills do not charge the auto-cast pool; a null skill still
        // does.
        if ((addBuffSkill == null || !addBuffSkill.IsAutoRelease))
        {
            AutoCastEnergyInc(caster, buffOwner, buffId, finalDuration);
        }

        // buffInstance is either the refreshed or the new instance. When freeze reaches its max
        // layer it is removed and turned into Frozen, so with MaxLayer 5 the fifth stack converts.
        if (buffId == BuffDB.FreezeBuff)
        {
            if (buffInstance.Layer == buffInstance.MaxLayer)
            {
                RemoveBuff(buffOwner,BuffDB.FreezeBuff);
                // A player character with IgnoreFrozen loses the freeze stacks but receives no
                // Frozen.
                if (!bms.IsPlayerCharacterUnit(buffOwner) || !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreFrozen))
                {
                    // Recursive call; Frozen's duration then goes through GenerateBuffDuration
                    // with the caster's IceEffectEnhance.
                    AddBuff(caster, buffOwner, BuffDB.FrozenBuff);
                    TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.FrozeTarget);
                }
            }
        }

        if (bms.IsPlayerCharacterUnit(buffOwner))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonEleResist))
            {
                if (buffId == BuffDB.PoisonBuff)
                {
                    // Poison got past the checks above, so it is present on the owner, and the
                    // resist buff copies its current duration.
                    var poisonDuration = buffOwner.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff).CurrentDuration;
                    AddBuff(buffOwner, buffOwner, BuffDB.PoisonEleResist, duration: poisonDuration);
                }
            }
            // Special effects are recomputed after any application on a player character,
            // refreshes included.
            CalEffects(buffOwner.UnitStats as PlayerStats);
        }
        
        if (addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ProtectiveWarCrySup))
        {
            // The ProtectiveWarCrySup companion buff lasts as long as the buff just applied or
            // refreshed on the owner.
            var warCryDuration = buffOwner.UnitBuffs.GetBuffInstance(buffId).CurrentDuration;
            AddBuff(buffOwner, buffOwner, BuffDB.ProtectiveWarCrySup, duration: warCryDuration);
        }

        if (bms.IsPlayerCharacterUnit(caster))
        {
            // Ignite, freeze or thunder from a player character can grant ElementPattern to the
            // caster and restore 5% of max shield, so 400 max shield gives 20.
            if (buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff || buffId == BuffDB.ThunderBuff )
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementPattern))
                {
                    AddBuff(caster, caster, BuffDB.ElementPattern, addBuffSkill);
                }
                
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementEffectRegenShield))
                {
                    bms.UnitRegen(caster, caster.UnitStats.MaxShield * 0.05f,ResourceType.Shield);
                }
            }

            if (buffId == BuffDB.ThunderBuff && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperThunderInfusion))
            {
                // Only sets a ready flag on the shared BattleStatsModel.
                this.GetModel<BattleStatsModel>().OathkeeperThunderInfusionReady = true;
            }

            if (buffId == BuffDB.ThunderBuff && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerConductiveShield))
            {
                var bsm = this.GetModel<BattleStatsModel>();
                // Throttled by Time.time to at most once per 0.5 s, restoring 2% of max shield
                // each time.
                if (Time.time >= bsm.LightbringerConductiveShieldReadyTime)
                {
                    bsm.LightbringerConductiveShieldReadyTime = Time.time + 0.5f;
                    bms.UnitRegen(caster, caster.UnitStats.MaxShield * 0.02f, ResourceType.Shield);
                }
            }
        }

        // Element buffs applied by the player's pet also add PetHunt to the same target when the
        // PetHunt effect is present.
        if (caster.UnitType == BattleUnitType.PlayerPet && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetHunt)) 
        {
            if (buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff || buffId == BuffDB.ThunderBuff || buffId == BuffDB.DarkBuff)
            {
                AddBuff(caster, buffOwner, BuffDB.PetHunt, addBuffSkill);
            }
        }
        
        
        
    }

    /// <summary>
    /// Returns a multiplier. Positive buffs use the caster's BuffLastTime_Percent, plus
    /// RageLastTime_Percent for rage, as the whole percentage. Other buffs start at 100, periodic
    /// ones replace it with ConsistentDuration_Percent, and bleed adds its bonus above 100. For
    /// example, a periodic bleed with 120 and 130 gives 150, so 1.5.
    /// </summary>
    public float CalculateDurationExtendRate(BuffSO buff,UnitStats casterStats)
    {
        if (buff.Config.IsBuff)
        {
            var rate = casterStats.GetStatsValue(StatsType.BuffLastTime_Percent);
            if (buff.Config.BuffID == BuffDB.RageBuff)
            {
                rate += casterStats.GetStatsValue(StatsType.RageLastTime_Percent);
            }

            return rate * 0.01f;
        }
        var baseValue = 100;
        if (buff.Config.BuffType == BuffType.PeriodicEffectBuff)
        {
            baseValue = casterStats.GetStatsValue(StatsType.ConsistentDuration_Percent);
        }

        if (buff.Config.BuffID == BuffDB.BleedBuff)
        {
            baseValue += casterStats.GetStatsValue(StatsType.BleedDuration_Percent) - 100;
        }
        return baseValue * 0.01f;
    }
    
    public float GenerateBuffDuration(float duration, BuffSO buffSO,bool isPlayer, UnitStats casterStats, UnitStats targetStats = null, SkillInstance addBuffSkill = null)
    {
        int buffID = buffSO.Config.BuffID;
        // Zero means the config's default duration; potion and poison overwrite the duration below
        // regardless of what was passed.
        duration = duration == 0 ? buffSO.Config.Duration : duration;
        
        // Hammer stun bonus: +1 s only when the caster is a player character wearing a hammer and
        // has the matching effect.
        if (buffID == BuffDB.StunBuff && isPlayer && this.GetSystem<ItemManageSystem>().IsPlayerWearWeapon(EquipmentType.Weapon_Hammer) &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EquipHammerStunLonger))
        {
            duration += 1;
        }

        if (buffID == BuffDB.FrozenBuff)
        {
            // IceEffectEnhance lengthens Frozen proportionally; 50 turns 2 s into 3 s.
            duration *= (1 + casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent) * 0.01f);
        }

        if (buffID == BuffDB.HpPotionBuff || buffID == BuffDB.MpPotionBuff)
        {
            duration = buffSO.Config.Duration;
            // Potion rates come from the player's battle stats whatever the caster: specific 120
            // plus general 110 minus 100 gives 130, so ×1.3.
            int durationRate = (buffID == BuffDB.HpPotionBuff)
                ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionDuration_Percent)
                : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionDuration_Percent);
            durationRate += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionDuration_Percent) - 100;
            duration *= durationRate * 0.01f;
        }

        if (buffID == BuffDB.PoisonBuff)
        {
            // Poison scales in whole steps because the percentage is rounded up: 100 gives ×1, 101
            // to 200 give ×2.
            duration = buffSO.Config.Duration *
                       Mathf.CeilToInt(casterStats.GetStatsValue(StatsType.PoisonDuration_Percent) * 0.01f);
        }

        if (addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ProlongedSup))
        {
            duration *= 1.25f;
        }

        if (IsControlBuff(buffID) && targetStats != null)
        {
            // The target's reduction is clamped to a factor between 0.01 and 1; 30% reduction
            // gives 0.7, 150% gives 0.01, and a negative value gives 1.
            var controlTimeReduction = Mathf.Clamp((100 - targetStats.GetStatsValue(StatsType.ControlTimeReduction_Percent)) * 0.01f, 0.01f, 1);
            duration *= controlTimeReduction;
        }
        
        // Traced example: Frozen 2 s with IceEnhance 50 gives 3, a 20% control reduction gives
        // 2.4, and an extend rate of 1.0 leaves 2.4.
        return duration * CalculateDurationExtendRate(buffSO, casterStats);
    }
    
    /// <summary>
    /// Applies only to ArmorBreak and expects its first modifier to hold the armor reduction that
    /// GenerateBuffInstance wrote.
    /// </summary>
    public void CalArmorBreak(BuffInstance buffInstance,BattleUnit caster, BattleUnit buffOwner)
    {
        if (buffInstance.BuffSO.Config.BuffID == BuffDB.ArmorBreak)
        {
            var statsBuffInstance = buffInstance as StatsBuffInstance;
            var CAB = caster.UnitStats.GetStatsValue(StatsType.CompleteArmorBreakRate_Percent);
            // A break at least as large as the owner's armor, or a CompleteArmorBreakRate roll,
            // makes it complete. Random.Range with ints yields 0 to 99, so a rate of 25 succeeds a
            // quarter of the time and 100 or more always succeeds.
            if (Mathf.Abs(statsBuffInstance.StatsModifiers[0].Value) >= buffOwner.UnitStats.GetStatsValue(StatsType.Armor)  || 
                (CAB > 0 && (Random.Range(0, 100) < CAB)))
            {
                // The reduction is clamped to exactly the owner's armor; with armor 80 and -100 it
                // becomes -80 before CompleteArmorBreak is added.
                statsBuffInstance.StatsModifiers[0].Value = -buffOwner.UnitStats.GetStatsValue(StatsType.Armor);
                AddBuff(caster, buffOwner, BuffDB.CompleteArmorBreak);
            }
        }
    }
    
    /// <summary>
    /// Registers the owner's position as a source of this aura on its side. Only the first source
    /// spreads the linked buff; later sources just join the set and return, because allies already
    /// carry the buff.
    /// </summary>
    public void AddAuraBuff(BattleUnit buffOwner,int auraBuffId)
    {
        var auraBuffSO = GetBuffSO(auraBuffId) as AuraBuffSO;

        // The side is taken from DisplayType, not from IsPlayerCharacterUnit.
        bool isPlayer = buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        var auraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        if (auraBuffDict.ContainsKey(auraBuffSO.Config.BuffID))
        {
            auraBuffDict[auraBuffSO.Config.BuffID].Add(buffOwner.BattlePosition.Position);
            return;
        }
        else
        {
            // Positions are kept in a HashSet, so the same source registered twice counts once.
            auraBuffDict.Add(auraBuffSO.Config.BuffID,new HashSet<int>(){buffOwner.BattlePosition.Position});
        }

        var bms = this.GetSystem<BattleManageSystem>();
        // Every living unit in the array for this side flag receives the linked buff with the aura
        // owner as caster, skipping the owner unless IsIncludeSelf is set.
        var units = bms.GetTargetBattleUnits(isPlayer);
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                if (units[i].BattlePosition == buffOwner.BattlePosition && !auraBuffSO.IsIncludeSelf)
                {
                    continue;
                }

                if (units[i] != null && units[i].IsAlive)
                {
                    AddBuff(buffOwner, units[i], auraBuffSO.AuraAddBuff.Config.BuffID);
                }
            }
        }
    }

    public bool IsElementBuff(int buffId)
    {
        return buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff||
               buffId == BuffDB.ThunderBuff || buffId == BuffDB.DarkBuff;
    }

    /// <summary>
    /// Brings a unit joining a side under every aura already active there, using a registered
    /// source as caster.
    /// </summary>
    public void InitNewUnitAuraBuff(BattleUnit newUnit)
    {
        bool isPlayer = newUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        var auraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        foreach (var auraBuffKey in auraBuffDict.Keys)
        {
            var auraBuff = GetBuffSO(auraBuffKey) as AuraBuffSO;
            // The new unit is skipped only when it is the sole source of that aura and the aura
            // excludes self; in any other case it gets the linked buff.
            if (!auraBuffDict[auraBuffKey].Contains(newUnit.BattlePosition.Position) 
                || auraBuff.IsIncludeSelf || auraBuffDict[auraBuffKey].Count != 1)
            {
                // The chosen source follows HashSet enumeration order.
                int validPosition = auraBuffDict[auraBuffKey].First();
                // On the enemy side, position 16 resolves to DummyUnit instead of the EnemyUnits
                // array.
                BattleUnit validUnit = isPlayer ? _BattleStatsModel.PlayerUnits[validPosition] :
                    (validPosition == 16 ? _BattleStatsModel.DummyUnit : _BattleStatsModel.EnemyUnits[validPosition]);
                AddBuff(validUnit, newUnit, auraBuff.AuraAddBuff.Config.BuffID);
            }
        }
    }

    /// <summary>
    /// Unregisters the owner as a source, strips the linked buff from every living unit on the
    /// side, and re-adds it from a remaining source if any are left. Removing source 1 from {1, 3}
    /// makes unit 3 the caster of every re-added copy.
    /// </summary>
    public void RemoveAuraBuff(BattleUnit buffOwner, int auraBuffId)
    {
        var auraBuffSO = GetBuffSO(auraBuffId) as AuraBuffSO;

        bool isPlayer = buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        var auraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        if (auraBuffDict.ContainsKey(auraBuffSO.Config.BuffID))
        {
            auraBuffDict[auraBuffSO.Config.BuffID].Remove(buffOwner.BattlePosition.Position);
            var bms = this.GetSystem<BattleManageSystem>();
            var units = bms.GetTargetBattleUnits(isPlayer);
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null && units[i].IsAlive)
                {
                    RemoveBuff(units[i], auraBuffSO.AuraAddBuff.Config.BuffID);
                    if (auraBuffDict[auraBuffSO.Config.BuffID].Count != 0)
                    {
                        int validPosition = auraBuffDict[auraBuffId].First();
                        BattleUnit validUnit = isPlayer ? _BattleStatsModel.PlayerUnits[validPosition] :
                            (validPosition == 16 ? _BattleStatsModel.DummyUnit : _BattleStatsModel.EnemyUnits[validPosition]); 
                        AddBuff(validUnit, units[i], auraBuffSO.AuraAddBuff.Config.BuffID);
                    }
                }
            }

            // The key is dropped once no source remains, so a later AddAuraBuff spreads again as
            // the first source.
            if (auraBuffDict[auraBuffSO.Config.BuffID].Count == 0)
            {
                auraBuffDict.Remove(auraBuffSO.Config.BuffID);
            }
        }
    }

    /// <summary>
    /// Picks the instance class from the SO subtype, sets its max layer and clamps the starting
    /// layer. Only stat buffs receive extra modifiers and enhance scaling here.
    /// </summary>
    public BuffInstance GenerateBuffInstance(BattleUnit caster, BuffSO buff,SkillInstance addBuffSkill, 
        float duration = 0, int layer = 1, int buffmodifiedValue = 0, BattleUnit target = null)
    {
        BuffInstance ret = null;
        var bms = this.GetSystem<BattleManageSystem>();
        bool isPlayer = bms.IsPlayerCharacterUnit(caster);

        // Computed before construction so the layer clamp at the end uses stat-adjusted caps.
        int maxLayer = GetBuffMaxLayer(buff, caster.UnitStats,isPlayer);

        if (buff is PeriodicEffectBuffSO)
        {
            ret = new PeriodicBuffInstance(caster,buff,addBuffSkill,duration,layer, buffmodifiedValue);
        }
        else if (buff is StatBuffSO)
        {
            ret = new StatsBuffInstance(caster,buff as StatBuffSO,addBuffSkill,duration,layer);

            // ArmorBreak's first modifier takes the value worked out by GetBuffModifiedValue or
            // TryAddArmorBreak.
            if (buff.Config.BuffID == BuffDB.ArmorBreak)
            {
                ((StatsBuffInstance)ret).StatsModifiers[0].Value = buffmodifiedValue;
            }

            // Rage from a player character gains extra modifiers for each matching special effect,
            // and FranticRage adds life steal.
            if (buff.Config.BuffID == BuffDB.RageBuff && isPlayer)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageMagicRed))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.MagicDmgReduction_Percent,1,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageArmor))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.Armor,0.01f,ModifierType.Multiply));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageMagicDmg))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.MagicDmg_Percent,1,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageHpRegen))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.HPRegenPerSec_TenTimes,20,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageAttackPower))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.AttackPower,0.01f,ModifierType.Multiply));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageBaseAtk))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.BaseAtkDmg_Percent,0.01f,ModifierType.Multiply));
                }
                if (this.GetSystem<SkillSystem>().IsSoulSkillActive(SkillDB.FranticRage))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.LifeSteal_Percent, 1f, ModifierType.Increase));
                }
            }

            if (buff.Config.BuffID == BuffDB.MagicSurge && isPlayer)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeAtkSpd))
                {
               ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.AttackSpeed_Percent,10,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeCstSpd))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.CastSpeed_Percent,15,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeAP))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.AttackPower,50,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeThunder))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.ThunderDmg_Percent,40,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeFire))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.FireDmg_Percent,40,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeIce))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.IceDmg_Percent,40,ModifierType.Increase));
                }
            }

            if (buff.Config.BuffID == BuffDB.KeenEyeBuff)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyeCritDmg))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.CriticalDmg_Percent,10,ModifierType.Increase));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyeProjDmg))
                {
                    ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.ProjectileDmg_Percent,5,ModifierType.Increase));
                }
            }

            if (buff.Config.BuffID == BuffDB.ProjMark &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMarkEnhance))
            {
                ((StatsBuffInstance)ret).StatsModifiers.Add(new StatsModifier(StatsType.DamageTaken_Percent,30,ModifierType.Increase));
            }

            // isTargetPlayer is true only when a target is given and is a player character; it
            // matters for ReverseFreezeBuff.
            var enhanceValue = GetBuffEnhanceValue(buff, caster.UnitStats, isPlayer, target != null && bms.IsPlayerCharacterUnit(target), addBuffSkill);
            // Every modifier, including the ones appended above, is scaled by the enhance
            // percentage. ArmorBreak -40 with ArmorBreakEnhance 50 becomes -60, and a rage
            // modifier of 1 with RageEnhance 20 becomes 1.2.
            for (int i = 0; i < ((StatsBuffInstance)ret).StatsModifiers.Count; i++)
            {
                ((StatsBuffInstance)ret).StatsModifiers[i].Value *= enhanceValue * 0.01f;
            }
        }
        else if(buff is EventTriggerBuffSO)
        {
            ret = new EventTriggerBuffInstance(caster,buff as EventTriggerBuffSO,addBuffSkill,duration,layer);
        }
        else if(buff is AuraBuffSO)
        {
            ret = new AuraBuffInstance(caster,buff,addBuffSkill,duration,layer);
        }
        else if (buff is DmgChargeBuffSO)
        {
            ret = new DmgChargeBuffInstance(caster, buff as DmgChargeBuffSO, addBuffSkill, duration, layer);
        }

        // Instances created with more layers than the cap, such as boosted freeze stacks, are cut
        // down to it.
        ret.MaxLayer = maxLayer;
        if (ret.Layer > ret.MaxLayer) ret.Layer = ret.MaxLayer;
        return ret;
    }
    
    /// <summary>
    /// Returns a percentage with 100 as neutral. ArmorBreak, thunder and freeze add their stat to
    /// 100, while rage, magic surge and dark reset to 100 plus their stat.
    /// </summary>
    public int GetBuffEnhanceValue(BuffSO buff, UnitStats casterStats, bool isCasterPlayer, bool isTargetPlayer,SkillInstance addBuffSkill)
    {
        int ret = 100;
        if (buff.Config.BuffID == BuffDB.ArmorBreak)
        {
            ret += casterStats.GetStatsValue(StatsType.ArmorBreakEnhance_Percent);
        }
        if (buff.Config.BuffID == BuffDB.ThunderBuff)
        {
            ret += casterStats.GetStatsValue(StatsType.ThunderEffectEnhance_Percent);
        }
        if (buff.Config.BuffID == BuffDB.RageBuff)
        {
            ret = 100 + casterStats.GetStatsValue(StatsType.RageEnhance_Percent);
            var ss = this.GetSystem<SkillSystem>();
            if (isCasterPlayer && ss.IsSoulSkillActive(SkillDB.FranticRage))
            {
                // FranticRage adds its real level plus 15 for player casters, so level 3 adds 18.
                ret += ss.GetActiveSoulSkill(SkillDB.FranticRage).RealLevel + 15;
            }
        }

        if (buff.Config.BuffID == BuffDB.MagicSurge)
        {
            ret = 100 + casterStats.GetStatsValue(StatsType.MagicSurgeEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.DarkBuff)
        {
            ret = 100 + casterStats.GetStatsValue(StatsType.DarkEffectEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.MagicSurge)
        {
            ret = 100 + casterStats.GetStatsValue(StatsType.MagicSurgeEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.DarkBuff)
        {
            ret = 100 + casterStats.GetStatsValue(StatsType.DarkEffectEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.FreezeBuff)
        {
            ret += casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent);
            // With ReverseFreezeBuff, freeze on a player character gets a negated percentage,
            // which flips the sign of its modifiers.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ReverseFreezeBuff) & isTargetPlayer)
            {
                ret *= -1;
            }
        }
        
        if(addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ResearchSup))
        {
            // ResearchSup adds 10% rounded, so 150 becomes 165.
            ret = Mathf.RoundToInt(ret * 1.1f);
        }
        
        return ret;
    }

    /// <summary>
    /// Config max layer plus stat-based extras for poison, player rage and keen eye.
    /// </summary>
    public int GetBuffMaxLayer(BuffSO buffSO, UnitStats casterStats,bool isPlayer)
    {
        var maxLayer = buffSO.Config.MaxLayer;
        if (buffSO.Config.BuffID == BuffDB.PoisonBuff)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.ExtraPoisonLayer);
        }

        if (buffSO.Config.BuffID == BuffDB.RageBuff && isPlayer)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.RageMaxLayer);
        }

        if (buffSO.Config.BuffID == BuffDB.KeenEyeBuff)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.KeenEyeMaxStack);
        }

        if (buffSO.Config.BuffID == BuffDB.BulwarkWall && isPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkWallCapacity))
        {
            // BulwarkWallCapacity sets the cap to 8 for player casters instead of adding to it.
            maxLayer = 8;
        }
        return maxLayer;
    }
    
    public void RemoveBuff(BattleUnit battleUnit, int buffId)
    {
        // Removing ArmorBreak removes CompleteArmorBreak first.
        if (buffId == BuffDB.ArmorBreak && battleUnit != null && battleUnit.IsAlive)
        {
            RemoveBuff(battleUnit, BuffDB.CompleteArmorBreak);
        }
        
        // UnitBuffs.RemoveBuff returns the removed instance; null means nothing was active and no
        // event is sent.
        var buffInstance = battleUnit.UnitBuffs.RemoveBuff(buffId);
        if(buffInstance == null) return;
        if (buffInstance.BuffType == BuffType.AuraBuff)
        {
            RemoveAuraBuff(battleUnit, buffId);
        }

        var bms = this.GetSystem<BattleManageSystem>();
        // Condition stats are rolled back only for the unit returned by GetPlayerUnit.
        if (battleUnit == bms.GetPlayerUnit())
        {
            if (buffId == BuffDB.RageBuff)
            {
                bms.RemoveConditionStats(StatsConditionType.RageActive, ref battleUnit.UnitStats);
            }
            if (buffId == BuffDB.MagicSurge)
            {
                bms.RemoveConditionStats(StatsConditionType.MagicSurgeActive, ref battleUnit.UnitStats);
            }
            // WhenUsingPotion stays while the other potion buff is still active; it is cleared
            // with the last potion.
            if (buffId == BuffDB.HpPotionBuff)
            {
                bms.RemoveConditionStats(StatsConditionType.WhenUsingHpPotion, ref battleUnit.UnitStats);
                if(!battleUnit.UnitBuffs.HasBuff(BuffDB.MpPotionBuff))
                    bms.RemoveConditionStats(StatsConditionType.WhenUsingPotion, ref battleUnit.UnitStats);
            }
            if (buffId == BuffDB.MpPotionBuff)
            {
                bms.RemoveConditionStats(StatsConditionType.WhenUsingMpPotion, ref battleUnit.UnitStats);
                if(!battleUnit.UnitBuffs.HasBuff(BuffDB.HpPotionBuff))
                    bms.RemoveConditionStats(StatsConditionType.WhenUsingPotion, ref battleUnit.UnitStats);
            }
            // BeControlled is cleared only once IsUnitControlled reports no remaining control.
            if (IsControlBuff(buffId) && !bms.IsUnitControlled(battleUnit))
            {
                bms.RemoveConditionStats(StatsConditionType.BeControlled, ref battleUnit.UnitStats);
            }
            if (buffId == BuffDB.Ignite)
            {
                bms.RemoveConditionStats(StatsConditionType.IsIgnite, ref battleUnit.UnitStats);
            }
            // HasBuff is cleared only when the removed buff was positive and no other positive
            // buff is left.
            if (buffInstance.BuffSO.Config.IsBuff && !battleUnit.UnitBuffs.ActiveBuffs.Any(buff => buff.BuffSO.Config.IsBuff))
            {
                bms.RemoveConditionStats(StatsConditionType.HasBuff, ref battleUnit.UnitStats);
            }
            if (buffId == BuffDB.KeenEyeBuff)
            {
                bms.RemoveConditionStats(StatsConditionType.KeenEyeActive, ref battleUnit.UnitStats);
            }
            if (buffId == BuffDB.FrozenBuff)
            {
                bms.RemoveConditionStats(StatsConditionType.BeFrozen, ref battleUnit.UnitStats);
            }
            CalEffects(battleUnit.UnitStats as PlayerStats);
        }
        
        // Sent last, after aura and condition bookkeeping.
        this.SendEvent(new BuffRemoveEvent(battleUnit,buffId));
    }

    /// <summary>
    /// Only stun and frozen count as control, for the BeControlled condition and for control time
    /// reduction.
    /// </summary>
    public bool IsControlBuff(int buffId)
    {
        return buffId == BuffDB.StunBuff || buffId == BuffDB.FrozenBuff;
    }

    /// <summary>
    /// Stateless check for stun combined with the propagation flag.
    /// </summary>
    public static bool ShouldTriggerTempleStunPropagation(int buffId, bool allowTempleStunPropagation)
    {
        return buffId == BuffDB.StunBuff && allowTempleStunPropagation;
    }

    /// <summary>
    /// Treats the unit as stunned for condition checks when it has stun or TempleJudgmentMark, or
    /// when a player normal attack is made with BaseAtkFakeStun.
    /// </summary>
    public bool IsStunnedForCondition(BattleUnit battleUnit, SkillInstance skill = null, bool isPlayerAttack = false)
    {
        return battleUnit != null && (battleUnit.UnitBuffs.HasBuff(BuffDB.StunBuff) ||
               battleUnit.UnitBuffs.HasBuff(BuffDB.TempleJudgmentMark) ||
               (isPlayerAttack && skill != null && skill.SkillType == SkillType.NormalAttack &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkFakeStun)));
    }

    public static void UpdateBuffCooldowns(Dictionary<BuffSO, float> cooldowns, float deltaTime)
    {
        // The keys are copied first because removing entries while enumerating a Dictionary
        // throws; entries that reach zero or below are dropped.
        foreach (var key in new List<BuffSO>(cooldowns.Keys))
        {
            cooldowns[key] -= deltaTime;
            if (cooldowns[key] <= 0)
            {
                cooldowns.Remove(key);
            }
        }
    }

    /// <summary>
    /// Accumulates stunned time per stun instance in PeriodicBuffTimers and returns how many whole
    /// seconds have elapsed, carrying the fraction over. For example, 0.7 stored plus 0.4 gives
    /// 1.1, returns 1 and stores 0.1.
    /// </summary>
    public static int AdvanceThornguardStunTimer(UnitBuffs buffs, float deltaTime, bool enabled)
    {
        var stunBuff = buffs.GetBuffInstance(BuffDB.StunBuff);
        if (stunBuff == null)
        {
            return 0;
        }

        // When disabled, or when the owner is dead, not enemy-displayed or losing the stun, the
        // timer entry is dropped so a later stun starts from zero.
        if (!enabled || !buffs.Owner.IsAlive || buffs.Owner.BattlePosition.DisplayType != BattleUnitDisplayType.Enemy ||
            stunBuff.IsBuffNeedToRemove())
        {
            buffs.PeriodicBuffTimers.Remove(stunBuff);
            return 0;
        }

        buffs.PeriodicBuffTimers.TryGetValue(stunBuff, out var timer);
        // A non-permanent stun contributes at most its remaining duration, so time past its end is
        // not counted.
        timer += Mathf.Max(0, stunBuff.BuffSO.Config.IsPermanent ? deltaTime : Mathf.Min(deltaTime, stunBuff.CurrentDuration));
        // The small epsilon lets a float sum such as 0.9999999 count as a full second.
        var triggerCount = Mathf.FloorToInt(timer + 0.00001f);
        buffs.PeriodicBuffTimers[stunBuff] = Mathf.Max(0, timer - triggerCount);
        return triggerCount;
    }

    /// <summary>
    /// Ticks a periodic buff inside one frame, possibly several times. extraFreq speeds it up:
    /// deltaTime × extraFreq of buff time is spent in steps, each ending at the next trigger or at
    /// expiry.
    /// </summary>
    private void AdvancePeriodicBuff(UnitBuffs buffs, PeriodicBuffInstance buff, float deltaTime)
    {
        var extraFreq = buff.GetExtraFreqValue();
        // A zero interval would make each step zero length and the loop would never advance; buffs
        // stopped here neither tick nor lose duration in this method.
        if (extraFreq <= 0 || buff.TriggerInterval <= 0)
        {
            return;
        }

        var remainingBuffTime = Mathf.Max(0, deltaTime) * extraFreq;
        buffs.PeriodicBuffTimers.TryGetValue(buff, out var timer);
        var effect = (PeriodicEffectBuffSO)buff.BuffSO;

        while (remainingBuffTime > 0 && !buff.IsBuffNeedToRemove())
        {
            // Each step ends at the sooner of the remaining buff time, the next trigger and, for
            // non-permanent buffs, the end of the duration.
            var timeToTrigger = Mathf.Min(remainingBuffTime, Mathf.Max(0, buff.TriggerInterval - timer));
            if (!effect.Config.IsPermanent)
            {
                timeToTrigger = Mathf.Min(timeToTrigger, buff.CurrentDuration);
            }

            // The duration is reduced by the step divided by extraFreq, converting buff time back
            // to the frame's time scale.
            buff.ReduceDuration(timeToTrigger / extraFreq);
            remainingBuffTime -= timeToTrigger;
            timer += timeToTrigger;

            var triggered = timer + 0.00001f >= buff.TriggerInterval;
            // A non-permanent buff that runs out gets one final application even if the interval
            // has not been reached, then the loop stops.
            var expiredAfterTrigger = !effect.Config.IsPermanent && buff.CurrentDuration <= 0.00001f;
            if (expiredAfterTrigger && buff.CurrentDuration > 0)
            {
                buff.ReduceDuration(buff.CurrentDuration / extraFreq);
            }

            if (triggered || expiredAfterTrigger)
            {
                // A trigger carries the overshoot forward; for example, interval 1 with the timer
                // at 1.2 keeps 0.2, while a pure expiry resets to 0.
                timer = triggered ? Mathf.Max(0, timer - buff.TriggerInterval) : 0;
                buffs.PeriodicBuffTimers[buff] = timer;
                // Stored before the effect runs because the effect may kill the owner or remove
                // this buff, which returns early below.
                effect.Effect.ApplyEffect(effect.IsDealToOwnersTarget ? buffs.Owner.Target : buffs.Owner, buff);

                if (!buffs.Owner.IsAlive || !buffs.ActiveBuffs.Contains(buff))
                {
                    return;
                }
            }

            if (expiredAfterTrigger)
            {
                break;
            }
        }

        // Saves the carried-over timer for the next frame when the loop ends without an early
        // return.
        buffs.PeriodicBuffTimers[buff] = timer;
    }

    /// <summary>
    /// Per-unit frame step: cooldowns, thorns from stun, buff timing, then deferred removals, with
    /// re-checks after each step that can change the buff list.
    /// </summary>
    private void _UpdateUnitBuffs(ref UnitBuffs buffs,float deltaTime)
    {
        if (GameCore.GameState.Value != GameStates.Battle) return;
        // Cooldowns advance even when the unit has no active buffs.
        UpdateBuffCooldowns(buffs.BuffCooldowns, deltaTime);
        
        if(buffs.ActiveBuffs.Count == 0) return;

        var applyThornguardStunnedDamage = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardStunnedDamage);
        var bms = this.GetSystem<BattleManageSystem>();
        var player = applyThornguardStunnedDamage ? bms.GetPlayerUnit() : null;
        // With ThornguardStunnedDamage and a living player, each whole second a unit stays stunned
        // makes the player cast Thorns on it, using the Thorns stat as the value.
        var stunTriggerCount = AdvanceThornguardStunTimer(buffs, deltaTime, player != null && player.IsAlive);
        for (int i = 0; i < stunTriggerCount && buffs.Owner.IsAlive && buffs.HasBuff(BuffDB.StunBuff); i++)
        {
            var thornsDmg = player.UnitStats.GetStatsValue(StatsType.Thorns);
            if (thornsDmg > 0)
            {
                bms.CastSkill(player, buffs.Owner.BattlePosition,
                    new SkillInstance(SkillDB.Thorns,1,SkillType.ExtraSkill, true), thornsDmg);
            }
        }
        
        List<BuffInstance> needRemoveBuffs = new List<BuffInstance>();
        // Loops over a snapshot because effects and removals can change ActiveBuffs during the
        // loop.
        foreach (var buff in new List<BuffInstance>(buffs.ActiveBuffs))
        {
            // Skips buffs that an earlier effect in this frame has already removed.
            if(!buffs.ActiveBuffs.Contains(buff)) continue;
            if (buff is PeriodicBuffInstance periodicBuff)
            {
                AdvancePeriodicBuff(buffs, periodicBuff, deltaTime);
            }
            else
            {
                buff.ReduceDuration(deltaTime);
            }

            // If the owner dies, the rest of its buffs are not advanced and pending removals are
            // skipped this frame.
            if (!buffs.Owner.IsAlive) return;
            
            if(!buffs.ActiveBuffs.Contains(buff)) continue;
            this.SendEvent(new BuffUpdateEvent(buffs.Owner,buff));
            // A ReduceLayer buff that runs out drops one layer and gets a fresh duration, so 3
            // layers become 2 at full duration.
            if (buff.CurrentDuration <= 0 && buff.BuffSO.Config.EndType == BuffEndType.ReduceLayer)
            {
                buffs.RefreshBuff(buff,GenerateBuffDuration(0,buff.BuffSO,this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buff.Caster), buff.Caster.UnitStats, buffs.Owner.UnitStats, buff.AddBuffSkill), -1 );
            }

            if (buff.IsBuffNeedToRemove())
            {
                needRemoveBuffs.Add(buff);
            }

            // An expiring damage charge buff releases its effect on the owner or on the owner's
            // target before it is removed.
            if (needRemoveBuffs.Contains(buff) && buff.BuffType == BuffType.DmgChargeBuff)
            {
                var dcb = buff.BuffSO as DmgChargeBuffSO;
                if (dcb.IsDealToSelf)
                {
                    dcb.Effect.ApplyEffect(buffs.Owner,buff);
                }
                else
                {
                    dcb.Effect.ApplyEffect(buffs.Owner.Target, buff);
                }
            }
        }

        // Removal is deferred to this second pass, and each buff is checked again because earlier
        // removals may already have taken it off.
        foreach (var buff in needRemoveBuffs)
        {
            if(!buffs.ActiveBuffs.Contains(buff)) continue;
            if(buff.IsBuffNeedToRemove())RemoveBuff(buffs.Owner,buff.BuffSO.Config.BuffID);
        }
    }

    /// <summary>
    /// Updates player slots, then enemy slots, then the dummy, skipping null slots.
    /// </summary>
    public void UpdateUnitsBuffs(float deltaTime)
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null)
            {
                _UpdateUnitBuffs(ref _BattleStatsModel.PlayerUnits[i].UnitBuffs,deltaTime);
            }
        }

        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            if (_BattleStatsModel.EnemyUnits[i] != null)
            {
                _UpdateUnitBuffs(ref _BattleStatsModel.EnemyUnits[i].UnitBuffs,deltaTime);
            }
        }

        if (_BattleStatsModel.DummyUnit != null)
        {
            _UpdateUnitBuffs(ref  _BattleStatsModel.DummyUnit.UnitBuffs,deltaTime);
        }
    }
    /// <summary>
    /// Public per-frame entry; outside battle it does nothing.
    /// </summary>
    public void UpdateBuffStatusPerFrame(float deltaTime)
    {
        if (GameCore.GameState.Value != GameStates.Battle) return;
        UpdateUnitsBuffs(deltaTime);
    }

    /// <summary>
    /// Returns the configured effect object for the buff ID.
    /// </summary>
    public GameObject GetBuffEffect(int buffId)
    {
        return GetBuffSO(buffId).Config.BuffEffectObj;
    }
    
    /// <summary>
    /// Fires the event on the owner's buffs, then removes the buffs registered to be consumed by
    /// that event.
    /// </summary>
    public void TriggerBuffEvent(BattleUnit buffOwner, BattleUnit target, EventBuffTriggerType eventType,SkillType skillType = SkillType.None)
    {
        buffOwner.UnitBuffs.TriggerEvent(eventType,target);
        if (buffOwner.UnitBuffs.EventTriggerRemoveBuffs.TryGetValue(eventType, out var removeBuffInstances))
        {
            // Walks from the end so indices stay valid if a removal shortens this list.
            for (int idx = removeBuffInstances.Count - 1; idx >= 0 ; idx--)
            {
                // && binds tighter than ||, so keen eye on a player character is kept either after
                // a successful IsSuccessTrigger(20) roll with KeenEyePossibleKeep or on a normal
                // attack with BaseAtkNoCostKeenEye.
                if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buffOwner) &&
                    removeBuffInstances[idx].BuffSO.Config.BuffID == BuffDB.KeenEyeBuff &&
                    (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyePossibleKeep)&&
                     this.GetUtility<Utility>().IsSuccessTrigger(20) ||
                     _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkNoCostKeenEye)&&
                     skillType == SkillType.NormalAttack))
                {
                    continue;
                }
                RemoveBuff(buffOwner,removeBuffInstances[idx].BuffSO.Config.BuffID);
            }
        }
    }
    
    /// <summary>
    /// Returns the integer strength stored on a buff. Only ArmorBreak, Ignite and Poison are
    /// changed, and the result is rounded up.
    /// </summary>
    public int GetBuffModifiedValue(UnitStats casterStats, int buffID, SkillInstance skillInstance = null,
        float modifyValue = 0, UnitBuffs targetBuffs = null, bool isPlayer = true)
    {
        if (buffID == BuffDB.ArmorBreak)
        {
            if(skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.ReduceArmorSup))
            {
                // ReduceArmorSup scales the break by 1.5, so -40 becomes -60.
                modifyValue *= 1.5f;
            }
            
        }

        if (buffID == BuffDB.Ignite)
        {
            // The incoming value is discarded: (20 + ExtraIgniteDmg) × (1 +
            // FireEffectEnhance/100). ExtraIgniteDmg 10 and enhance 50 give 45, and
            // MoreIgniteDmgSup makes it 81.
            modifyValue = (20 + casterStats.GetStatsValue(StatsType.ExtraIgniteDmg)) *(1+ casterStats.GetStatsValue(StatsType.FireEffectEnhance_Percent) * 0.01f);
            if(skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.MoreIgniteDmgSup))
            {
                modifyValue *= 1.8f;
            }
        }

        if (buffID == BuffDB.PoisonBuff)
        {
            var poisonPercent = casterStats.GetStatsValue(StatsType.PoisonDmg_Percent);
            if (isPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EleToPoisonDmg))
            {
                StatsType[] elements = { StatsType.FireDmg_Percent, StatsType.IceDmg_Percent, StatsType.ThunderDmg_Percent, StatsType.DarkDmg_Percent};
                for (int i = 0; i < elements.Length; i++)
                {
                    // EleToPoisonDmg adds each element's percentage above 100, so fire at 130 adds
                    // 30.
                    poisonPercent += casterStats.GetStatsValue(elements[i]) - 100;
                }
            }
            // 2% of attack power scaled by the poison percentage: 1000 AP at 150% gives 30, and
            // CompoundSup raises it to 36 against bleeding targets.
            modifyValue = casterStats.AttackPower * 0.02f * poisonPercent * 0.01f ;
            if (skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.CompoundSup))
            {
                if (targetBuffs != null && targetBuffs.HasBuff(BuffDB.BleedBuff))
                {
                    modifyValue *= 1.2f;
                }
            }
        }

        // Ceiling rounds negative values toward zero, so -40.5 becomes -40.
        return Mathf.CeilToInt(modifyValue);
    }

    /// <summary>
    /// Consumes layers by refreshing with a negative layer count, which also resets the duration.
    /// </summary>
    public void RemoveBuffLayers(BattleUnit buffOwner, int buffId, int layerCnt,SkillInstance consumingSkill = null)
    {
        var bms = this.GetSystem<BattleManageSystem>();
        if (bms.IsPlayerCharacterUnit(buffOwner) && buffId == BuffDB.RageBuff)
        {
            // With EndlessRage, a player character's rage consumption is skipped entirely half the
            // time.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EndlessRage) && this.GetUtility<Utility>().IsSuccessTrigger(50))
            {
                return;
            }
        }
        
        var buff = buffOwner.UnitBuffs.GetBuffInstance(buffId);
        if (buff != null)
        {
            // The skill is marked only when it consumes at least one of a player character's
            // existing rage layers.
            if (consumingSkill != null && buffId == BuffDB.RageBuff && layerCnt > 0 &&
                buff.Layer > 0 && bms.IsPlayerCharacterUnit(buffOwner))
            {
                consumingSkill.ConsumedRage = true;
            }
            buffOwner.UnitBuffs.RefreshBuff(buff, GenerateBuffDuration(0, buff.BuffSO, bms.IsPlayerCharacterUnit(buff.Caster), buff.Caster.UnitStats, buffOwner.UnitStats, buff.AddBuffSkill), -layerCnt);
            // When rage hits zero layers, SacrificeofWrath is removed along with it.
            if (buffOwner.UnitBuffs.GetBuffLayer(buffId) == 0 && buffId == BuffDB.RageBuff)
            {
                RemoveBuff(buffOwner, BuffDB.SacrificeofWrath);
            }

            if (buff.IsBuffNeedToRemove())
            {
                RemoveBuff(buffOwner,buffId);
            }
        }
    }

    public bool IsPlagueBuff(int buffID)
    {
        return buffID == BuffDB.FrostPlague || 
               buffID == BuffDB.HeatPlague ||
               buffID == BuffDB.RotPlague;
    }

    /// <summary>
    /// Counts the other plagues already on the target, leaving out the one being added, so
    /// reapplying the same plague is never blocked.
    /// </summary>
    public bool CanAddPlagueBuff(BattleUnit caster, BattleUnit buffOwner, int buffID)
    {
        var plagueBuffCnt = 0;
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.FrostPlague) && buffID != BuffDB.FrostPlague)
        {
            plagueBuffCnt++;
        }
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.HeatPlague) && buffID != BuffDB.HeatPlague)
        {
            plagueBuffCnt++;
        }
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.RotPlague) && buffID != BuffDB.RotPlague)
        {
            plagueBuffCnt++;
        }

        // The cap is 1 plus ExtraDiseaseCnt. With 0 extra and Frost present, Heat counts 1 and is
        // blocked, while Frost counts 0 and is allowed.
        return plagueBuffCnt < (1 + caster.UnitStats.GetStatsValue(StatsType.ExtraDiseaseCnt));
    }

    /// <summary>
    /// Moves the armor reduction of any stats buff other than ArmorBreak into a separate ArmorBreak
    /// buff.
    /// </summary>
    public void TryAddArmorBreak(BuffInstance buffInstance,BattleUnit caster, BattleUnit buffOwner)
    {
        if (buffInstance.BuffType == BuffType.StatsBuff && buffInstance.BuffSO.Config.BuffID != BuffDB.ArmorBreak)
        {
            var statsBuffInstance = buffInstance as StatsBuffInstance;
            // The buff's armor modifiers are applied to a ModifiableInt built from the owner's
            // Armor stat, and only the net change is measured.
            var tempValue = new ModifiableInt(buffOwner.UnitStats.GetStat(StatsType.Armor));
            var armorBreakValue = tempValue.ModifiedValue;
            List<StatsModifier> armorBuffMods = new List<StatsModifier>();
            for (int i = 0; i < statsBuffInstance.StatsModifiers.Count; i++)
            {
                if (statsBuffInstance.StatsModifiers[i].AttributeType == StatsType.Armor)
                {
                    tempValue.AddModifier(statsBuffInstance.StatsModifiers[i]);
                    armorBuffMods.Add(statsBuffInstance.StatsModifiers[i]);
                }
            }

            // Armor 100 brought down to 70 gives -30, which becomes the ArmorBreak value; a net
            // gain stays on the original buff.
            var finalArmorBreakValue = tempValue.ModifiedValue - armorBreakValue;
            if (finalArmorBreakValue < 0)
            {
                // The recursive ArmorBreak passes through GetBuffModifiedValue and enhance
                // scaling, so its final value may differ from this difference.
                AddBuff(caster, buffOwner, BuffDB.ArmorBreak, buffInstance.AddBuffSkill, 0, 1, finalArmorBreakValue);
                for (int i = 0; i < armorBuffMods.Count; i++)
                {
                    // Stripped so the original buff does not lower armor a second time.
                    statsBuffInstance.StatsModifiers.Remove(armorBuffMods[i]);
                }
            }
        }
    }

    /// <summary>
    /// Immunity needs strictly the highest matching attribute: Strength for ignite, Dexterity for
    /// thunder, Intelligence for freeze. Strength 50, Dexterity 50 and Intelligence 10 give no
    /// ignite immunity.
    /// </summary>
    public bool IsImmuneEffect(UnitStats unitStats,int BuffID)
    {
        if (BuffID == BuffDB.Ignite)
        {
            return unitStats.GetStatsValue(StatsType.Strength) > Mathf.Max(unitStats.GetStatsValue(StatsType.Dexterity),
                unitStats.GetStatsValue(StatsType.Intelligence));
        }
        if (BuffID == BuffDB.ThunderBuff)
        {
            return unitStats.GetStatsValue(StatsType.Dexterity) > Mathf.Max(unitStats.GetStatsValue(StatsType.Strength),
                unitStats.GetStatsValue(StatsType.Intelligence));
        }
        if (BuffID == BuffDB.FreezeBuff)
        {
            return unitStats.GetStatsValue(StatsType.Intelligence) > Mathf.Max( unitStats.GetStatsValue(StatsType.Strength),
                unitStats.GetStatsValue(StatsType.Dexterity));
        }
        return false;
    }

    /// <summary>
    /// Recomputes the player's derived effects after buff changes and then sends
    /// PlayerStatsModifyEvent.
    /// </summary>
    public void CalEffects(PlayerStats playerStats)
    {
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var weaponConditions = itemManageSystem.GetPlayerWeaponConditions();
        // Special effects are recomputed with a flag for the NoWeapon condition.
        playerStats.CalAllSpecialEffects(weaponConditions.Contains(StatsConditionType.NoWeapon));
        itemManageSystem.CalTransferStats(StatsType.DodgeToDeflect_Percent);
        itemManageSystem.CalTransferStats(StatsType.MpAddShield_Percent);
        this.GetSystem<SkillSystem>().CalAllActiveSkillSoulEffects(playerStats);
        this.SendEvent(new PlayerStatsModifyEvent());
    }

    /// <summary>
    /// Lets each damage charge buff on the owner read the damage by ref. Buffs that become ready
    /// release their effect on the owner or the target and are removed.
    /// </summary>
    public void CalculateDmgCharge(BattleUnit buffOwner,ref SuperNumber damage,BattleUnit target)
    {
        var removeBuffs = new List<BuffInstance>();
        for (int i = 0; i < buffOwner.UnitBuffs.ActiveBuffs.Count; i++)
        {
            if (buffOwner.UnitBuffs.ActiveBuffs[i].BuffType == BuffType.DmgChargeBuff)
            {
                var dcbi = buffOwner.UnitBuffs.ActiveBuffs[i] as DmgChargeBuffInstance;
                var canUseDcb = dcbi.CanCastDmgChargeSkill(ref damage);
                var dcb = dcbi.BuffSO as DmgChargeBuffSO;

                if (canUseDcb)
                {
                    if (dcb.IsDealToSelf)
                    {
                        dcb.Effect.ApplyEffect(buffOwner,dcbi);
                    }
                    else
                    {
                        dcb.Effect.ApplyEffect(target,dcbi);
                    }
                    removeBuffs.Add(dcbi);
                }
            }
        }

        // Removal happens after the loop so ActiveBuffs is not shortened while it is being
        // indexed.
        for (int i = 0; i < removeBuffs.Count; i++)
        {
            RemoveBuff(buffOwner, removeBuffs[i].BuffSO.Config.BuffID);
        }
    }
}
