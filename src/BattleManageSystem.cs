/*
 * Runs the battle loop for the selected hero. InitBattle picks a wave configuration and creates
 * countdown timers for the current challenge type. UpdateGameStatusPerFrame then ticks those
 * timers, regenerates resources, advances attacks and cooldowns for living units, expires terrain
 * effects and drives the click attack. All state lives in the battle stats, player and core models
 * cached in OnInit, so OnInit must run before any other method. Enemy count changes go through
 * ModifyEnemyAmount, which refreshes the surrounded condition and decides whether the next wave
 * spawns or story progress advances.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    private static readonly int[] PetPassiveBuffs = new int[]
    {
        BuffDB.PetHpRegenBuff,
        BuffDB.PetMpRegenBuff,
        BuffDB.PetCritBuff,
        BuffDB.PetElementalDmgBuff,
        BuffDB.PetSpeedBuff,
        BuffDB.PetCritDmgBuff,
        BuffDB.PetLifeLeachBuff,
        BuffDB.PetPierceBuff,
        BuffDB.PetDmgReduceBuff,
        BuffDB.PetDmgBuff,
        BuffDB.PetOnhitHpRegenBuff,
        BuffDB.PetOnhitMpRegenBuff,
        BuffDB.PetShieldRegenBuff,
        BuffDB.PetPotionChargeBuff,
        BuffDB.PetEliteDmgBuff,
        BuffDB.PetCrowdControlBuff,
        BuffDB.PetExecuteBuff,
        BuffDB.PetSplashDmgBuff,
        BuffDB.PetSpeedDmgBuff,
        BuffDB.PetArmorShieldBuff,
        BuffDB.PetShieldArmorBuff
    };

    /// <summary>
    /// Cached by OnInit; every other method dereferences these, so they are null until the system
    /// has been initialised.
    /// </summary>
    private BattleStatsModel _BattleStatsModel;
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;

    /// <summary>
    /// Length in seconds of the LimitTimeKill stage countdown; when it runs out the battle finishes
    /// with BattleFinishedEvent(true).
    /// </summary>
    public const float MASSARCETIMER = 180f;
    /// <summary>
    /// Length in seconds of the Abyss stage countdown; when it runs out the battle finishes with
    /// BattleFinishedEvent(false).
    /// </summary>
    public const float ABYSSTIMER = 180f;

    /// <summary>
    /// Maps the monster type on a LimitTimeKill ticket to the wave used for that battle; a ticket
    /// whose type has no entry here makes the lookup in InitBattle throw KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<MonsterType, int> MonsterType2WaveIdDict = new Dictionary<MonsterType, int>
    {
        { MonsterType.Forest, WaveDataDB.ForestEnemyWave },
        { MonsterType.Desert, WaveDataDB.DesertEnemyWave },
        { MonsterType.Cave, WaveDataDB.CaveEnemyWave },
        { MonsterType.IceLand, WaveDataDB.IceLandEnemyWave },
        { MonsterType.Volcano, WaveDataDB.VolcanoEnemyWave },
        { MonsterType.TreasureBay, WaveDataDB.TreasureBay }
    };

    /// <summary>
    /// Caches the three models, then subscribes to inventory changes for the lifetime of the
    /// system.
    /// </summary>
    protected override void OnInit()
    {
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();

        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            // Only the weapon and offhand equipment slots clear the stored scepter damage; other
            // inventories and other equipment slots leave it untouched.
            if (e.InventoryType == InventoryType.Equipment)
            {
                if (e.SlotIdx == (int)EquipmentSlotType.Weapon || e.SlotIdx == (int)EquipmentSlotType.Offhand)
                {
                    _BattleStatsModel.ClearScepterDamage();
                }
            }
        });
    }

    public BattleUnit GetPlayerUnit()
    {
        // Index 3 of DeployPositions holds the battle position the hero itself was deployed to,
        // and that value indexes PlayerUnits. If that slot holds no unit, the result is null.
        int battlePosition = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[3];
        return _BattleStatsModel.PlayerUnits[battlePosition];
    }

    public BattleUnit GetUnitBaseOnBattlePosition(BattlePosition battlePosition)
    {
        // Player and Enemy index their arrays with Position, Dummy ignores Position and returns
        // the single dummy unit, and any other display type leaves the result null.
        BattleUnit battleUnit = null;
        switch (battlePosition.DisplayType)
        {
            case BattleUnitDisplayType.Player:
                battleUnit = _BattleStatsModel.PlayerUnits[battlePosition.Position];
                break;
            case BattleUnitDisplayType.Enemy:
                battleUnit = _BattleStatsModel.EnemyUnits[battlePosition.Position];
                break;
            case BattleUnitDisplayType.Dummy:
                battleUnit = _BattleStatsModel.DummyUnit;
                break;
        }
        return battleUnit;
    }

    private int GetAdventrueWave()
    {
        // Story_1_5 is always a candidate, so the list is never empty and the random pick below
        // cannot fail.
        List<int> avaliableWaves = new List<int> { WaveDataDB.Story_1_5 };
        // Progress is chapter*5+stage, and each further boss wave unlocks at 9, 14, 19 and 24. For
        // example, chapter 2 stage 0 gives 10, so Story_1_5 and Story_2_5 are both candidates.
        int passedStories = _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter * 5 +
                          _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryStage;

        if (passedStories >= 9)
            avaliableWaves.Add(WaveDataDB.Story_2_5);

        if (passedStories >= 14)
            avaliableWaves.Add(WaveDataDB.Story_3_5);

        if (passedStories >= 19)
            avaliableWaves.Add(WaveDataDB.Story_4_5);

        if (passedStories >= 24)
            avaliableWaves.Add(WaveDataDB.Story_5_5);

        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count-1 is reachable with equal chance.
        return avaliableWaves[UnityEngine.Random.Range(0, avaliableWaves.Count)];
    }

    public void InitBattle()
    {
        // Clears the scepter damage left over from the previous battle before any timer or wave is
        // set up.
        _BattleStatsModel.ClearScepterDamage();

        //每秒回药水
        _BattleStatsModel.CountDownTimerDict[CountDownType.EverySecond]
            = new CountDownTimer(true, 1f, () =>
            {
                UpdatePotionsPerSec();
            }, (left, total) =>
            {
            });

        // Adventure spawns a wave each time a repeating timer elapses, with the period taken from
        // the saved adventure settings; the progress callback reports remaining and elapsed time
        // to the spawn bar.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            //设置怪物生成计时
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy]
                = new CountDownTimer(true, GetAdventrueModeSaveInfo().WaveInterval, () =>
                {
                    //生成怪物
                    this.SendEvent(new SpawnTimerBarFinishEvent());
                    SpawnEnemyWave();
                }, (left, total) =>
                {
                    this.SendEvent(new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
                });
            // The Adventure wave is chosen once per battle, so every spawn in this battle uses the
            // same config.
            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(GetAdventrueWave());
        }
        // The Story spawn timer is created paused and pauses itself again after each spawn. The
        // next wave therefore comes only after ModifyEnemyAmount restarts it once the field is
        // clear, three seconds later.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            //设置怪物生成计时
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy]
                = new CountDownTimer(true, 3f, () =>
                {
                    //生成怪物
                    this.SendEvent(new SpawnTimerBarFinishEvent());
                    SpawnEnemyWave();
                    _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();
                }, (left, total) =>
                {
                    this.SendEvent(new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
                });
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();

            // The wave index uses the same chapter*5+stage scheme; for example, chapter 1 stage 2
            // reads StoryWaves[7], so the array needs an entry for every reachable combination.
            int waveId = _BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 + _BattleStatsModel.StoryModeInfo.CurrentStoryStage;
            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(WaveDataDB.StoryWaves[waveId]);
        }
        // LimitTimeKill has no spawn timer, only a one-shot stage countdown. Its enemies come from
        // the single SpawnEnemyWave call at the end of InitBattle and from whatever reacts to the
        // wave config.
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            _BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown]
                = new CountDownTimer(false, MASSARCETIMER, () =>
                {
                    this.SendEvent(new BattleFinishedEvent(true));
                }, (left, total) =>
                {
                    this.SendEvent(new CountDownModifyEvent(left, total - left));
                });

            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(MonsterType2WaveIdDict[_BattleStatsModel.MassarceTicket.MonsterType]);
            // The ticket's enemy level replaces the level held in the loaded wave config for this
            // battle.
            _BattleStatsModel.WaveDataConfig.WaveEnemyLevel = _BattleStatsModel.MassarceTicket.EnemyLevel;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            // Abyss adds optional curses chosen by ActiveAbyssEffectTypes, a repeating five-second
            // spawn timer and a one-shot countdown that ends the battle with false.
            BuffSystem buffSystem = this.GetSystem<BuffSystem>();

            //诅咒buff
            if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.StickyBuff))
            {
                // The player unit is both source and target of the curse, and it is applied once
                // at battle start.
                buffSystem.AddBuff(
                    GetPlayerUnit(),
                    GetPlayerUnit(),
                    BuffDB.StickyBuff);
            }

            //随机生成一个深渊波次
            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(WaveDataDB.AbyssWaves[Random.Range(0, WaveDataDB.AbyssWaves.Length)]);

            //设置怪物生成计时
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy]
                = new CountDownTimer(true, 5f, () =>
                {
                    //生成怪物
                    this.SendEvent(new SpawnTimerBarFinishEvent());
                    SpawnEnemyWave();
                }, (left, total) =>
                {
                    this.SendEvent(new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
                });
            _BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown]
                = new CountDownTimer(false, ABYSSTIMER, () =>
                {
                    this.SendEvent(new BattleFinishedEvent(false));
                }, (left, total) =>
                {
                    this.SendEvent(new CountDownModifyEvent(left, left));
                });
            //每15秒中毒
            if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.PlagueBuff))
            {
                // No progress callback is passed, so this curse ticks without any UI updates.
                _BattleStatsModel.CountDownTimerDict[CountDownType.Plague]
                    = new CountDownTimer(true, 15f, () =>
                    {
                        buffSystem.AddBuff(
                            GetPlayerUnit(),
                            GetPlayerUnit(),
                            BuffDB.PlagueBuff);
                    }, null);
            }

            //每10秒雷击
            if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.Thunder))
            {
                // The thunder skill is cast by the player unit at the player's own position, so it
                // lands on the hero rather than on an enemy.
                _BattleStatsModel.CountDownTimerDict[CountDownType.Thunder]
                    = new CountDownTimer(true, 10f, () =>
                    {
                        CastSkill(
                            GetPlayerUnit(),
                            GetPlayerUnit().BattlePosition,
                            new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ExtraSkill));
                    }, null, 20f);
            }
        }
        // DemonicAbyss reuses the Abyss random wave and five-second spawn timer but adds no curses
        // and no stage countdown, so this setup puts no time limit on the battle.
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            //随机生成一个深渊波次
            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(WaveDataDB.AbyssWaves[Random.Range(0, WaveDataDB.AbyssWaves.Length)]);
            //设置怪物生成计时
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy]
                = new CountDownTimer(true, 5f, () =>
                {
                    //生成怪物
                    this.SendEvent(new SpawnTimerBarFinishEvent());
                    SpawnEnemyWave();
                }, (left, total) =>
                {
                    this.SendEvent(new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
                });
        }

        // UpdateGameStatusPerFrame returns early until this state is set, so the timers created
        // above are not ticked by it before this point.
        GameCore.GameState.Value = GameStates.Battle;

        //自动喝药水
        TryAutoUsePotion((int)PotionType.Hp);
        TryAutoUsePotion((int)PotionType.Mp);

        //影・sp 战斗开始减蓝
        if (GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.ShadowTrigger))
        {
            // With the Shadow trigger buff, its periodic effect is applied once right away at
            // battle start. It uses a buff instance built against the active Shadow soul skill
            // rather than waiting for the periodic tick.
            BuffSystem buffSystem = this.GetSystem<BuffSystem>();
            PeriodicEffectBuffSO periodicSkillEffect = (buffSystem.GetBuffSO(BuffDB.ShadowTrigger) as PeriodicEffectBuffSO);
            periodicSkillEffect.Effect.ApplyEffect(
                GetPlayerUnit(),
                buffSystem.GenerateBuffInstance(
                    GetPlayerUnit(),
                    buffSystem.GetBuffSO(BuffDB.ShadowTrigger),
                    this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.Shadow)));
        }

        // SecretRealm only loads its config here and spawns nothing, and BossChanllenge neither
        // loads nor spawns. For example, a stone three enum steps after SecretRealmStone_1 loads
        // wave id SecretRealm1 + 3.
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            // Secret realm waves are taken by offset from SecretRealm1, counted from SecretRealmStone_1.
            // This relies on the stone enum and the wave ids being in the same order.
            _BattleStatsModel.WaveDataConfig = this.GetWaveConfig(WaveDataDB.SecretRealm1 + ((int)_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone_1));
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            //暂时bosschallenge不需要wave
        }
        else SpawnEnemyWave();
    }

    public void ClickAttack(BattleUnit target)
    {
        // A null target returns before retargeting, so an empty auto-click leaves the current
        // target alone.
        if (target == null) return;
        // The player retargets on every click, even when the click skill is cooling down or cannot
        // be cast.
        PickPlayerTarget(target.BattlePosition);
        SkillSystem skillSystem = this.GetSystem<SkillSystem>();
        if (_BattleStatsModel.ClickSkill.CurrentCooldown <= 0f
            && IsAbleToCast(
                GetPlayerUnit(),
                skillSystem.GetClickSkillInstance()))
        {
            // Resources are consumed before the cast, and only after both the cooldown and
            // IsAbleToCast checks pass.
            ConsumeResource(GetPlayerUnit(), skillSystem.GetClickSkillInstance());
            CastSkill(
                GetPlayerUnit(),
                target.BattlePosition,
                skillSystem.GetClickSkillInstance());
            GuidanceProgressStore.Complete(GuidanceTopic.BattleClick);

            // The cooldown is reset to the config base value; UpdateGameStatusPerFrame then drains
            // it faster by ClickFreq_Percent. For example, a 1 second cooldown with 50% drains 1.5
            // per second, so it is ready after about 0.67 seconds.
            _BattleStatsModel.ClickSkill.CurrentCooldown = skillSystem.GetSkillConfig(_BattleStatsModel.ClickSkill.SkillID).Cooldown;
        }
    }

    public void ClickPlayer(BattleUnit battleUnit)
    {
        // Clicking the hero's own character casts this skill only with ClickAllDmgRed. It checks
        // no cooldown and consumes no resource.
        if (IsPlayerCharacterUnit(battleUnit)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickAllDmgRed))
        {
            CastSkill(
                GetPlayerUnit(),
                battleUnit.BattlePosition,
                new SkillInstance(SkillDB.BerserkerClickCharacter, 1, SkillType.ClickAttack));
        }
    }

    public void UpdateGameStatusPerFrame(float deltaTime)
    {
        // Outside the Battle state nothing is ticked, including timers, regen and cooldowns.
        if (GameCore.GameState.Value != GameStates.Battle) return;
        // Timers tick first, so spawns or battle endings they trigger happen before units update
        // in the same frame.
        UpdateAllBattleCountDownTimers(deltaTime);

        //更新所有角色状态
        foreach (BattleUnit unit in _BattleStatsModel.PlayerUnits)
        {
            // Null slots and dead units are skipped; each living unit gets regen, then attack,
            // then cooldown, in that order.
            if (unit != null && unit.IsAlive)
            {
                UpdateBattleUnitStatus(unit, deltaTime);
                UpdateUnitAttack(unit, deltaTime);
                UpdateUnitSkillCoolDown(unit, deltaTime);
            }
        }

        //更新所有敌人状态
        foreach (BattleUnit unit in _BattleStatsModel.EnemyUnits)
        {
            if (unit != null && unit.IsAlive)
            {
                UpdateBattleUnitStatus(unit, deltaTime);
                UpdateUnitAttack(unit, deltaTime);
                UpdateUnitSkillCoolDown(unit, deltaTime);
            }
        }

        //dummy update
        if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
        {
            UpdateBattleUnitStatus(_BattleStatsModel.DummyUnit, deltaTime);
            UpdateUnitAttack(_BattleStatsModel.DummyUnit, deltaTime);
            UpdateUnitSkillCoolDown(_BattleStatsModel.DummyUnit, deltaTime);
        }

        UpdateSkillEffectInstance(deltaTime);

        //自动施放技能
        foreach (AutoCastSkillEffectInstance instance in _PlayerModel.AutoCastSkillInstances.Values)
        {
            // Soul skill cooldowns drain faster with the hero's CoolDownAccelerate_Percent; at
            // 25%, each second removes 1.25 seconds. Nothing clamps them at zero, so they can end
            // slightly negative.
            if (instance.SoulSkill.CurrentCooldown > 0f)
            {
                instance.SoulSkill.CurrentCooldown -= deltaTime * (1f + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent) * 0.01f);
            }
        }

        //click释放间隔
        if (_BattleStatsModel.ClickSkill.CurrentCooldown > 0f)
        {
            // ClickFreq_Percent speeds the click cooldown the same way CoolDownAccelerate_Percent
            // speeds skills.
            _BattleStatsModel.ClickSkill.CurrentCooldown -= deltaTime * (1f + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.ClickFreq_Percent) * 0.01f);
            // Slot index -1 marks the click skill. The value is the remaining cooldown as a
            // fraction of the base cooldown, e.g. 0.3 left of 1.2 sends 0.25.
            this.SendEvent(new SkillCooldownModifyEvent(
                -1,
                _BattleStatsModel.ClickSkill.CurrentCooldown / this.GetSystem<SkillSystem>().GetSkillConfig(_BattleStatsModel.ClickSkill.SkillID).Cooldown));
        }
        // Either the AutoClickSup support gem or the AutoCastClickAtk effect fires the click
        // attack at the hero's current target whenever it is ready.
        if (_BattleStatsModel.ClickSkill.ContainsSupportGem(SupportGemDB.AutoClickSup)
            || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AutoCastClickAtk))
        {
            if (_BattleStatsModel.ClickSkill.CurrentCooldown <= 0f)
            {
                ClickAttack(GetPlayerUnit().Target);
            }
        }
    }

    public void UpdatePotionsPerSec()
    {
        // Runs once a second from the EverySecond timer set up in InitBattle.
        InventorySlot[] slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
        for (var i = 0; i < slots.Length; i++)
        {
            // Slots without an item are skipped, so an empty potion slot gains no charge.
            if (slots[i] != null && slots[i].Item != null)
            {
                // The slot index doubles as potion type: the slot matching PotionType.Hp uses the
                // HP charge stat and every other slot the MP one.
                int regen = (i == (int)PotionType.Hp ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionChargeRegenPerSec) : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionChargeRegenPerSec));

                regen += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionChargeRegenPerSec);
                // The combined per-second value is scaled by 10 before charging; for example, HP
                // regen 3 plus general regen 2 charges 50 into the HP slot.
                ChargePotion(regen * 10, i);
            }
        }
    }

    public void UpdateBattleUnitStatus(BattleUnit unit, float deltaTime)
    {
        if (unit.IsAlive)
        {
            // Living units have DeathHandled cleared, so a unit brought back can be handled as
            // dead again later.
            unit.DeathHandled = false;
        }
        unit.UpdateStealTimer(deltaTime);
        float extraHpRegen = 0f;
        float extraMpRegen = 0f;
        // The factor starts at 1, leaving shield regen unchanged, unless ShiledUseMpRegenEn
        // replaces it with MpRegenEnhance_Percent/100; for example, 150 gives 1.5.
        float shieldUseMpRegenEnhance = 1f;
        if (IsPlayerCharacterUnit(unit))
        {
            // The extra regen is the missing fraction of the pool; at 300 of 1000 HP it is 0.7,
            // passed into AccumulateHpRegen.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessHpRegenEnMore))
                extraHpRegen = ((unit.UnitStats.MaxHP - unit.CurHp) / unit.UnitStats.MaxHP).ToFloat();
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessMpRegenEnMore))
                extraMpRegen = ((unit.UnitStats.MaxMP - unit.CurMp) / unit.UnitStats.MaxMP).ToFloat();
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShiledUseMpRegenEn))
                shieldUseMpRegenEnhance = unit.UnitStats.GetStatsValue(StatsType.MpRegenEnhance_Percent) * 0.01f;
        }
        SuperNumber hpRegen = unit.AccumulateHpRegen(deltaTime, extraHpRegen);
        SuperNumber mpRegen = unit.AccumulateMpRegen(deltaTime, extraMpRegen);
        SuperNumber shieldRegen = unit.AccumulateShieldRegen(deltaTime) * (SuperNumber)shieldUseMpRegenEnhance;
        if (IsPlayerCharacterUnit(unit))
        {
            // These effects zero the regen after it has been accumulated and scaled, so they
            // override every bonus above.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoHpRegen))
                hpRegen = (SuperNumber)0;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenArmorShield))
                shieldRegen = (SuperNumber)0;
        }
        // Overflow is measured before HP is applied. With 40 HP missing and 100 regen it is 60,
        // and it goes negative when regen does not fill the pool.
        SuperNumber regenOverflow = hpRegen - (unit.UnitStats.MaxHP - unit.CurHp);
        DealResourceModifyValueToUnit(unit, ResourceType.HP, hpRegen);
        DealResourceModifyValueToUnit(unit, ResourceType.MP, mpRegen);
        DealResourceModifyValueToUnit(unit, ResourceType.Shield, shieldRegen, null, true);
        // A summon whose timer reaches SummonDuration is killed through DealWithDeadUnit after
        // this frame's regen has already been applied.
        if (unit.IsSummon)
        {
            unit.SummonLifeTimer += deltaTime;
            this.SendEvent(new BattleUnitResourceModifyEvent(unit, ResourceType.SummonLifeTime));
            if (unit.SummonLifeTimer >= unit.SummonDuration)
            {
                unit.CurHp = (SuperNumber)0;
                DealWithDeadUnit(unit);
            }
        }
        //以太回复护盾
        if (IsPlayerCharacterUnit(unit))
        {
            // Only positive overflow is turned into shield, so HP regen that exceeds missing HP is
            // converted rather than lost.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShieldUseHpRegen)
                && regenOverflow > (SuperNumber)0)
            {
                DealResourceModifyValueToUnit(unit, ResourceType.Shield, regenOverflow);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HpUseShieldRegen))
            {
                // Regen from HpUseShieldRegen is added to HP after the normal regen.
                SuperNumber hpUseShieldRegenValue = unit.HpUseShieldRegen(deltaTime);
                DealResourceModifyValueToUnit(unit, ResourceType.HP, hpUseShieldRegenValue);
            }
        }
    }

    public void UpdateSkillEffectInstance(float deltaTime)
    {
        // TerrainEffectInstances holds one list per battle position. Each instance ticks, sends a
        // trigger event when its trigger time is reached and is handled as ended when its end time
        // is reached.
        for (int key = 0; key < _BattleStatsModel.TerrainEffectInstances.Length; key++)
        {
            // Ended instances are collected here and removed after the loop so indices stay valid
            // during iteration.
            List<TerrainInstance> removeList = new List<TerrainInstance>();
            // Count is read again on every pass, so a terrain added to this list during the loop,
            // such as an echo, is ticked in the same frame.
            for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances[key].Count; i++)
            {
                TerrainInstance instance = _BattleStatsModel.TerrainEffectInstances[key][i];
                instance.UpdateDuration(deltaTime, out bool isTriggerDurationReached, out bool isEndDurationReached);

                if (isTriggerDurationReached)
                {
                    this.SendEvent(new TerrainTriggerEvent(instance.TerrainPosition, instance));
                }
                if (isEndDurationReached)
                {
                    if (instance.IsEndTriggerEffect)
                        this.SendEvent(new TerrainTriggerEvent(instance.TerrainPosition, instance));

                    // TerrainEcho can recreate the ending terrain at the same position, cast by
                    // the hero, with its original config and skill instance.
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TerrainEcho)
                        && this.GetUtility<Utility>().IsSuccessTrigger(10))
                    {
                        this.GetSystem<BattleManageSystem>().GenerateTerrainEffect(GetPlayerUnit(), instance.TerrainPosition, instance.TerrianConfig, instance.Skillinstance);
                    }

                    this.SendEvent(new TerrainEndEvent(instance.TerrainPosition, instance));
                    removeList.Add(instance);
                }
            }
            foreach (TerrainInstance removeInstance in removeList)
            {
                _BattleStatsModel.TerrainEffectInstances[key].Remove(removeInstance);
            }
        }
    }

    /// <summary>
    /// Returns silently when the skill config has no prefab or the prefab has no TerrainView, so no
    /// instance, buff event or view event follows.
    /// </summary>
    public void GenerateTerrainEffect(BattleUnit caster, BattlePosition position, SkillConfigSO terrainSkillConfig, SkillInstance skillInstance)
    {
        TerrainInstance terrain = null;
        GameObject terrainPrefab = terrainSkillConfig.EffectPrefab;
        if (terrainPrefab == null)
        {
            return;
        }
        TerrainView terrainView = terrainPrefab.GetComponent<TerrainView>();
        if (terrainView == null)
        {
            return;
        }

        terrain = new TerrainInstance(position, terrainSkillConfig, terrainView, skillInstance);
        if (terrain == null)
        {
            return;
        }

        // The instance is stored under position.Position whatever the display type, which is the
        // same index IsUnitOnTerrain reads.
        _BattleStatsModel.TerrainEffectInstances[position.Position].Add(terrain);
        // The CreateTerrain buff trigger fires from the caster toward the caster's current target,
        // not toward the terrain position.
        this.GetSystem<BuffSystem>().TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CreateTerrain);
        this.SendEvent(new GenerateTerrainEffectEvent(caster, position, terrain));
    }

    public bool IsUnitOnTerrain(BattleUnit unit)
    {
        if (unit == null)
            return false;

        // Only enemy and dummy units count as standing on terrain; player units always give false,
        // even if the list at their index is not empty.
        return (unit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy
                || unit.BattlePosition.DisplayType == BattleUnitDisplayType.Dummy)
            && _BattleStatsModel.TerrainEffectInstances[unit.BattlePosition.Position].Count > 0;
    }

    public void UpdateUnitSkillCoolDown(BattleUnit unit, float deltaTime)
    {
        // Units without active skills or that are dead are skipped entirely.
        if (unit.ActiveSkills == null || !unit.IsAlive) return;
        for (int i = 0; i < unit.ActiveSkills.Length; i++)
        {
            if (unit.ActiveSkills[i] != null)
            {
                SkillInstance skillInstance = unit.ActiveSkills[i];
                float actualCooldown = this.GetSystem<SkillSystem>()
                    .GetActualSkillCD(skillInstance, unit.UnitStats);
                bool hasDoubleCastCharge = HasDoubleCastCharge(unit, skillInstance);
                // With a double cast charge, the cooldown may fall to minus one full cooldown,
                // which stores a second charge.
                float minimumCooldown = hasDoubleCastCharge ? -actualCooldown : 0f;

                // Once the cooldown has reached its floor, nothing is ticked and no UI event is
                // sent.
                if (skillInstance.CurrentCooldown > minimumCooldown)
                {
                    float accelerate = 1f + (unit.UnitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent) * 0.01f);
                    skillInstance.CurrentCooldown = TickStoredSkillCooldown(
                        skillInstance.CurrentCooldown,
                        actualCooldown,
                        deltaTime * accelerate,
                        hasDoubleCastCharge);

                    if (unit.BattlePosition == GetPlayerUnit().BattlePosition)
                    {
                        // Only the hero's own skills send UI updates. The fraction is clamped to
                        // 0..1, so a stored charge below zero shows as ready, and a zero actual
                        // cooldown sends 0.
                        this.SendEvent(new SkillCooldownModifyEvent(
                            i,
                            (float)(actualCooldown > 0 ? Mathf.Clamp01(skillInstance.CurrentCooldown / actualCooldown) : 0)));
                    }
                }
            }
        }
    }

    private bool HasDoubleCastCharge(BattleUnit unit, SkillInstance skill)
    {
        // The second charge applies only to skills of type ActiveSkill on the hero's character
        // unit with DoubleCastCharge.
        return skill.SkillType == SkillType.ActiveSkill
            && IsPlayerCharacterUnit(unit)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleCastCharge);
    }

    public static float TickStoredSkillCooldown(
        float currentCooldown,
        float actualCooldown,
        float deltaTime,
        bool doubleCharge)
    {
        // For example, with actual 4, current 1 and delta 2, the result is -1 with a double charge
        // and 0 without.
        return Mathf.Max(doubleCharge ? -actualCooldown : 0f, currentCooldown - deltaTime);
    }

    public static float ConsumeStoredSkillCharge(
        float currentCooldown,
        float actualCooldown,
        bool doubleCharge)
    {
        // Without a double charge, a cast always resets the cooldown to the full value.
        if (!doubleCharge)
        {
            return actualCooldown;
        }

        // A cast adds one cooldown, capped at full. From -4 with actual 4 the result is 0, so the
        // second charge is ready at once; -1 gives 3, and 2 gives 4 because of the cap.
        return Mathf.Min(actualCooldown, currentCooldown + actualCooldown);
    }

    #region Other methods

    public void DealWithSoloStatus()
    {
        // Solo needs between 1 and SoloCntBuffer enemies, read from PlayerBattleStats, and no
        // other living player unit; zero enemies always removes it.
        if (_BattleStatsModel.CurrentEnemyAmount <= _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.SoloCntBuffer)
            && _BattleStatsModel.CurrentEnemyAmount > 0
            && !IsOtherPlayerUnitAlive())
        {
            AddConditionStats(StatsConditionType.Solo, ref GetPlayerUnit().UnitStats);
        }
        else
        {
            RemoveConditionStats(StatsConditionType.Solo, ref GetPlayerUnit().UnitStats);
        }
    }

    public void DealWithSurroundedStatus()
    {
        // Surrounded compares the enemy count with the hero unit's own SurroundThreshold, unlike
        // Solo, which reads PlayerBattleStats.
        if (_BattleStatsModel.CurrentEnemyAmount >= GetPlayerUnit().UnitStats.GetStatsValue(StatsType.SurroundThreshold))
        {
            AddConditionStats(StatsConditionType.Surrounded, ref GetPlayerUnit().UnitStats);
        }
        else
        {
            RemoveConditionStats(StatsConditionType.Surrounded, ref GetPlayerUnit().UnitStats);
        }
    }

    public void ModifyEnemyAmount(int amount, BattleUnit battleUnit)
    {
        // Only enemy display units change the count, and the count changes even outside the Battle
        // state.
        if (battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            _BattleStatsModel.CurrentEnemyAmount += amount;
        }
        if (GameCore.GameState.Value != GameStates.Battle) return;

        DealWithSurroundedStatus();
        if (_BattleStatsModel.CurrentEnemyAmount <= 0)
        {
            // Adventure with IsSpawnImmediate, Abyss and DemonicAbyss spawn the next wave as soon
            // as the field is empty, but only while BattleProgress is below 10000.
            if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure && GetAdventrueModeSaveInfo().IsSpawnImmediate
                || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
                || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                if (_BattleStatsModel.BattleProgress < 10000)
                {
                    SpawnEnemyWave();
                }
            }
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                // Story progress stops at 5; for example, going from 4 to 5 sends
                // BattleProgressFullEvent and leaves the paused spawn timer stopped. Later calls
                // return here.
                if (_BattleStatsModel.BattleProgress >= 5) return;
                _BattleStatsModel.BattleProgress++;
                this.SendEvent(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));
                if (_BattleStatsModel.BattleProgress >= 5)
                {
                    this.SendEvent(new BattleProgressFullEvent());
                    return;
                }
                // Restarts the spawn timer that paused itself after the last wave.
                _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Start();
            }
        }
    }

    public void SpawnPetUnit(Pet pet, int position, int index)
    {
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        UnitConfigSO config = GetUnitConfig(pet.UnitId);
        // Stats are built from EquippedPetStats at the equip index, while position is the battle
        // slot; the two indices are separate.
        UnitStats stats = new UnitStats(_PlayerModel.EquippedPetStats[index]);
        BattleUnit unit = new BattleUnit(pet.UnitId, BattleUnitType.PlayerPet, position, stats, pet.Level.CurLevel, config.PickTargetType);
        unit.BaseAttackSkills = pet.BaseAttackSkills;
        unit.ActiveSkills = pet.CastSkills;

        //进场技能cd0
        for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
        {
            if (unit.BaseAttackSkills[i] != null)
            {
                unit.BaseAttackSkills[i].CurrentCooldown = 0;
            }
        }

        for (int i = 0; i < unit.ActiveSkills.Length; i++)
        {
            if (unit.ActiveSkills[i] != null)
            {
                unit.ActiveSkills[i].CurrentCooldown = 0;
            }
        }

        // The pet replaces whatever unit already occupied this battle slot.
        _BattleStatsModel.PlayerUnits[position] = unit;

        // Passive and aura buffs are added only after the unit is placed in PlayerUnits.
        AddPetPassiveBuffs(unit, pet);
        buffSystem.InitNewUnitAuraBuff(unit);
        this.SendEvent(new SpawnUnitEvent(unit.BattlePosition));

        //亡魂锻造宝珠
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetAtkSpdBuff))
        {
            buffSystem.AddBuff(
                    unit, unit,
                    BuffDB.PetAtkSpdTrigger);
        }
        // Solo is recomputed because a newly living pet counts as another player unit and can end
        // the solo state.
        DealWithSoloStatus();
    }

    #endregion
}
