/*
 * Decides whether each hit is dodged, holds the level-scaled formulas that turn dodge, accuracy
 * and armor values into rates, and sets up and tears down a battle. IsDodge first rules out cases
 * that can never be dodged. It then lets player special effects and pet buffs switch avoidance on
 * or off, and compares a per-mille roll against dodge rate minus accuracy, using
 * CalculateAdditionalDodgeValue and its rate/value inverse pair. Setup runs through
 * InitPlayerUnits, which places the player and pets, fills skill slots and then calls
 * InitPlayerLegendaryEffects to attach trigger buffs and timers; abyss and secret-realm rounds add
 * their own effects and timers. ConcludeBattle undoes this by clearing buffs, resetting auto-cast
 * skills and resetting the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    #region 闪避&精准

    /// <summary>
    /// 闪避逻辑：累加闪避值，能得到针对当前角色等级的命中率
    /// </summary>
    public bool IsDodge(BattleUnit caster, BattleUnit target, SkillInstance skillInstance)
    {
        // A missing or dead target can never dodge, and returning here keeps the rest of the
        // method from reading its stats.
        if (target == null || !target.IsAlive)
        {
            return false;
        }

        // Units on the same display side never dodge each other; Ignite is the one skill exempt
        // from this check, so it goes on to the avoidance rules even when both units share a
        // display type.
        if (skillInstance.SkillID != SkillDB.Ignite && caster.BattlePosition.DisplayType == target.BattlePosition.DisplayType)
        {
            return false;
        }

        // Avoidance starts enabled only for normal attacks and active skills; any other skill type
        // can only become dodgeable through the DodgeIgnite case below.
        var CanAvoidance = false;
        if (skillInstance.SkillType == SkillType.NormalAttack || skillInstance.SkillType == SkillType.ActiveSkill)
        {
            CanAvoidance = true;
        }

        // CantDodgeToArmor makes a player target undodgeable outright, ahead of every caster rule,
        // while DodgeIgnite lets the player roll against Ignite even though Ignite is neither a
        // normal attack nor an active skill.
        if (IsPlayerCharacterUnit(target))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CantDodgeToArmor))
            {
                return false;
            }

            if (skillInstance.SkillID == SkillDB.Ignite && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DodgeIgnite))
            {
                CanAvoidance = true;
            }
        }

        // Caster-side player effects only ever clear CanAvoidance, so their order among themselves
        // does not change the result.
        if (IsPlayerCharacterUnit(caster))
        {
            // For normal attacks this forces a hit only when IsSuccessTrigger(20) succeeds; the
            // roll is made only when the effect is present and the skill is a normal attack.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkAccuHit) &&
                skillInstance.SkillType == SkillType.NormalAttack &&
                this.GetUtility<Utility>().IsSuccessTrigger(20))
            {
                //魅血戒
                CanAvoidance = false;
            }

            // Active skills cast while the caster has MagicSurge cannot be dodged if any damage
            // effect on the skill's effect prefab deals fire, ice or thunder damage; a skill whose
            // config has no effect prefab keeps its avoidance.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MsSkillAccuHit) &&
                skillInstance.SkillType == SkillType.ActiveSkill && caster.UnitBuffs.HasBuff(BuffDB.MagicSurge))
            {
                var skillConfig = this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID);
                if (skillConfig.EffectPrefab != null)
                {
                    var effects = skillConfig.EffectPrefab.GetComponent<SkillEffectView>().Effects;
                    foreach (var effect in effects)
                    {
                        DealDmgEffect elementalDamageEffect = effect as DealDmgEffect;
                        if (elementalDamageEffect != null)
                        {
                            var elementDamageTypes = elementalDamageEffect.GetElementDamageTypes(true, skillInstance);
                            if (elementDamageTypes.Contains(ElementDamageType.Fire) ||
                                elementDamageTypes.Contains(ElementDamageType.Ice) ||
                                elementDamageTypes.Contains(ElementDamageType.Thunder))
                            {
                                CanAvoidance = false;
                                // The break leaves only the effects loop; once avoidance is off,
                                // later effects cannot change it.
                                break;
                            }
                        }
                    }
                }
            }

            // Unlike the effect above, this one needs no roll: every normal attack from the player
            // hits.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkDefHit) &&
                skillInstance.SkillType == SkillType.NormalAttack)
            {
                //无双带
                CanAvoidance = false;
            }
        }

        // Pets always hit targets carrying PetAtkNoDodge, whatever the target-side effects
        // allowed.
        if (caster.UnitType == BattleUnitType.PlayerPet && target.UnitBuffs.HasBuff(BuffDB.PetAtkNoDodge))
        {
            CanAvoidance = false;
        }
        
        // Only here is randomness used for the dodge itself; when CanAvoidance is false the method
        // returns false without rolling or sending DodgeEvent.
        if (CanAvoidance)
        {
            //查询玩家攻击计算后的属性，
            var accuracyUnitStats = caster.UnitStats;
            // A player caster's accuracy comes from a separately constructed UnitStats with
            // AddAllTempStats applied for this skill and target, so temporary bonuses count toward
            // this roll without being added to caster.UnitStats; other casters use their stats as
            // they stand.
            if(IsPlayerCharacterUnit(caster))
            {
                accuracyUnitStats = new UnitStats(caster.UnitStats);
                AddAllTempStats(ref accuracyUnitStats, skillInstance, target);
            }
            //命中
            var dodgeValue = target.UnitStats.GetStatsValue(StatsType.DodgeValue);
            // For non-boss casters, a target above the caster's level has its dodge value raised
            // until it reaches 8% dodge per level of difference, capped at 80%; boss attacks use
            // the target's own dodge value only.
            if (caster.UnitType != BattleUnitType.Boss)
            {
                dodgeValue += this.CalculateAdditionalDodgeValue(target.Level, caster.Level, dodgeValue);
            }

            // dodgeRate is per mille: the dodge rate from the value, rounded up to thousandths,
            // minus the accuracy reduction. Example: dodge value 100 at target level 10 gives
            // 0.475, about 475; a level-10 caster with accuracy 40 subtracts 500, so dodgeRate is
            // negative and the target cannot dodge.
            var dodgeRate = Mathf.CeilToInt(this.CalculateCurrentDodgeRate(dodgeValue, target.Level) * 1000)
                            - this.CalAccuRateForLevel(caster.Level, accuracyUnitStats.GetStat(StatsType.Accuracy).ModifiedValue);
            // Random.Range on ints excludes its upper bound, so the roll is 0 to 999 and a
            // dodgeRate of 300 dodges 30% of the time; a rate of 0 or below never dodges and 1000
            // or above always does.
            if (UnityEngine.Random.Range(0, 1000) < dodgeRate)
            {
                this.SendEvent<DodgeEvent>(new DodgeEvent(caster, target, skillInstance));
                return true;
            }

            // DodgeTwice gives a player target a second roll at the same rate after a failed first
            // one; at 300 per mille the overall chance becomes 1 - 0.7 × 0.7 = 51%.
            if (IsPlayerCharacterUnit(target))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DodgeTwice))
                {
                    if (UnityEngine.Random.Range(0, 1000) < dodgeRate)
                    {
                        this.SendEvent<DodgeEvent>(new DodgeEvent(caster, target, skillInstance));
                        return true;
                    }
                }
            }
        }

        return false;
    }

	/// <summary>
	/// 命中额外减少量：计算精准减少命中（不可低于0）
	/// </summary>
	/// <param name="casterLevel">当前角色等级</param>
	/// <param name="accuracyValue">额外的命中</param>
	/// <returns>减去后对命中影响的千分比</returns>
	public int CalAccuRateForLevel(int casterLevel, int accuracyValue)
	{
        // The result is per mille and is subtracted from the dodge rate in IsDodge; zero accuracy
        // gives 0, and casterLevel is a divisor in both branches.
        if (accuracyValue <= 0)
        {
            return -accuracyValue * 50 / casterLevel;
        }
        else
        {
            // Positive accuracy follows a diminishing curve that never reaches 1000: accuracy 40
            // at level 10 gives 40 / (40 + 40) = 0.5, so 500; accuracy 120 at the same level gives
            // 750.
            return Mathf.RoundToInt((float)accuracyValue / (accuracyValue + 4 * casterLevel) * 1000);
        }
    }
    /// <summary>
    /// 目标等级高于施法者时额外获得的闪避值
    /// </summary>
    /// <param name="targetLevel">目标等级</param>
    /// <param name="casterLevel">施法者等级</param>
    /// <param name="baseDodgeValue">目标最基础的闪避值</param>
    /// <returns></returns>
    public int CalculateAdditionalDodgeValue(int targetLevel, int casterLevel, int baseDodgeValue)
	{
        // Only a target above the caster's level gains anything; equal or lower levels return 0.
        int levelDiff = targetLevel - casterLevel;
        if (levelDiff <= 0)
        {
            return 0;
        }

        //每差一级闪避率加8%，并且最大不超过80%
        float targetRate = Mathf.Min(0.8f, 0.08f * levelDiff);
        //单单闪避值的闪避率
        float currentRate = CalculateCurrentDodgeRate(baseDodgeValue, targetLevel);
        // Example: a level difference of 3 gives a target rate of 0.24. A level-10 target with
        // base dodge 20 has 0.95 × 20 / 120 ≈ 0.158, below the target, so the gap is filled; with
        // base dodge 40 it would already have about 0.271 and gain nothing.
        if (currentRate >= targetRate)
        {
            //如果自身闪避率已经大于该阈值，那么不需要额外闪避值
            return 0;
        }

        //得到目标闪避率的总闪避值
        int totalDodgeValue = CalculateTotalDodgeValueForRate(targetRate, targetLevel);
        // Continuing the example, the value for 0.24 at level 10 is ceil(10 × 0.24 × 10 / 0.71) =
        // 34, so 14 is added to the base 20; the result is always the gap to that total, never a
        // replacement value.
        int additionalDodgeValue = totalDodgeValue - baseDodgeValue;
        // Keeps the bonus non-negative even if the inverse formula lands below the base value.
        if (additionalDodgeValue < 0)
        {
            return 0;
        }

        return additionalDodgeValue;
    }

    /// <summary>
    /// Inverse of CalculateCurrentDodgeRate: solving rate = 0.95v / (v + 10L) for v gives 10 × rate
    /// × L / (0.95 − rate), rounded up so the value reaches at least the requested rate.
    /// </summary>
    public int CalculateTotalDodgeValueForRate(float targetRate, int level)
    {
        // Rates of 0.95 or more cannot be reached and would zero or flip the sign of the divisor,
        // so they are clamped to 0.94, which at level 10 asks for a value of 9400.
        if (targetRate >= 0.95f)
        {
            targetRate = 0.94f;
        }

        return Mathf.CeilToInt(10 * targetRate * level / (0.95f - targetRate));
    }

    /// <summary>
    /// The rate approaches but never reaches 0.95 as the value grows, and the level term makes the
    /// same value worth less at higher levels: value 100 gives 0.475 at level 10 but about 0.317 at
    /// level 20. Non-positive values give 0.
    /// </summary>
    public float CalculateCurrentDodgeRate(int dodgeValue, int level)
    {
        if(dodgeValue <= 0)
        {
            return 0;
        }

        return 0.95f * dodgeValue / (dodgeValue + 10 * level);
    }

    /// <summary>
    /// 计算通过添加的基础护甲得到目标比例减伤
    /// </summary>
    public int CalculateTotalArmorValueForRate(float targetRate, int level)
    {
        // Inverse of CalculateCurrentDefenceRate: the rate curve stays below 0.9, so a request at
        // or above it returns Int32.MaxValue as an unreachable amount. Otherwise 0.45 at level 10
        // gives 15 × 0.45 × 10 / 0.45 = 150.
        if (targetRate >= 0.9f)
        {
            return Int32.MaxValue;
        }
        return Mathf.CeilToInt(15 * targetRate * level / (0.9f - targetRate));
    }
    /// <summary>
    /// Positive armor reduces damage along a curve capped below 0.9: armor 150 at level 10 gives
    /// 0.9 × 150 / 300 = 0.45. Zero gives 0, and negative armor yields a negative rate that scales
    /// linearly, so -100 at level 10 gives -0.05.
    /// </summary>
    public float CalculateCurrentDefenceRate(int ArmorValue, int level)
    {
        if(ArmorValue <= 0)
        {
            return (float)ArmorValue / (200 * level);
        }
        return 0.9f * ArmorValue / (ArmorValue + 15 * level);
    }

    #endregion
    /// <summary>
    /// Picks abyss effects from the hero's selected floor and appends them to
    /// ActiveAbyssEffectTypes, which is not cleared here. Floors 1 to 20 get one of the five types
    /// 0 to 4, floors up to 40 up to two distinct effects, and higher floors up to three.
    /// </summary>
    public void InitAbyssEffect()
    {
        int curFloor = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SelectedAbyssFloor;
        var targetAbyssEffects = new List<int>() { 0, 1, 2, 3, 4 };

        if (curFloor >= 1 && curFloor <= 20)
        {
            // The int overload of Random.Range excludes 5, so this draws one of 0 to 4;
            // targetAbyssEffects is not consulted in this branch.
            _BattleStatsModel.ActiveAbyssEffectTypes.Add((AbyssEffectType)UnityEngine.Random.Range(0, 5));
        }
        else if (curFloor <= 40)
        {
            AddRandomAbyssEffects(targetAbyssEffects, 2);
        }
        else
        {
            AddRandomAbyssEffects(targetAbyssEffects, 3);
        }
    }

    private void AddRandomAbyssEffects(List<int> targetAbyssEffects, int effectCount)
    {
        var effectList = new List<int>();
        for (int i = 0; i < effectCount; i++)
        {
            // Only a pick that returns 1 adds an effect. effectCount is therefore an upper bound,
            // and effectList is shared across picks, so an effect already picked is not drawn again.
            if (this.GetUtility<Utility>().GetRandomTFromArray(targetAbyssEffects, effectList, out int effect) == 1)
            {
                effectList.Add(effect);
                _BattleStatsModel.ActiveAbyssEffectTypes.Add((AbyssEffectType)effect);
            }
        }
    }

    /// <summary>
    /// Teardown closes the DPS session and switches the game state to BattleEnd before any buff is
    /// removed, then empties auto-cast skills, de-initialises condition stats, refills potions and
    /// resets the field.
    /// </summary>
    public void ConcludeBattle()
    {
        _PlayerModel.DPSStatisticsManager.EndCurrentSession();
        GameCore.GameState.Value = GameStates.BattleEnd;
        // PlayerUnits is indexed by deploy position and may have empty slots, hence the null
        // check; the dummy unit is optional in the same way.
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null)
            {
                RemoveBuffs(_BattleStatsModel.PlayerUnits[i]);
            }
        }
        if (_BattleStatsModel.DummyUnit != null)
        {
            RemoveBuffs(_BattleStatsModel.DummyUnit);
        }

        // Every auto-cast skill starts the next battle with an empty energy pool and no cooldown
        // left.
        foreach (var autoCastSkill in _PlayerModel.AutoCastSkillInstances.Values)
        {
            autoCastSkill.EnergyPool = 0;
            autoCastSkill.SoulSkill.CurrentCooldown = 0f;
        }

        DeInitPlayerBattleConditionStats();
        FullPotionCharge();
        ResetField();
    }

    /// <summary>
    /// Buff IDs are collected into a list first so that RemoveBuff can change ActiveBuffs without
    /// disturbing the sequence being iterated.
    /// </summary>
    private void RemoveBuffs(BattleUnit battleUnit)
    {
        var buffSystem = this.GetSystem<BuffSystem>();
        foreach (var buffID in battleUnit.UnitBuffs.ActiveBuffs.Select(buff => buff.BuffSO.Config.BuffID).ToList())
        {
            buffSystem.RemoveBuff(battleUnit, buffID);
        }
    }
    /// <summary>
    /// Extra targets come from the caster's stat for the skill's kind, normal attack or active
    /// skill, plus 2 for BeiShuiYiZhan while the caster is injured; other skill types can only get
    /// that bonus. Example: a normal attack with ExtraNormalTargetCount 1 gives 1. A null caster
    /// gives 0.
    /// </summary>
    public int GetExtraTargetCount(SkillInstance skillInstance, BattleUnit caster)
    {
        int extraHitCount = 0;

        if (caster == null)
            return 0;

        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            extraHitCount += caster.UnitStats.GetStatsValue(StatsType.ExtraNormalTargetCount);
        }
        else if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            extraHitCount += caster.UnitStats.GetStatsValue(StatsType.ExtraSkillTargetCount);
        }

        if(skillInstance.SkillID == SkillDB.BeiShuiYiZhan && caster.IsInjured())
        {
            extraHitCount += 2;
        }

        return extraHitCount;
    }

    /// <summary>
    /// The index returned by GetNRandomActivePositionsExcludeTarget is used directly into
    /// targetAreaUnits, so the two must describe the same side's array.
    /// </summary>
    public void SwitchTargetUnit(ProjectileView projectileView, BattlePosition targetBattlePosition)
    {
        BattleUnit[] targetAreaUnits = GetTargetBattleUnits(targetBattlePosition.DisplayType == BattleUnitDisplayType.Player);

        //重设投射物的目标unit，只要随机找1个没死的、不是当前目标的目标
        int[] switchTargetPos = GetNRandomActivePositionsExcludeTarget(1, targetAreaUnits, targetBattlePosition);
        
        // If no position is returned, no event is sent and the projectile's target is left
        // unchanged.
        if(switchTargetPos.Length > 0)
            this.SendEvent<ProjectileTargetModifyEvent>(new ProjectileTargetModifyEvent(projectileView, targetAreaUnits[switchTargetPos[0]]));
    }

    /// <summary>
    /// Scans the terrain instances on this position for one whose config SkillID matches TerrainId
    /// and stops at the first match.
    /// </summary>
    private bool IsBattlePositionContainsTerrainType(BattlePosition battlePosition, int TerrainId)
    {
        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances[battlePosition.Position].Count; i++)
        {
            if (_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i].TerrianConfig.SkillID == TerrainId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same matching as IsBattlePositionContainsTerrainType but collects every match in
    /// list order; a position without matches yields an empty array, never null.
    /// </summary>
    private TerrainInstance[] GetTerrainInstancesOfType(BattlePosition battlePosition, int TerrainId)
    {
        List<TerrainInstance> terrainEffectsOfType = new List<TerrainInstance>();

        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances[battlePosition.Position].Count; i++)
        {
            if (_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i].TerrianConfig.SkillID == TerrainId)
                terrainEffectsOfType.Add(_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i]);
        }

        return terrainEffectsOfType.ToArray();
    }

    /// <summary>
    /// Applies the secret realm's player-side negative effects, starts the round timers for the
    /// timed challenge types, then spawns the first wave.
    /// </summary>
    public void InitSecretRealmEffect()
    {
        var skillSystem = this.GetSystem<SkillSystem>();
        for (int i = 0; i < _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Count; i++)
        {
            // Only effects flagged IsEffectPlayer are applied here, each as a level-1 BuffEffect
            // skill the player casts on its own position with a new SuperNumber.
            if (_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].IsEffectPlayer)
            {
                CastSkill(GetPlayerUnit(), GetPlayerUnit().BattlePosition,
                    new SkillInstance(_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].SecretRealmNagetiveEffectId, 1, SkillType.BuffEffect, false),
                    new SuperNumber());
            }
        }
        if(_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Challenge
            || _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Survive
            || _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Hunt)
        {
            // In challenge, survive and hunt rounds a 60-second stage timer ends the round (the
            // only end survive and hunt rounds have), and a 3-second timer spawns further waves.
            _BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown] = new CountDownTimer(false, 60f,
                () =>
                {
                    SecretRealmRoundEnd();
                }, 
                (left, total) =>
                {
                    // The progress callback reports both time left and time elapsed.
                    this.SendEvent<CountDownModifyEvent>(new CountDownModifyEvent(left, total - left));
                });
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] = new CountDownTimer(true, 3f,
                () =>
                {
                    SpawnEnemyWave();
                },
                (left, total) =>
                {
                    this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(new EnemySpawnTimerBarProgressModifyEvent(left, left));
                });
        }
        // Runs for every challenge type, so the round opens with a wave even when no timers were
        // set up.
        SpawnEnemyWave();
    }

    /// <summary>
    /// DeployPositions index 3 is the player's position and indices 0 to 2 are the pets in the
    /// matching pet inventory slots, with -1 meaning not deployed. The player unit is created first
    /// because everything after it goes through GetPlayerUnit.
    /// </summary>
    public void InitPlayerUnits()
    {
        // This fresh DPS session pairs with EndCurrentSession in ConcludeBattle.
        _PlayerModel.DPSStatisticsManager.StartNewSession();
        this.SendEvent<StartSessionEvent>(new StartSessionEvent());
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int[] heroDeployPositions = heroSaveData.DeployPositions;

        InventorySlot[] petInventorySlots = heroSaveData.PetDeployInventory.Slots;

        var playerDeployPos = heroDeployPositions[3];
        Level playerLevel = heroSaveData.HeroLevel;
        _BattleStatsModel.PlayerUnits[playerDeployPos] =
            new BattleUnit(-1, BattleUnitType.Player, playerDeployPos, _BattleStatsModel.PlayerBattleStats, playerLevel.CurLevel
                , heroSaveData.IdleOptionInfo.PlayerPickTargetType, 0, 0);
        for (int i = 0; i < 3; i++)
        {
            // A pet is spawned only when its position is set and its inventory slot is available;
            // i is passed as the slot index.
            if (heroDeployPositions[i] != -1 && petInventorySlots[i].IsAvaliable)
            {
                Pet curPet = petInventorySlots[i].Item as Pet;
                SpawnPetUnit(curPet, heroDeployPositions[i], i);
            }
        }
        SkillSystem skillSystem = this.GetSystem<SkillSystem>();
        // The main-hand skill always fills slot 0; slot 1 is filled only for a non-null off-hand
        // instance with a SkillID other than -1, otherwise it keeps whatever it held.
        GetPlayerUnit().BaseAttackSkills[0] = skillSystem.GetMainHandSkillInstance();

        if (skillSystem.GetOffHandSkillInstance() != null && skillSystem.GetOffHandSkillInstance().SkillID != -1)
        {
            GetPlayerUnit().BaseAttackSkills[1] = skillSystem.GetOffHandSkillInstance();
        }
        // Condition stats are initialised after the base attacks are set and before the active
        // skills read GetActualSkillCD with the unit's stats.
        InitPlayerBattleConditionStats();

        _BattleStatsModel.ClickSkill = skillSystem.GetClickSkillInstance();
        // The click skill starts each battle ready to use.
        _BattleStatsModel.ClickSkill.CurrentCooldown = 0f;
        for (int i = 0; i < skillSystem.GetCastSkillSequenceLength(); i++)
        {
            GetPlayerUnit().ActiveSkills[i] = skillSystem.GetSkillInstanceFromSequence(i);
            if (GetPlayerUnit().ActiveSkills[i] != null)
            {
                // With DoubleCastCharge each active skill starts at minus its actual cooldown
                // instead of 0, e.g. -8 for an 8-second cooldown; empty sequence slots get no
                // value and no event.
                GetPlayerUnit().ActiveSkills[i].CurrentCooldown = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleCastCharge) ? -skillSystem.GetActualSkillCD(GetPlayerUnit().ActiveSkills[i], GetPlayerUnit().UnitStats) : 0f;
                this.SendEvent<SkillCooldownModifyEvent>(new SkillCooldownModifyEvent(i));
            }
        }
        // Legendary effects are attached once the player unit, its skills and condition stats are
        // in place, and before SpawnUnitEvent announces the unit.
        InitPlayerLegendaryEffects();
        this.SendEvent<SpawnUnitEvent>(new SpawnUnitEvent(GetPlayerUnit().BattlePosition));

        FullPotionCharge();

        for (int i = 0; i < heroSaveData.ActiveSoulSkills.Count; i++)
        {
            var skillInstance = heroSaveData.ActiveSoulSkills[i];
            var skillConfig = skillSystem.GetSkillConfig(skillInstance.SkillID);

            // BuffEffect soul skills are switched on by adding a matching temporary buff to the
            // player; LifeFireSrike's buff is added without the skill instance, the others pass
            // it. A BuffEffect skill not listed here gets no buff.
            if (skillConfig.ConditionCastType == ConditionCastType.BuffEffect)
            {
                var buffSystem = this.GetSystem<BuffSystem>();
                if (skillConfig.SkillID == SkillDB.LifeFireSrike)
                {
                    //buffTrigger只添加未实装的灵魂技效果
                    buffSystem.AddBuff(GetPlayerUnit(),GetPlayerUnit(), BuffDB.LifeFire,isTemp:true);
                }
                if (skillConfig.SkillID == SkillDB.FlameSkin)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FlameSkin, skillInstance, isTemp: true);
                }
                if(skillConfig.SkillID == SkillDB.FranticRage)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FranticRageLifeReduce, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.FirePower)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FirePowerTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.IcePower)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IcePowerTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.ThunderPower)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderPowerTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.AbsorbArmor)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AbsorbArmorTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.Pneumatics)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PneumaticsTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.BountyHunter)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BountyHunterTrigger, skillInstance, isTemp: true);
                }
                if (skillConfig.SkillID == SkillDB.Shadow)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ShadowTrigger, skillInstance, isTemp: true);
                }
            }

            // Injure-type soul skills share one timer key, so several of them still leave a single
            // timer; every second it adds 1 energy only while the player is injured.
            if(skillConfig.GenEnergyType == GenEnergyType.Injure)
            {
                _BattleStatsModel.CountDownTimerDict[CountDownType.InjuredGenEnergy] = new CountDownTimer(true, 1f, () => {
                    if(GetPlayerUnit().IsInjured())
                        UpdateAutoCastSkillEnergyPool(GenEnergyType.Injure, 1f);
                });
            }
        }
    }

    /// <summary>
    /// Turns each legendary special effect the player has into a temporary trigger buff the player
    /// applies to itself, one check per effect, so several effects add several buffs. SpreadIgnite
    /// and InspirePet use timers instead, and all of this needs the player unit from
    /// InitPlayerUnits.
    /// </summary>
    public void InitPlayerLegendaryEffects()
    {
        var buffSystem = this.GetSystem<BuffSystem>();

        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteChest))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteChest, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteHelmet))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteHelmet, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SpreadIgnite))
        {
            // SpreadIgnite works through a 2-second timer calling UpdateSpreadIgniteEffect rather
            // than through a buff.
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpreadIgnite] = new CountDownTimer(true, 2f, () =>
            {
                UpdateSpreadIgniteEffect();
            });
        }
        if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastSumAtkSpd))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CastSumAtkSpdTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SecondaryThunder))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SecondaryThunderTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritManaRegen))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritManaRegenTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IceRegen))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IceRegenTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExplodeIgnite))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ExplodeIgniteTrigger, isTemp: true);
        }
        // ElementRing adds three triggers, one per element; PhyMagIncOther below adds two.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementRing))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingFireTrigger, isTemp: true);
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingIceTrigger, isTemp: true);
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingThunderTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderStun))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderStunTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritWeak))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritWeakTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExtraDark))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ExtraDarkTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhyMagIncOther))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PhyIncMagTrigger, isTemp: true);
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.MagIncPhyTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockMagicSurge))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockMagicSurgeTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockArmor))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockArmorTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireDmgIncThorns))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FireDmgIncThornsTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockCastSpd))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockCastSpdTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllUnitSpdUpAura))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AllUnitSpdUpAura, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TerrainArmor))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TerrainArmorTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkFreeze))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BaseAtkFreezeTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedAttackSpeed))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BleedAttackSpeedTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TerrainHitLessDodge))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TerrainHitLessDodgeTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PenetrateStun))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PenetrateStunTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonPen))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PoisonPenTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllSkillDark))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AllSkillDarkTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteFreezeThunder))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteFreezeThunderTrigger, isTemp: true);
        }
        // InspirePet fires once right away, then on a timer every 10 seconds, or every 5 with
        // InspirePetEnhance, which also widens each inspiration to all pets.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePet))
        {
            InspirePet();
            float interval = 10f;
            if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePetEnhance))
            {
                interval = 5f;
            }
            _BattleStatsModel.CountDownTimerDict[CountDownType.InspirePet] = new CountDownTimer(true, interval, () =>
            {
                InspirePet();
            });
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderApplyFreeze))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderApplyFreezeTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SkillRedDodge))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SkillRedDodgeTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritRegenMaxHp))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritRegenMaxHpTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritThunder))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritThunderTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakeSkillRegenHp))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TakeSkillRegenHPTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakeSkillReduceAP))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TakeSkillReduceAPTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HpRengeEnTenS))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.HpRengeEnTenSTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastFreezeSelf))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CastFreezeSelfTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkIncAp))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BaseAtkIncApTrigger, isTemp: true);
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteIncIgnite))
        {
            buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteIncIgniteTrigger, isTemp: true);
        }
    }

    /// <summary>
    /// With InspirePetEnhance every living pet gets the InspirePet buff; otherwise one living pet
    /// is chosen at random, since Random.Range excludes Count. No living pets means no buff, and
    /// the player is always the buff's source.
    /// </summary>
    public void InspirePet()
    {
        var buffSystem = this.GetSystem<BuffSystem>();
        

        var alivePetUnits = GetAlivePetUnits();
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePetEnhance))
        {
            for (int i = 0; i < alivePetUnits.Count; i++)
            {
                buffSystem.AddBuff(GetPlayerUnit(), alivePetUnits[i], BuffDB.InspirePet, isTemp: true);

            }
        }
        else if (alivePetUnits.Count > 0)
        {
            buffSystem.AddBuff(GetPlayerUnit(), alivePetUnits[UnityEngine.Random.Range(0,alivePetUnits.Count)], BuffDB.InspirePet, isTemp: true);
        }
    }
}
