/*
 * Creates battle units and drives their targeting and attack timing. SpawnUnit builds a unit's
 * stats from its config, scales them by the summoner, special effects and support gems, and
 * creates its skills. It then places the unit in the enemy, dummy or player slots, adds buffs,
 * refreshes targets and raises SpawnUnitEvent. Target pickers scan PlayerUnits as rows of three
 * and EnemyUnits as rows of four, with index 16 standing for DummyUnit. Each frame
 * UpdateUnitAttack reserves an active skill and base attacks, paying their cost up front, and
 * UpdateCastProgress fills the progress bars until CastSkillSequence raises UnitCastSequenceEvent.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// Steps run in a fixed order: stats, skill arrays, slot placement, buffs, targeting, skill
    /// level override, then counters and the spawn event. Later steps overwrite earlier ones; for
    /// example, the level loop resets the levels of skills copied for Shadow. Whenever summonner is
    /// non-null, summonSkill is dereferenced without a check, so callers must pass both together.
    /// SummonAncestorBanner also requires summonSkill.
    /// </summary>
    public void SpawnUnit(int unitId, int position,BattleUnitType battleUnitType,int unitLevel,float summonDuration = 0, BattleUnit summonner = null, int soulPointCost = 0,SkillInstance summonSkill = null)
    {
        BuffSystem _buffSystem = this.GetSystem<BuffSystem>();
        // This range test relies on the BattleUnitType declaration order: every value from
        // Enemy through EnhanceEnemy counts as an enemy, so a new enemy kind must be
        // declared inside that range.
        bool isEnemy = battleUnitType >= BattleUnitType.Enemy && battleUnitType <= BattleUnitType.EnhanceEnemy;
        // The config is looked up by indexing the model's Units collection with unitId.
        UnitConfigSO unitConfig = GetUnitConfig(unitId);
        // For a player-character summoner with unitLevel 3, the level is 1 + 3 * 4 = 13. For any
        // other summoner it is the summoner's own Level. Without a summoner it is unitLevel
        // unchanged.
        int summonLevel = GenerateSummonLevel(summonner, unitLevel);
        UnitStats unitStats = GenerateUnitStats(unitConfig, summonLevel, isEnemy);

        // Shadow discards the generated stats and starts from a copy of the player unit's stats.
        if(unitId == UnitDB.Shadow)
        {
            unitStats = new UnitStats(GetPlayerUnit().UnitStats);
        }

        if(unitId == UnitDB.SummonAncestorBanner)
        {
            unitStats = new UnitStats(GetPlayerUnit().UnitStats);
            // Walks every StatsType by casting loop indices to the enum, which assumes its values
            // run contiguously from 0. At RealLevel 10 each stat gets a -0.02 separate multiplier;
            // at RealLevel 11 the multiplier is 0.
            for (int i = 0; i < System.Enum.GetValues(typeof(StatsType)).Length; i++)
            {
                unitStats.ApplyStatsModifier(new StatsModifier((StatsType)i, summonSkill.RealLevel * 0.02f - 0.22f, ModifierType.MultiplySeperate, StatsConditionType.None));
            }
            // Cast speed rises with the skill level: RealLevel 11 gives -31 + 11 = -20.
            unitStats.ApplyStatsModifier(new StatsModifier(StatsType.CastSpeed_Percent, -31 + summonSkill.RealLevel, ModifierType.Increase, StatsConditionType.None));
        }

        if(unitId == UnitDB.SummonShieldWall)
        {
            // The shield wall's MaxHP becomes 20% of the player's MaxHP whatever its config says.
            // The SumHpToShield effect later reads this value.
            unitStats.SetStatsValue(StatsType.MaxHP, GetPlayerUnit().UnitStats.MaxHP * (SuperNumber)0.2f);
        }

        if (unitId == UnitDB.SummonDummy)
        {
            // Replaces the armor produced by GenerateUnitStats with the config's base armor value.
            unitStats.SetStatsValue(StatsType.Armor, unitConfig.Stats.Armor);
        }

        if(summonner != null)
        {
            // SummonDuration_Percent is read as a percentage: duration 10 with a stat of 120
            // becomes 12. A default duration of 0 stays 0.
            summonDuration *= summonner.UnitStats.GetStatsValue(StatsType.SummonDuration_Percent) * 0.01f;

            if(IsPlayerCharacterUnit(summonner))
            {
                AddConditionStats(StatsConditionType.Summon, ref unitStats, false);

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumMagicDmg))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MagicDmg_Percent, summonner.UnitStats.GetStatsValue(StatsType.MagicDmg_Percent), ModifierType.Increase, StatsConditionType.None));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumShield))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, summonner.UnitStats.MaxShield.ToFloat(), ModifierType.Increase, StatsConditionType.None));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumInhProj))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.ProjectileDmg_Percent, summonner.UnitStats.GetStatsValue(StatsType.ProjectileDmg_Percent), ModifierType.Increase, StatsConditionType.None));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumHpToShield))
                {
                    // Uses the summon's own MaxHP as already set above: with a MaxHP of 1000, it
                    // adds 500 MaxShield.
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, unitStats.MaxHP.ToIntClamped() * 0.5f, ModifierType.Increase, StatsConditionType.None));
                }
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShieldToSumMag))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MagicDmg_Percent, summonner.UnitStats.MaxShield.ToFloat(), ModifierType.Increase, StatsConditionType.None));
                }
            }

            // Gem multipliers stack on top of the percent-scaled duration. With both Steady and
            // Swift, 10 becomes 10 * 1.25 * 0.9 = 11.25.
            if(summonSkill.ContainsSupportGem(SupportGemDB.SteadySummonSup))
            {
                summonDuration *= 1.25f;
            }
            if(summonSkill.ContainsSupportGem(SupportGemDB.SwiftSummonSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AttackSpeed_Percent, 0.15f, ModifierType.MultiplySeperate, StatsConditionType.None));
                summonDuration *= 0.9f;
            }
            if(summonSkill.ContainsSupportGem(SupportGemDB.ElementalSkinSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.FireDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.IceDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.ThunderDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
            }
            if(summonSkill.ContainsSupportGem(SupportGemDB.CellDivisionSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, -0.3f, ModifierType.MultiplySeperate, StatsConditionType.None));
            }
            if (summonSkill.ContainsSupportGem(SupportGemDB.SummonBerserkerSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.DamageTaken_Percent, 15, ModifierType.Increase, StatsConditionType.None));
            }
            if(summonSkill.ContainsSupportGem(SupportGemDB.SummoningMagusSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.CoolDownAccelerate_Percent, 40, ModifierType.Increase, StatsConditionType.None));
            }
        }
        // From here on, stats changes must go through unit.UnitStats, because unitStats has been
        // handed to the unit.
        BattleUnit unit = new BattleUnit(unitId, battleUnitType, position, unitStats, summonLevel, unitConfig.PickTargetType, summonDuration, soulPointCost);

        // Config skills start at level 1. For summons the level loop further down replaces these
        // levels.
        unit.BaseAttackSkills = new SkillInstance[unitConfig.BaseAttackIds.Length];
        for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
        {
            unit.BaseAttackSkills[i] = new SkillInstance(unitConfig.BaseAttackIds[i], 1, SkillType.NormalAttack);
        }

        unit.ActiveSkills = new SkillInstance[unitConfig.CastSkillIds.Length];
        for (int i = 0; i < unit.ActiveSkills.Length; i++)
        {
            unit.ActiveSkills[i] = new SkillInstance(unitConfig.CastSkillIds[i], 1, SkillType.ActiveSkill);
        }

        // summonSkill is null-checked here, so units spawned without a summon skill skip this
        // buff.
        if(summonSkill != null && summonSkill.ContainsSupportGem(SupportGemDB.SiphonBladeSup))
        {
            _buffSystem.AddBuff(unit, unit, BuffDB.SiphonBladeTrigger);
        }

        // Shadow replaces the config skills with copies of the player's skills. Cooldowns are
        // reset to 0 so it can use them at once. Null and locked player skills leave empty slots,
        // and later loops skip those slots.
        if (unitId == UnitDB.Shadow)
        {
            SkillInstance[] skillInstances = GetPlayerUnit().BaseAttackSkills;
            unit.BaseAttackSkills = new SkillInstance[skillInstances.Length];
            for (int i = 0; i < skillInstances.Length; i++)
            {
                if (skillInstances[i] != null)
                {
                    unit.BaseAttackSkills[i] = new SkillInstance(skillInstances[i])
                    {
                        CurrentCooldown = 0f
                    };
                }
            }

            skillInstances = GetPlayerUnit().ActiveSkills;
            unit.ActiveSkills = new SkillInstance[skillInstances.Length];
            for (int i = 0; i < skillInstances.Length; i++)
            {
                if (skillInstances[i] != null && !skillInstances[i].IsLocked)
                {
                    unit.ActiveSkills[i] = new SkillInstance(skillInstances[i])
                    {
                        CurrentCooldown = 0f
                    };
                }
            }
            // The damage multiplier scales with the Shadow soul skill: RealLevel 10 gives 10 *
            // 0.01 - 0.3 = -0.2.
            unit.UnitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.Shadow).RealLevel * 0.01f - 0.3f, ModifierType.MultiplySeperate, StatsConditionType.None));
        }

        // position must be a valid index into the slot array for the unit's side. Any unit already
        // in that slot is overwritten.
        if (isEnemy)
        {
            _BattleStatsModel.EnemyUnits[position] = unit;
            this.ModifyEnemyAmount(1, unit);
            if(_BattleStatsModel.ChallengeType == ChallengeType.Abyss && _BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.StrongBuff))
            {
                _buffSystem.AddBuff(unit, unit, BuffDB.StrongBuff);
            }
            if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                // The DemonGas skill level is the demon abyss floor selected in the active save.
                _buffSystem.AddBuff(unit, unit, BuffDB.DemonGas, new SkillInstance(SkillDB.DemonGas, _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SelectedDemonAbyssFloor, SkillType.BuffEffect));
            }
            if (battleUnitType == BattleUnitType.EnhanceEnemy)
            {
                _buffSystem.AddBuff(unit, unit, GenerateEnhanceEnemyBuff());
            }
            if(_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
            {
                // Secret realm negative effects not marked IsEffectPlayer are cast by each new
                // enemy on itself.
                for (int i = 0; i < _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Count; i++)
                {
                    if(!_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].IsEffectPlayer)
                    {
                        CastSkill(unit, unit.BattlePosition, 
                            new SkillInstance(_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].SecretRealmNagetiveEffectId, 1, SkillType.BuffEffect));
                    }
                }
            }
            // The buff's caster is the boss, not the new unit.
            if(summonner != null && summonner.UnitId == UnitDB.BossMummyKing)
            {
                _buffSystem.AddBuff(summonner, unit, BuffDB.SpellInterruption);
            }
        }
        else if (battleUnitType == BattleUnitType.Dummy)
        {
            _BattleStatsModel.DummyUnit = unit;
        }
        else
        {
            // Every non-enemy, non-dummy type, summons included, lands in PlayerUnits.
            _BattleStatsModel.PlayerUnits[position] = unit;
        }

        // Auras are set up before targeting. The loop then gives a target to player units that had
        // none, so a newly spawned enemy can become their target. Player units whose target is set
        // but dead are not refreshed here.
        _buffSystem.InitNewUnitAuraBuff(unit);
        AutoPickUnitTarget(unit);
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if(_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive && _BattleStatsModel.PlayerUnits[i].Target == null)
            {
                AutoPickUnitTarget(_BattleStatsModel.PlayerUnits[i]);
            }
        }
        if (summonner != null)
        {
            // Skill levels use unitLevel, not summonLevel. With TriSumSkill, unitLevel 3 becomes
            // 9.
            int finalSummonLevel = unitLevel;
            if(IsPlayerCharacterUnit(summonner))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumBaseAtkIce))
                {
                    _buffSystem.AddBuff(summonner, unit, BuffDB.SumBaseAtkIceTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumDmgEn))
                {
                    _buffSystem.AddBuff(unit, unit, BuffDB.SumDmgBaseAtkTrigger);
                    _buffSystem.AddBuff(unit, unit, BuffDB.SumDmgCastSkillTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonArmorBreak))
                {
                    _buffSystem.AddBuff(unit, unit, BuffDB.SummonArmorBreakTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonHealCharacter))
                {
                    _buffSystem.AddBuff(unit, unit, BuffDB.SummonHealPlayerTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonInhBaseAtk))
                {
                    // The summon swaps its config base attacks for copies of the summoner's. The
                    // level loop below then overwrites their levels.
                    unit.BaseAttackSkills = new SkillInstance[summonner.BaseAttackSkills.Length];
                    for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
                    {
                        if(summonner.BaseAttackSkills[i] != null)
                        {
                            unit.BaseAttackSkills[i] = new SkillInstance(summonner.BaseAttackSkills[i]);
                        }
                    }
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonBaseAtkIgnite))
                {
                    _buffSystem.AddBuff(unit, unit, BuffDB.SummonBaseAtkIgniteTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonDieIncPDmg))
                {
                    _buffSystem.AddBuff(unit, unit, BuffDB.SummonDieIncPDmgTrigger);
                }
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumTemSpd))
                {
                    _buffSystem.AddBuff(summonner, unit, BuffDB.SumTemSpd);
                }
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumAddAllFreeze))
                {
                    BattleUnit player = GetPlayerUnit();
                    if(player.Target != null && summonSkill != null)
                    {
                        // Cast by the player at the player's current target, using the summon
                        // skill's level and auto-release flag. It is skipped when there is no
                        // target or no summon skill.
                        CastSkill(player, player.Target.BattlePosition, new SkillInstance(SkillDB.SumAddAllFreeze, summonSkill.RealLevel, SkillType.BuffEffect, summonSkill.IsAutoRelease));
                    }
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TriSumSkill))
                {
                    finalSummonLevel *= 3;
                }
            }

            // Every non-null skill of a summoned unit gets Level and RealLevel set to the same
            // value, overriding both config and copied levels.
            for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
            {
                if (unit.BaseAttackSkills[i] != null)
                {
                    unit.BaseAttackSkills[i].Level = finalSummonLevel;
                    unit.BaseAttackSkills[i].RealLevel = finalSummonLevel;
                }
            }

            for (int i = 0; i < unit.ActiveSkills.Length; i++)
            {
                if (unit.ActiveSkills[i] != null)
                {
                    unit.ActiveSkills[i].Level = finalSummonLevel;
                    unit.ActiveSkills[i].RealLevel = finalSummonLevel;
                }
            }
        }

        // Runs after the level loop, so the single copied AutoCastSkill keeps whatever level the
        // copy carries rather than finalSummonLevel.
        if(unitId == UnitDB.SummonAncestorBanner && summonSkill.AutoCastSkill != null)
        {
            SkillInstance atq = summonSkill.AutoCastSkill;
            unit.ActiveSkills = new SkillInstance[] { new SkillInstance(atq) };
        }

        // Counters and solo status are updated only after the unit is fully built and placed. The
        // event then carries its final position.
        ModifyPlayerSummonAmount(unit, 1);
        DealWithSoloStatus();
        this.SendEvent<SpawnUnitEvent>(new SpawnUnitEvent(unit.BattlePosition));
    }

    public int GenerateSummonLevel(BattleUnit summonner,int sumLevel)
    {
        if(summonner == null)
        {
            return sumLevel;
        }
        if(IsPlayerCharacterUnit(summonner))
        {
            return 1 + sumLevel * 4;
        }
        else
        {
            return summonner.Level;
        }
    }

    /// <summary>
    /// Filters PetPassiveBuffs by the excluded ids. A null params array excludes nothing. Returns
    /// -1 when every candidate is excluded. Otherwise it picks uniformly, because the int overload
    /// of Random.Range excludes its upper bound.
    /// </summary>
    public int GeneratePetPassiveBuff(params int[] excludedBuffIds)
    {
        int[] candidates = PetPassiveBuffs
            .Where(buffId => excludedBuffIds == null || !excludedBuffIds.Contains(buffId))
            .ToArray();

        if (candidates.Length == 0)
        {
            return -1;
        }

        return candidates[UnityEngine.Random.Range(0, candidates.Length)];
    }

    /// <summary>
    /// Null unit or pet is a no-op. Every passive buff id of the pet is added with the unit as both
    /// caster and target.
    /// </summary>
    private void AddPetPassiveBuffs(BattleUnit unit, Pet pet)
    {
        if (unit == null || pet == null)
        {
            return;
        }

        int[] buffIds = pet.GetPassiveBuffIds().ToArray();
        for (int i = 0; i < buffIds.Length; i++)
        {
            this.GetSystem<BuffSystem>().AddBuff(unit, unit, buffIds[i]);
        }
    }

    /// <summary>
    /// Linear search over the static PetPassiveBuffs array.
    /// </summary>
    public static bool IsPetPassiveBuff(int buffId)
    {
        return System.Array.IndexOf(PetPassiveBuffs, buffId) >= 0;
    }

    /// <summary>
    /// Picks uniformly among five fixed buffs.
    /// </summary>
    public int GenerateEnhanceEnemyBuff()
    {
        int[] buffIds = new int[]
        {
            BuffDB.FireDmgRedAura,
            BuffDB.IceDmgRedAura,
            BuffDB.ThunderDmgRedAura,
            BuffDB.DarkDmgRedAura,
            BuffDB.BloodThirst,
        };
        return buffIds[UnityEngine.Random.Range(0, buffIds.Length)];
    }

    public UnitConfigSO GetUnitConfig(int unitID)
    {
        return this.GetModel<GameDBModel>().UnitDB.Units[unitID];
    }
    /// <summary>
    /// target may be null when the position holds no unit. Alive pets copy the target only under
    /// PetSharePlayerTarget. The event fires either way.
    /// </summary>
    public void PickPlayerTarget(BattlePosition targetPosition)
    {
        BattleUnit target = GetUnitBaseOnBattlePosition(targetPosition);
        GetPlayerUnit().Target = target;
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSharePlayerTarget))
        {
            List<BattleUnit> pets = GetAlivePetUnits();
            for (int i = 0; i < pets.Count; i++)
            {
                pets[i].Target = target;
            }
        }
        this.SendEvent<PickTargetEvent>(new PickTargetEvent(targetPosition));
    }
    /// <summary>
    /// Acts only when the unit is alive and its target is missing or dead. It picks an index with
    /// the unit's PickTargetType and resolves 16 to DummyUnit. When nothing is found, it clears the
    /// target and resets progress through ResetUnitTarget.
    /// </summary>
    public void AutoPickUnitTarget(BattleUnit unit)
    {
        if (unit == null || !unit.IsAlive)
        {
            return;
        }

        if (unit.Target == null || !unit.Target.IsAlive)
        {
            // The flag names the side being searched: a unit not displayed as Player searches
            // PlayerUnits, and a player-side unit searches enemies.
            bool isPlayerTeam = unit.BattlePosition.DisplayType != BattleUnitDisplayType.Player;

            int targetIndex = -1;
            switch (unit.PickTargetType)
            {
                case PickTargetType.FrontFirst:
                    // Only these three PickTargetType values are handled. Any other value leaves
                    // targetIndex at -1, so the target is reset.
                    targetIndex = isPlayerTeam ? GetFrontActivePlayerIndex() : GetFrontActiveEnemyIndex(); ;
                    break;
                case PickTargetType.BackFirst:
                    targetIndex = isPlayerTeam ? GetBackActivePlayerIndex() : GetBackActiveEnemyIndex();
                    break;
                case PickTargetType.Random:
                    targetIndex = isPlayerTeam ? GetRandomActiveIndex(true) : GetRandomActiveIndex(false);
                    break;
            }

            if (targetIndex != -1)
            {
                BattleUnit[] targetUnits = isPlayerTeam ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
                if (unit == GetPlayerUnit())
                {
                    // The player unit goes through PickPlayerTarget so pets and the UI event
                    // follow. This path reads EnemyUnits directly.
                    PickPlayerTarget(targetIndex == 16 ? _BattleStatsModel.DummyUnit.BattlePosition : _BattleStatsModel.EnemyUnits[targetIndex].BattlePosition);
                }
                else
                {
                    unit.Target = targetIndex == 16 ? _BattleStatsModel.DummyUnit : targetUnits[targetIndex];
                }
            }
            else
            {
                ResetUnitTarget(unit);
            }
        }
    }

    /// <summary>
    /// Units with a live target keep it. Empty slots are skipped by AutoPickUnitTarget's null
    /// check.
    /// </summary>
    public void AutoPickUnitsTarget()
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            AutoPickUnitTarget(_BattleStatsModel.PlayerUnits[i]);
        }

        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            AutoPickUnitTarget(_BattleStatsModel.EnemyUnits[i]);
        }
    }


    /// <summary>
    /// Returns the lowest-index live player unit, which is the opposite end from
    /// GetFrontActivePlayerIndex's row scan.
    /// </summary>
    public int GetBackActivePlayerIndex()
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if(_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Picks uniformly among live slots of the array chosen by GetTargetBattleUnits. Returns -1
    /// when none is alive.
    /// </summary>
    public int GetRandomActiveIndex(bool isPlayerUnits)
    {
        BattleUnit[] units = GetTargetBattleUnits(isPlayerUnits);
        List<int> aliveIndex = new List<int>();
        for (int i = 0; i < units.Length; i++)
        {
            if(units[i] != null && units[i].IsAlive)
            {
                aliveIndex.Add(i);
            }
        }
        if (aliveIndex.Count == 0)
        {
            return -1;
        }
        else
        {
            return aliveIndex[UnityEngine.Random.Range(0, aliveIndex.Count)];
        }
    }

    /// <summary>
    /// Treats PlayerUnits as three rows of three and scans row 2 (indices 6–8) first, left to
    /// right. If slots 6–8 are empty and slot 4 is alive, it returns 4. PlayerUnits must hold at
    /// least 9 entries.
    /// </summary>
    public int GetFrontActivePlayerIndex()
    {
        for (int i = 2; i >= 0; i--)
        {
            for (int j = 0; j < 3; j++)
            {
                if(_BattleStatsModel.PlayerUnits[i * 3 + j] != null && _BattleStatsModel.PlayerUnits[i * 3 + j].IsAlive)
                {
                    return i * 3 + j;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// A live dummy always wins as the front target. Otherwise the lowest-index live enemy is
    /// returned.
    /// </summary>
    public int GetFrontActiveEnemyIndex()
    {
        if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
        {
            return 16;
        }
        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Treats EnemyUnits as four rows of four, scanning indices 12–15 first, and needs at least 16
    /// entries. The dummy is only returned when no enemy is alive.
    /// </summary>
    public int GetBackActiveEnemyIndex()
    {
        for (int i = 3; i >= 0; i--)
        {
            for (int j = 0; j < 4; j++)
            {
                if(_BattleStatsModel.EnemyUnits[i * 4 + j] != null && _BattleStatsModel.EnemyUnits[i * 4 + j].IsAlive)
                {
                    return i * 4 + j;
                }
            }
        }
        if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
        {
            return 16;
        }
        return -1;
    }

    /// <summary>
    /// Only stun and frozen count. UpdateUnitAttack stops all progress while either is present.
    /// </summary>
    public bool IsUnitControlled(BattleUnit battleUnit)
    {
        if(battleUnit.UnitBuffs.HasBuff(BuffDB.StunBuff) || battleUnit.UnitBuffs.HasBuff(BuffDB.FrozenBuff))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// progress is the fraction of one attack interval. With a 2 s interval, a 0.5 s frame adds
    /// 0.25, so the skill fires on the fourth frame. Completion sets progress to 0 instead of
    /// carrying the overflow, then runs onComplete. The event is sent every frame, including
    /// silenced ones.
    /// </summary>
    private void UpdateCastProgress(ref float progress,SkillInstance skill,BattleUnit unit,float deltaTime,AttackProgressType progressType,System.Action onComplete = null)
    {
        if(skill == null)
        {
            return;
        }
        bool isActiveSkill = progressType == AttackProgressType.Cast;
        // GetAtkSpd takes the inverse flag, so BaseAttack and SubBaseAttack use attack speed and
        // Cast uses cast speed.
        int atkSpd = GetAtkSpd(unit, !isActiveSkill);
        float atkInterval = this.GetSystem<SkillSystem>().GetAttackInterval(skill, atkSpd);

        if (unit.UnitBuffs.HasBuff(BuffDB.Silence) && skill.SkillType == SkillType.ActiveSkill)
        {
            // Silence freezes progress only for active skills. Base attacks keep advancing.
            deltaTime = 0f;
        }
        progress += (deltaTime / atkInterval);

        if (progress >= 1f)
        {
            CastSkillSequence(unit, skill, isActiveSkill);
            progress = 0f;
            onComplete?.Invoke();
        }
        float leftTimer = atkInterval * (1f - progress);
        this.SendEvent<BattleUnitAttackProgressModifyEvent>(new BattleUnitAttackProgressModifyEvent(progressType, unit, progress, leftTimer, skill));
    }

    /// <summary>
    /// Returns true without a target only when the save's idle option allows targetless casting and
    /// the skill's config marks it NoNeedTarget.
    /// </summary>
    public bool CanCastSkill(SkillInstance skill, BattleUnit target)
    {
        if(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.IsCastSkillWithoutTarget
            && this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).NoNeedTarget)
        {
            return true;
        }
        return target != null;
    }

    /// <summary>
    /// Starts from attack or cast speed. InjureAtkCstSpd is checked after BaseUseCstSpd, so for an
    /// injured unit the higher of the two speeds wins. The result never drops below 10: a speed of
    /// 5 returns 10.
    /// </summary>
    public int GetAtkSpd(BattleUnit unit, bool isNormalSkill)
    {
        int atkSpd = isNormalSkill ? unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent) : unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent);
        if(IsPlayerCharacterUnit(unit))
        {
            if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseUseCstSpd))
            {
                atkSpd = unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent);
            }
            if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InjureAtkCstSpd))
            {
                if(unit.IsInjured())
                {
                    atkSpd = Mathf.Max(unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent), unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
                }
            }
        }
        if(unit.UnitType == BattleUnitType.PlayerSummon)
        {
            if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumASCSUseMax))
            {
                atkSpd = Mathf.Max(unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent), unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
            }
        }
        return atkSpd < 10 ? 10 : atkSpd;
    }

    /// <summary>
    /// Any display type other than Player or Enemy resolves to DummyUnit.
    /// </summary>
    public BattleUnit GetUnitInstance(BattlePosition battlePosition)
    {
        if(battlePosition.DisplayType == BattleUnitDisplayType.Player)
        {
            return _BattleStatsModel.PlayerUnits[battlePosition.Position];
        }
        else if(battlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            return _BattleStatsModel.EnemyUnits[battlePosition.Position];
        }
        else
        {
            return _BattleStatsModel.DummyUnit;
        }
    }

    /// <summary>
    /// Units with UnitId -1 use a 0.5 s delay; others use the config's cast or attack delay.
    /// Without a target, the event aims at slot 0 on the opposing side.
    /// </summary>
    public void CastSkillSequence(BattleUnit battleUnit,SkillInstance skillInstance,bool isActiveSkill)
    {
        float battleDelay = 0.5f;
        if(battleUnit.UnitId != -1)
        {
            UnitConfigSO unitConfig = GetUnitConfig(battleUnit.UnitId);
            battleDelay = isActiveSkill ? unitConfig.CastDelay : unitConfig.AttackDelay; ;
        }

        BattlePosition targetPosition = new BattlePosition(battleUnit.GetDisplayType(battleUnit.UnitType) == BattleUnitDisplayType.Player ? BattleUnitDisplayType.Enemy : BattleUnitDisplayType.Player,0);
        if (battleUnit.Target != null)
        {
            targetPosition = battleUnit.Target.BattlePosition;
        }

        this.SendEvent<UnitCastSequenceEvent>(new UnitCastSequenceEvent(battleUnit,targetPosition,skillInstance,battleDelay));
    }

    /// <summary>
    /// Clears the target and zeroes the base attack and off-hand bars. The cast bar is zeroed too,
    /// unless ResetUnitProgress finds the reserved skill still castable without a target.
    /// </summary>
    public void ResetUnitTarget(BattleUnit unit)
    {
        unit.Target = null;
        ResetUnitProgress(unit, ref unit.BaseAttackProgress.Progress, AttackProgressType.BaseAttack);
        ResetUnitProgress(unit, ref unit.OffHandAttackProgress.Progress, AttackProgressType.SubBaseAttack);
        ResetUnitProgress(unit, ref unit.SkillAttackProgress.Progress, AttackProgressType.Cast);
    }

    /// <summary>
    /// A reserved active skill that needs no target keeps its progress through a target loss.
    /// </summary>
    public void ResetUnitProgress(BattleUnit unit,ref float progress,AttackProgressType progressType)
    {
        if (progressType == AttackProgressType.Cast && unit.CurSkillAtk != null
            && CanCastSkill(unit.CurSkillAtk, unit.Target))
        {
            return;
        }
        progress = 0f;
        this.SendEvent<BattleUnitAttackProgressModifyEvent>(new BattleUnitAttackProgressModifyEvent(progressType, unit, progress, 0f, null));
    }

    /// <summary>
    /// Runs once per unit per frame. An active skill is reserved and its cost paid when chosen. If
    /// its target becomes invalid before completion, the cost is refunded and the reservation
    /// dropped. Active skills can progress without a target, but base attacks cannot.
    /// </summary>
    public void UpdateUnitAttack(BattleUnit unit,float deltaTime)
    {
        if(unit == null || !unit.IsAlive)
        {
            return;
        }
        //is control state, stop attack
        if (IsUnitControlled(unit))
        {
            return;
        }

        if (unit.CurSkillAtk == null)
        {
            // Round-robin starting after the last used index. With 3 skills and CurSkillIdx 1, it
            // tries 2, 0, then 1. An empty ActiveSkills array skips the loop and never evaluates
            // the modulo.
            int startSkillIdx = unit.CurSkillIdx;
            for (int i = 0; i < unit.ActiveSkills.Length; i++)
            {
                unit.CurSkillIdx = (startSkillIdx + i + 1) % unit.ActiveSkills.Length;
                SkillInstance candidateSkill = unit.ActiveSkills[unit.CurSkillIdx];

                if (candidateSkill != null && !candidateSkill.IsLocked && !this.GetSystem<SkillSystem>().GetSkillConfig(candidateSkill.SkillID).IsPassiveSkill
                    && CanCastSkill(candidateSkill, unit.Target) && candidateSkill.CurrentCooldown <= 0f
                    && IsAbleToCast(unit, candidateSkill))
                {
                    ConsumeResource(unit, candidateSkill);
                    unit.CurSkillAtk = candidateSkill;
                    break; 
                }
            }
        }
        else
        {
            if(!CanCastSkill(unit.CurSkillAtk,unit.Target))
            {
                ResetUnitProgress(unit, ref unit.SkillAttackProgress.Progress, AttackProgressType.Cast);
                RevertResource(unit, unit.CurSkillAtk.SkillCost);
                unit.CurSkillAtk = null;
            }
            else
            {
                SkillInstance _activeSkill = unit.CurSkillAtk;
                // The skill is captured in a local because the callback clears CurSkillAtk. On
                // completion the cooldown comes from ConsumeStoredSkillCharge, which is passed the
                // current cooldown, the actual CD and whether a double-cast charge applies.
                UpdateCastProgress(ref unit.SkillAttackProgress.Progress, _activeSkill, unit, deltaTime, AttackProgressType.Cast, () =>
                {
                    float actualCD = this.GetSystem<SkillSystem>().GetActualSkillCD(_activeSkill, unit.UnitStats);
                    _activeSkill.CurrentCooldown = ConsumeStoredSkillCharge(_activeSkill.CurrentCooldown, actualCD, HasDoubleCastCharge(unit, _activeSkill));
                    unit.CurSkillAtk = null;
                });
            }
        }

        // No target or no base attacks ends the frame after the active skill step.
        if(unit.BaseAttackSkills.Length == 0 || unit.Target == null)
        {
            return;
        }

        //current base attack is null
        if(unit.CurBaseAtk == null && unit.BaseAttackSkills[0] != null && IsAbleToCast(unit, unit.BaseAttackSkills[0]))
        {
            // Reserving the main-hand attack pays its cost and starts its actions. Its progress
            // begins advancing on the next frame. UpdateCastProgress returns at once for a null
            // skill, so a unit that cannot afford the attack waits in the else branch.
            ConsumeResource(unit, unit.BaseAttackSkills[0]);
            unit.CurBaseAtk = unit.BaseAttackSkills[0];
            CastNormalAttackActions(unit);
        }
        else
        {
            UpdateCastProgress(ref unit.BaseAttackProgress.Progress, unit.CurBaseAtk, unit, deltaTime, AttackProgressType.BaseAttack, () =>
            {
                unit.CurBaseAtk = null;
            });
        }
        
        //current off hand attack is null
        if (unit.CurOffHandAtk == null && unit.BaseAttackSkills.Length > 1 && unit.BaseAttackSkills[1] != null && IsAbleToCast(unit, unit.BaseAttackSkills[1]))
        {
            // The off-hand slot works like the main hand but only exists when there is a second
            // base attack. Its progress bar is separate.
            ConsumeResource(unit, unit.BaseAttackSkills[1]);
            unit.CurOffHandAtk = unit.BaseAttackSkills[1];
            CastNormalAttackActions(unit);
        }
        else
        {
            UpdateCastProgress(ref unit.OffHandAttackProgress.Progress, unit.CurOffHandAtk, unit, deltaTime, AttackProgressType.SubBaseAttack, () =>
            {
                unit.CurOffHandAtk = null;
            });
        }
    }

    /// <summary>
    /// Used when a reserved active skill loses its target. It passes the skill's HP, mana and gold
    /// costs back through DealResourceModifyValueToUnit and ModifySharedCurrency.
    /// </summary>
    public void RevertResource(BattleUnit unit,SkillCost skillCost)
    {
        DealResourceModifyValueToUnit(unit, ResourceType.HP, skillCost.HpCost, null,false,false,true);
        DealResourceModifyValueToUnit(unit, ResourceType.MP, skillCost.ManaCost, null,false,false,true);
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, skillCost.GoldCost);
    }

}
