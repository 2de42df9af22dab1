/*
 * Runs the flow from kill to reward and the spawning of waves in a battle. Enemy waves and bosses
 * are spawned with levels from GenerateEnemyLevel, and stats are built by GenerateUnitStats from a
 * unit config and level. Each enemy death goes through DealWithDeadEnemyUnit, which grants hero,
 * pet and cloak experience, advances battle progress, and decides whether the battle or a secret
 * realm round ends. When progress fills in the Adventure, Abyss or DemonicAbyss modes, the field
 * is cleared through RemoveAllEnemy and the SpawnEnemy timer is paused; SpawnBoss starts that
 * timer in Adventure and Abyss. Other helpers turn a target position into board index lists for
 * splash and explosion effects, and gather conditional stat bonuses for a skill hit.
 */
using QFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 负责战斗场内阶段的实体管理
/// </summary>
public partial class BattleManageSystem : AbstractSystem
{
    #region 各技能的溅射范围计算方法组

    /// <summary>
    /// 生成溅射区域idx数组
    /// </summary>
    /// <param name="targetPosition">不在溅射区域内的目标战斗位置</param>
    /// <param name="splashRange">投射物生效范围，会在固定中心点的情况下生成(中心点为为groundpos指向方向15度所在点)</param>
    /// <param name="extraSplashWidth">额外横向溅射宽度</param>
    /// <returns></returns>
    public int[] GetSplashTarget(BattlePosition targetPosition, int splashRange, int extraSplashWidth = 0)
    {
        // A Dummy target gets a fixed block of indices built here, and the target's own Position
        // is not used; every other display type is passed to BattleUtils.
        if (targetPosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            //投射位置是假人的情况下
            List<int> tempIdxs = new List<int>();
            // The row cap is 2 for Player, 3 for Enemy and 4 otherwise. Inside this branch the
            // type is already Dummy, so unless Dummy shares a value with Player or Enemy, the cap
            // is 4.
            int borderLength = (int)targetPosition.DisplayType == (int)BattleUnitDisplayType.Player ? 2 : targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 3 : 4;
            // This clamps the range to the row cap. For example, with a range of 6 and a cap of 4,
            // only rows 0 to 3 are emitted.
            splashRange = borderLength > splashRange ? splashRange : borderLength;
            for (int i = 0; i < splashRange; i++)
            {
                // Each row is four indices wide: row i covers i*4 to i*4+3. Columns 0 to 2 are
                // always added, and column 3 only when extraSplashWidth is positive. For example,
                // range 2 with no extra width gives 0,1,2,4,5,6.
                tempIdxs.Add(i * 4);
                tempIdxs.Add(i * 4 + 1);
                tempIdxs.Add(i * 4 + 2);
                if (extraSplashWidth > 0)
                    tempIdxs.Add(i * 4 + 3);
            }
            // A range of zero or less skips the loop and returns an empty array.
            return tempIdxs.ToArray();
        }
        else if (targetPosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            // For Enemy positions, the first argument is 4 and the last flag is true. The width
            // argument grows with extraSplashWidth, starting from 3.
            return GetUtility<BattleUtils>().GetSplashIdxs(4, targetPosition.Position, 3 + extraSplashWidth,
                                                            splashRange, true);
        }
        else
        {
            // Player and any other non-Dummy, non-Enemy type fall here, with 3 as the first
            // argument and the flag false.
            return GetUtility<BattleUtils>().GetSplashIdxs(3, targetPosition.Position, 3 + extraSplashWidth,
                                                            splashRange, false);
        }
    }

    /// <summary>
    /// 爆炸专用方法
    /// </summary>
    /// <param name="targetPosition"></param>
    /// <param name="explodeRange"></param>
    /// <returns></returns>
    private int[] GetExlpodeTargets(BattlePosition targetPosition, int explodeRange)
    {
        // Same four-wide row layout as the Dummy splash branch, but column 3 depends on the row
        // instead of on an extra-width argument.
        if (targetPosition.DisplayType == BattleUnitDisplayType.Dummy) //投射位置是假人的情况下
        {
            List<int> tempIdxs = new List<int>();
            int borderLength = (int)targetPosition.DisplayType == (int)BattleUnitDisplayType.Player ? 2 : targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 3 : 4;
            // The range is clamped to the same row cap as in the splash helper, so at most four
            // rows are produced.
            explodeRange = borderLength > explodeRange ? explodeRange : borderLength;
            for (int i = 0; i < explodeRange; i++)
            {
                tempIdxs.Add(i * 4);
                tempIdxs.Add(i * 4 + 1);
                tempIdxs.Add(i * 4 + 2);
                // Column 3 is added only from the second row on. Row 0's column 3 is added after
                // the loop instead, and only when more than one row is used.
                if (i > 0)
                    tempIdxs.Add(i * 4 + 3);
            }
            // For example, range 2 yields 0,1,2,4,5,6,7 and then 3. Range 1 yields only 0,1,2.
            if (explodeRange > 1)
                tempIdxs.Add(3);
            return tempIdxs.ToArray();
        }
        else if (targetPosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            // The Enemy side uses 4 as the first argument to the explosion helper, and other sides
            // use 3.
            int[] ints = GetUtility<BattleUtils>().GetExplodeIdxs(4, targetPosition.Position, explodeRange);
            // startIdx = range*4 + min(1+range, 3) - 4. Range 1 gives 4+2-4 = 2, range 2 gives
            // 8+3-4 = 7, and range 3 gives 12+3-4 = 11.
            int startIdx = (explodeRange) * 4 + Mathf.Min(1 + explodeRange, 3) - 4;
            // When the target position is at or below startIdx, index 16 is appended to the
            // helper's result. Append from System.Linq returns a new sequence, so ToArray rebuilds
            // the array.
            if (targetPosition.Position <= startIdx)
                ints = ints.Append(16).ToArray();
            return ints;
        }
        else
            return GetUtility<BattleUtils>().GetExplodeIdxs(3, targetPosition.Position, explodeRange);
    }

    #endregion

    /// <summary>
    /// 生成战场单位属性
    /// </summary>
    /// <param name="unitConfig"></param>
    /// <param name="unitLevel">单位等级</param>
    /// <param name="IsEnemy">是否来自世界关卡(敌人某些属性受到难度影响)</param>
    /// <returns></returns>
    public UnitStats GenerateUnitStats(UnitConfigSO unitConfig, int unitLevel, bool IsEnemy = false)
    {
        // The result starts from a UnitStats built from the config's stats. Speeds and ignite
        // damage are later read back from this object and rescaled, while HP, shield, armour,
        // dodge and MP are rebuilt from the config values.
        UnitStats unitStats = new UnitStats(unitConfig.Stats);
        // The difficulty multiplier stays 1 for non-enemies and for enemies on any difficulty not
        // listed below.
        float diffcultRate = 1;
        if (IsEnemy)
        {
            // Normal 1.2, Hard 1.5, Expert 2 and Torture 5. The Abyss check comes last, so Abyss
            // forces 5 whatever the world difficulty.
            if (_PlayerModel.WorldDifficulty == Difficulty.Normal)
                diffcultRate = 1.2f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Hard)
                diffcultRate = 1.5f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Expert)
                diffcultRate = 2f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Torture)
                diffcultRate = 5f;
            if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            {
                diffcultRate = 5f;
            }
        }
        // MaxHP = base * 1.09^(level-1) * difficulty * roll%. Random.Range with ints excludes the
        // upper bound, so the roll is 90 to 109. For example, level 11 on Hard gives about 2.367 *
        // 1.5 ≈ 3.55 times base before the roll.
        unitStats.SetStatsValue(StatsType.MaxHP, unitConfig.Stats.MaxHP * SuperNumber.FromDouble(1.09).Pow(unitLevel - 1) * (SuperNumber)diffcultRate * 0.01f * UnityEngine.Random.Range(90, 110));
        int initAtk = 0;
        if (IsEnemy)
        {
            // Up to level 120, enemy attack grows 3% per level. Above it, attack takes the
            // level-120 growth factor times base and adds 2 flat per extra level, then applies
            // difficulty and the roll. Both are clamped to between 1 and one billion and rounded
            // up.
            if (unitLevel <= 120)
                initAtk = Mathf.CeilToInt(Mathf.Clamp(Mathf.Pow(1.03f, unitLevel - 1) * unitConfig.Stats.AttackPower * diffcultRate * 0.01f * UnityEngine.Random.Range(90, 110), 1, 1000000000));
            else
                initAtk = Mathf.CeilToInt(Mathf.Clamp((Mathf.Pow(1.03f, 120) * unitConfig.Stats.AttackPower + (unitLevel - 120) * 2) * diffcultRate * 0.01f * UnityEngine.Random.Range(90, 110), 1, 1000000000));
        }
        else
        {
            // Player-side attack grows linearly by 20% of base per level, with no roll. For
            // example, base 10 at level 6 gives 10 * 2 = 20.
            initAtk = Mathf.CeilToInt(Mathf.Clamp(unitConfig.Stats.AttackPower * (1 + 0.2f * (unitLevel - 1)), 1, 1000000000));
            // Only non-enemy units get MaxMP scaling, at 2% compounded per level. For enemies,
            // MaxMP stays as built from the config stats.
            unitStats.SetStatsValue(StatsType.MaxMP, unitConfig.Stats.MaxMP * SuperNumber.FromDouble(1.02).Pow(unitLevel - 1));
        }
        unitStats.SetStatsValue(StatsType.AttackPower, initAtk);
        // Shield follows the same formula as MaxHP, but with its own independent random roll.
        unitStats.SetStatsValue(StatsType.MaxShield, unitConfig.Stats.MaxShield * SuperNumber.FromDouble(1.09).Pow(unitLevel - 1) * (SuperNumber)diffcultRate * 0.01f * UnityEngine.Random.Range(90, 110));
        // Armour and dodge are passed as config value / 100 together with the level into their
        // rate-conversion helpers.
        unitStats.SetStatsValue(StatsType.Armor, CalculateTotalArmorValueForRate(unitConfig.Stats.Armor * 0.01f, unitLevel));
        unitStats.SetStatsValue(StatsType.DodgeValue, CalculateTotalDodgeValueForRate(unitConfig.Stats.DodgeValue * 0.01f, unitLevel));
        // Attack and cast speed get an independent 90–109% roll on the current value, rounded up,
        // so a nonzero speed never rounds down to zero.
        unitStats.SetStatsValue(StatsType.AttackSpeed_Percent, Mathf.CeilToInt(unitStats.GetStatsValue(StatsType.AttackSpeed_Percent) * UnityEngine.Random.Range(90, 110) * 0.01f));
        unitStats.SetStatsValue(StatsType.CastSpeed_Percent, Mathf.CeilToInt(unitStats.GetStatsValue(StatsType.CastSpeed_Percent) * UnityEngine.Random.Range(90, 110) * 0.01f));
        // Extra ignite damage grows by 10% of base per level above 1. For example, 20 at level 11
        // becomes 40.
        unitStats.SetStatsValue(StatsType.ExtraIgniteDmg, Mathf.CeilToInt(unitStats.GetStatsValue(StatsType.ExtraIgniteDmg) * (1 + (unitLevel - 1) * 0.1f)));
        return unitStats;
    }

    public int GenerateEnemyLevel(int standardLevel, BattleUnitType battleUnitType)
    {
        // Hero data for the selected save slot supplies the hero level and abyss floors used
        // below.
        var heroData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        // In Adventure mode the passed-in level is discarded and replaced by the hero's current
        // level plus a setting offset of 0, -5, -15 or -25. Any other setting value keeps the
        // offset at 0.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            int adVal = 0;
            switch (heroData.AdventrueModeSaveInfo.AdventureMonsterLevel)
            {
                case AdventureMonsterLevelType.Normal: adVal = 0; break;
                case AdventureMonsterLevelType.Low: adVal = -5; break;
                case AdventureMonsterLevelType.VeryLow: adVal = -15; break;
                case AdventureMonsterLevelType.Lowest: adVal = -25; break;
            }
            standardLevel = heroData.HeroLevel.CurLevel + adVal;
        }

        // Abyss adds 30 plus the selected floor, and DemonicAbyss adds 230 plus three times its
        // floor. Both add to whatever level precedes them.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            standardLevel += 30 + heroData.SelectedAbyssFloor;
        }
        if(_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            standardLevel += 230 + heroData.SelectedDemonAbyssFloor * 3;
        }
        // The player's ExtraEnemyLevel stat is applied before the floor at 1, so a negative stat
        // can pull the level down only as far as 1.
        standardLevel += this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.ExtraEnemyLevel);
        standardLevel = standardLevel < 1 ? 1 : standardLevel;
        // The type bonuses come after the clamp, so a boss is always at least level 3 and an
        // enhanced enemy at least level 2. For example, Abyss with standard level 10, floor 5 and
        // no extra stat gives 45, and 47 for a boss.
        if (battleUnitType == BattleUnitType.Boss)
            standardLevel += 2;
        if (battleUnitType == BattleUnitType.EnhanceEnemy)
            standardLevel += 1;
        return standardLevel;
    }

    //增加击杀获得的英雄经验
    public void IncreasePlayerEXP(BattleUnit battleUnit)
    {
        var heroData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int increaceNumber = 0;
        // Base experience is level times 32 for enhanced enemies, 20 for normal ones and 64 for
        // bosses. Any other unit type returns at once and grants nothing to the hero, pets or
        // cloaks.
        switch (battleUnit.UnitType)
        {
            case BattleUnitType.EnhanceEnemy:
                increaceNumber = 32 * battleUnit.Level;
                break;
            case BattleUnitType.Enemy:
                increaceNumber = 20 * battleUnit.Level;
                break;
            case BattleUnitType.Boss:
                increaceNumber = 64 * battleUnit.Level;
                // The boss pet bonus multiplies the base by 1.2 and rounds before the ExpGain
                // scaling below.
                if (_PlayerModel.PetProperty.Contains(PetProperty.KillBossMoreExp))
                    increaceNumber = Mathf.RoundToInt(increaceNumber * 1.2f);
                break;
            default:
                return;
        }
        float exprate = 1;
        if (_PlayerModel.PetProperty.Contains(PetProperty.PlayerBattleMoreExp))
            exprate = 1 + 0.05f;
        // The ExpGain percentage is folded into increaceNumber, which is then shared with the pets
        // and cloaks. The 5% pet bonus in exprate reaches only the hero. For example, a level 10
        // enemy with 150% gain gives 300, so the hero gets 315 with the bonus and pets get 300.
        increaceNumber = Mathf.RoundToInt(increaceNumber * _PlayerModel.PlayerStats.GetStatsValue(StatsType.ExpGain_Percent) * 0.01f);
        heroData.HeroLevel.AddExp(Mathf.RoundToInt(increaceNumber * exprate));
        // The EXP resource event is sent after the hero's experience changes and before pets and
        // cloaks receive theirs.
        this.SendEvent<PlayerResourceModifyEvent>(new PlayerResourceModifyEvent(ResourceType.EXP));
        //给宠物加经验
        for (int i = 0; i < 3; i++)
        {
            // Each of the three pet slots is checked for availability in the PetBattle inventory.
            // The pet itself is then read from the same index of the hero's PetDeployInventory.
            if (this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle).Slots[i].IsAvaliable) //在id对应的槽位存在宠物
            {
                // DeployPositions maps pet slot i to a player-side board index. A value of -1
                // skips the slot, and a pet earns experience only while its battle unit exists and
                // is alive.
                int idx = heroData.DeployPositions[i];
                if (idx != -1)
                {
                    BattleUnit unit = GetUnitBaseOnBattlePosition(new BattlePosition(BattleUnitDisplayType.Player, idx));
                    if (unit != null && unit.IsAlive)
                        this.GetSystem<PetSystem>().AddPetExp(heroData.PetDeployInventory.Slots[i].Item as Pet, increaceNumber);
                }
            }
        }
        //给斗篷加经验
        var itemSys = this.GetSystem<ItemManageSystem>();
        var inventory = itemSys.GetInventory(InventoryType.Equipment);
        // The equipped cloak slot is found by using the Cloak enum value as an index into the
        // equipment inventory's slots.
        var slot = inventory.Slots[(int)EquipmentSlotType.Cloak];
        if (slot.Item != null)
        {
            (slot.Item as Cloak).AddExp(increaceNumber, _BattleStatsModel.ChallengeType);
        }
        // Every cloak sitting in the bag inventory also receives the same experience. Slots are
        // filtered to equipment items by their config type before the cast.
        inventory = itemSys.GetInventory(InventoryType.Inventory);
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            var item = inventory.Slots[i].Item;
            if (item == null)
                continue;
            if (itemSys.GetItemConfig(item.ItemID).Type != ItemType.Equipment)
                continue;
            if ((item as Equipment).EquipmentType == EquipmentType.Cloak)
            {
                (item as Cloak).AddExp(increaceNumber, _BattleStatsModel.ChallengeType);
            }
        }
    }
    /// <summary>
    /// 增加战斗进度
    /// </summary>
    public void IncreaseBattleProgress(BattleUnit battleUnit)
    {
        // Progress changes only while the game state is Battle. Kills handled in any other state
        // are ignored here.
        if (GameCore.GameState.Value != GameStates.Battle)
            return;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure ||
            _BattleStatsModel.ChallengeType == ChallengeType.Abyss 
            || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss
            )
        {
            // Progress for these three modes runs on a 10000 scale. Once full, further kills add
            // nothing, and the last kill may push it past 10000.
            if (_BattleStatsModel.BattleProgress >= 10000)             
                return;

            //减慢增加速度
            int resultRandomStart = Mathf.RoundToInt(300 * Mathf.Exp(-0.05f * (battleUnit.Level - 1)) + 20);
            int increaseValue = UnityEngine.Random.Range(resultRandomStart, resultRandomStart + 30);
            if (battleUnit.UnitType == BattleUnitType.EnhanceEnemy)
                increaseValue *= 2;
            _BattleStatsModel.BattleProgress += increaseValue;
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));
            // On reaching full, the full-progress event is sent, then every living enemy is
            // removed and the SpawnEnemy timer is paused. The pause indexes that timer directly.
            if (_BattleStatsModel.BattleProgress >= 10000)
            {
                this.SendEvent<BattleProgressFullEvent>();
                RemoveAllEnemy();
                _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();
            }
        }
        // In a Massacre round each kill counts 1, and the 50th kill ends the round. Kills after
        // that are ignored.
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm &&
            _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
        {
            if (_BattleStatsModel.BattleProgress >= 50)
                return;
            _BattleStatsModel.BattleProgress += 1;
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));
            if (_BattleStatsModel.BattleProgress >= 50)
            {
                SecretRealmRoundEnd();
            }
        }
    }
    public void UpdateAllBattleCountDownTimers(float deltaTime)
    {
        // Expired keys are gathered first and removed afterwards, because removing from a
        // Dictionary while enumerating its keys throws InvalidOperationException.
        List<CountDownType> removeTypes = new List<CountDownType>();
        foreach (var type in _BattleStatsModel.CountDownTimerDict.Keys)
        {
            // A timer is dropped when it is destroyed, or when it is non-continued and its
            // LifeTimer has reached its Duration. Removal happens before the update, so a timer
            // that expires during this call is removed on the next call.
            if ((!_BattleStatsModel.CountDownTimerDict[type].IsContinued && _BattleStatsModel.CountDownTimerDict[type].LifeTimer >= _BattleStatsModel.CountDownTimerDict[type].Duration) || _BattleStatsModel.CountDownTimerDict[type].IsDestoryed)
            {
                removeTypes.Add(type);
            }
        }
        foreach (var type in removeTypes)
        {
            _BattleStatsModel.CountDownTimerDict.Remove(type);
        }
        foreach (var timer in _BattleStatsModel.CountDownTimerDict.Values)
        {
            timer.UpdateCountDownTimer(deltaTime);
        }
        // Pet revive timers follow the same rule of collecting, removing and then updating. The
        // list is not modified while it is being enumerated.
        List<CountDownTimer> removeTimers = new List<CountDownTimer>();
        foreach (var timer in _BattleStatsModel.PetReviveCountDownTimers)
        {
            if ((!timer.IsContinued && timer.LifeTimer >= timer.Duration) || timer.IsDestoryed)
            {
                removeTimers.Add(timer);
            }
        }
        foreach (var timer in removeTimers)
        {
            _BattleStatsModel.PetReviveCountDownTimers.Remove(timer);
        }
        foreach (var timer in _BattleStatsModel.PetReviveCountDownTimers)
        {
            timer.UpdateCountDownTimer(deltaTime);
        }
    }

    /// <summary>
    /// 移除全部的敌人（只移除敌方单位）
    /// </summary>
    public void RemoveAllEnemy()
    {
        // Only living units are removed, and each removal goes through RemoveUnit. These removals
        // grant no experience and no progress, unlike deaths handled by DealWithDeadEnemyUnit.
        foreach (var enemy in _BattleStatsModel.EnemyUnits)
        {
            if (enemy != null && enemy.IsAlive)
                RemoveUnit(enemy);
        }
    }


    /// <summary>
    /// 移除单位
    /// </summary>
    /// <param name="battleUnit"></param>
    public void RemoveUnit(BattleUnit battleUnit)
    {
        // Setting HP to zero first marks the unit dead before its buffs are cleared, the dead-unit
        // cleanup runs and the removal event is sent. Afterwards, enemy and summon counts are
        // decremented and all targets are repicked.
        battleUnit.CurHp = 0;
        RemoveBuffs(battleUnit);
        RemoveDeadUnit(battleUnit);
        this.SendEvent<RemoveBattleUnitEvent>(new RemoveBattleUnitEvent(battleUnit));
        ModifyEnemyAmount(-1, battleUnit);
        AutoPickUnitsTarget();
        ModifyPlayerSummonAmount(battleUnit, -1);
    }
    /// <summary>
    /// 仅应在技能或角色死亡时调用
    /// </summary>
    public void DealWithDeadEnemyUnit(BattleUnit enemyUnit)
    {
        // The enemy count is reduced before the checks below, so the Elite round check further
        // down sees the count without this unit.
        ModifyEnemyAmount(-1, enemyUnit);
        // In LimitTimeKill, the event carries the kill count as it stands before this death is
        // added on the next line.
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.KilledEnemyAmount));
        _BattleStatsModel.KilledEnemyAmount++;
        //增加经验
        IncreasePlayerEXP(enemyUnit);
        // Non-boss kills feed the enemy-kill achievement counter and battle progress. Boss kills
        // feed only the boss counter, so a boss never advances progress.
        if (enemyUnit.UnitType != BattleUnitType.Boss)
        {
            SystemManager.instance.steamAchievement.IncreaseEnemyKilled();
            //增加战斗进度
            IncreaseBattleProgress(enemyUnit);
        }
        else
        {
            SystemManager.instance.steamAchievement.IncreaseBossKilled();
        }
        // In these five modes, killing a Boss-type unit sends the battle-finished event with true.
        // Final boss hands spawned as Enemy type do not trigger it.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story ||
            _BattleStatsModel.ChallengeType == ChallengeType.Abyss ||
            _BattleStatsModel.ChallengeType == ChallengeType.Adventure ||
_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge
|| _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss
            )
        {
            if (enemyUnit.UnitType == BattleUnitType.Boss)
            {
                this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(true));
            }
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            //精英挑战-杀死所有精英怪
            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite)
            {
                // An Elite round ends once no enemies are left on the field.
                if (_BattleStatsModel.CurrentEnemyAmount <= 0)
                    SecretRealmRoundEnd();
            }
            //boss挑战-杀死boss
            if (enemyUnit.UnitType == BattleUnitType.Boss)
            {
                SecretRealmRoundEnd();
            }
        }
    }
    /// <summary>
    /// 在生成boss的地方调用，注意模式boss配置不一样
    /// </summary>
    public int GenerateBossId()
    {
        // Boss Challenge takes its boss from the mode info, and every other mode uses the current
        // wave config's boss.
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
            return _BattleStatsModel.BossModeInfo.BossId;
        return _BattleStatsModel.WaveDataConfig.WaveBoss;
    }
    /// <summary>
    /// 生成boss实体
    /// </summary>
    public void SpawnBoss(int bossId)
    {
        int standLevel = 0;
        // Boss Challenge base level is 60 plus 20 per difficulty step, so difficulty value 2 gives
        // 100. Other modes use the wave's enemy level, or 0 when no wave config is set, before
        // GenerateEnemyLevel adjusts it.
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
            standLevel = 60 + (int)_BattleStatsModel.BossModeInfo.BossDifficulty * 20;
        else if (_BattleStatsModel.WaveDataConfig != null)
            standLevel = _BattleStatsModel.WaveDataConfig.WaveEnemyLevel;
        int bossPos = RandomEmptyEnemyPosition();
        BattleUnitType unitStageType = BattleUnitType.Boss;
        // The final boss parts use fixed board positions 9, 5 and 13 instead of a random empty
        // slot. The two hands spawn as ordinary Enemy type, so they get no boss level bonus and
        // are not treated as boss kills.
        if (bossId == UnitDB.FinalBoss_Body)
            bossPos = 9;
        else if (bossId == UnitDB.FinalBoss_LeftHand)
        {
            bossPos = 5;
            unitStageType = BattleUnitType.Enemy;
        }
        else if (bossId == UnitDB.FinalBoss_RightHand)
        {
            bossPos = 13;
            unitStageType = BattleUnitType.Enemy;
        }
        // A random position of -1 means no free enemy slot, and the boss is then not spawned. The
        // fixed positions above bypass this check.
        if (bossPos != -1)
            SpawnUnit(bossId, bossPos, unitStageType, GenerateEnemyLevel(standLevel, unitStageType));
        AutoPickUnitsTarget();
        // In Adventure and Abyss the SpawnEnemy timer is started after a boss spawn. The timer is
        // looked up directly, so it must already exist in the dictionary.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure || _BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Start();
    }

    public void SpawnEnemyWave()
    {
        //base attr
        WaveDataConfigSO waveDataConfig = _BattleStatsModel.WaveDataConfig;
        // The default wave size is 4 to 6, since the upper bound of an integer Random.Range is
        // excluded. The modes below may override it.
        int enemyAmount = UnityEngine.Random.Range(4, 7);
        int enemyLevel = waveDataConfig.WaveEnemyLevel;

        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            // Story waves use the config limits with both ends inclusive, plus the player's
            // StoryEnemyCnt stat.
            enemyAmount = UnityEngine.Random.Range(waveDataConfig.WaveEnemyLowerLimit, waveDataConfig.WaveEnemyUpperLimit + 1)
                + this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.StoryEnemyCnt);
        }
        //若场上满怪，则只提升怪物士气
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss
            || (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
            && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Survive))
        {
            // In Abyss and secret realm Survive rounds, a full field gives every living enemy a
            // morale buff instead of a new wave.
            bool isEnemyFull = IsEnemyFull();
            // When the field is full, no units spawn at all: the Hunt mark and retargeting at the
            // end are skipped by the early return.
            if (isEnemyFull)
            {
                for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
                {
                    if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
                    {
                        this.GetSystem<BuffSystem>().AddBuff(_BattleStatsModel.EnemyUnits[i], _BattleStatsModel.EnemyUnits[i], BuffDB.MoraleBuff);
                    }
                }
                return;
            }
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            // Adventure sizes are 3 to 5 by default, 5 to 7 for Normal and 8 to 11 for Many.
            enemyAmount = UnityEngine.Random.Range(3, 6);
            if (GetAdventrueModeSaveInfo().AdventureMonsterAmount == AdventureMonsterAmountType.Normal)
                enemyAmount = UnityEngine.Random.Range(5, 8); //标准
            if (GetAdventrueModeSaveInfo().AdventureMonsterAmount == AdventureMonsterAmountType.Many)
                enemyAmount = UnityEngine.Random.Range(8, 12); //蜂拥
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill ||
            (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
            && (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre
                || _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite)))
        {
            // These modes request one enemy per enemy slot. Spawning stops finding positions once
            // the slots are full, because a -1 position is skipped.
            enemyAmount = _BattleStatsModel.EnemyUnits.Length;
        }

        //BOSS挑战只刷新一个固定boss
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
            && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Challenge)
        {
            // A secret realm Challenge round places its boss before the regular enemies, so the
            // boss always gets first choice of the free slots.
            int bossPosition = RandomEmptyEnemyPosition();
            if (bossPosition != -1)
                SpawnUnit(waveDataConfig.WaveBoss, bossPosition, BattleUnitType.Boss, GenerateEnemyLevel(waveDataConfig.WaveEnemyLevel, BattleUnitType.Boss));
        }

        //spawn enemies
        for (int i = 0; i < enemyAmount; i++)
        {
            int enemyId = waveDataConfig.WaveEnemyPool[UnityEngine.Random.Range(0, waveDataConfig.WaveEnemyPool.Length)];
            int emptyPosition = RandomEmptyEnemyPosition();
            // Each spawn picks a random pool entry and a random empty slot. GetBattleUnitType
            // decides per enemy whether it is enhanced.
            BattleUnitType unitStage = GetBattleUnitType();

            //每个战场都有机会带有宝箱怪，秘境除外，10级才可以触发宝箱怪
            if (_BattleStatsModel.ChallengeType != ChallengeType.SecretRealm
                && GenerateEnemyLevel(enemyLevel, unitStage) >= 10)
            {
                int chestsonRate = 3;
                // The base rate of 3 is scaled by the chest rate percentage and rounded, then
                // tested on a 0–1000 range. A successful roll replaces the enemy with one of three
                // consecutive ids starting at GoldChestson, spawned as a plain Enemy.
                chestsonRate = Mathf.RoundToInt(chestsonRate * _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.ChestsonRate_Percent) / 100f);
                if (GetUtility<Utility>().IsSuccessTrigger(chestsonRate, 0, 1000))
                {
                    enemyId = UnitDB.GoldChestson + UnityEngine.Random.Range(0, 3);
                    unitStage = BattleUnitType.Enemy;
                }
            }
            //精英挑战前4个怪物强化
            if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
                && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite
                && i < 4)
            {
                // In Elite rounds the first four spawns are enhanced, whatever type was rolled for
                // them. If the board has fewer free slots, fewer enhanced units appear.
                unitStage = BattleUnitType.EnhanceEnemy;
            }
            if (emptyPosition != -1)
                SpawnUnit(enemyId, emptyPosition, unitStage, GenerateEnemyLevel(enemyLevel, unitStage));
        }
        //秘境挑战锁定一个目标
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
            && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Hunt)
        {
            // Hunt rounds mark one random living enemy after the wave spawns. No mark is added if
            // no enemy is alive.
            BattleUnit unit = GetRandomAliveEnemy();
            if (unit != null)
            {
                this.GetSystem<BuffSystem>().AddBuff(unit, unit, BuffDB.SecretRealmHuntingMarkBuff);
            }
        }
        AutoPickUnitsTarget();
    }

    public BattleUnitType GetBattleUnitType()
    {
        // Enhanced enemies appear only when the world difficulty is at or above Normal in enum
        // order. The trigger uses 25 on a 0–100 range.
        BattleUnitType type = BattleUnitType.Enemy;
        //普通及以上难度有25%精英
        if (_PlayerModel.WorldDifficulty >= Difficulty.Normal && GetUtility<Utility>().IsSuccessTrigger(25, 0, 100))
            type = BattleUnitType.EnhanceEnemy;
        return type;
    }

    public WaveDataConfigSO GetWaveConfig(int waveConfigId)
    {
        // The id is used directly as the key or index into the wave database's config collection.
        return this.GetModel<GameDBModel>().WaveDB.WaveDataConfigs[waveConfigId];
    }


    #region 临时强化属性的触发


    /// <summary>
    /// Bonuses accumulate into casterUnitStats through ref, so the caller's stats are modified.
    /// Skill-based conditions are added only if the player's condition dictionary has that key.
    /// Target-based conditions call AddConditionStats without that check.
    /// </summary>
    public void AddAllTempStats(ref UnitStats casterUnitStats, SkillInstance skillInstance, BattleUnit effectTarget)
    {
        SkillConfigSO skillConfig = this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID);
        if (skillConfig.Tags.Contains(SkillTag.Terrian) && _PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.Terrain))
            AddConditionStats(StatsConditionType.Terrain, ref casterUnitStats);
        if (skillConfig.Tags.Contains(SkillTag.Projectile) && _PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.Projectile))
            AddConditionStats(StatsConditionType.Projectile, ref casterUnitStats);
        if (skillInstance.SkillType == SkillType.NormalAttack && _PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.WhenUsingBaseAtk))
            AddConditionStats(StatsConditionType.WhenUsingBaseAtk, ref casterUnitStats);
        if (skillInstance.SkillType == SkillType.ActiveSkill && _PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.WhenUsingCastAtk))
            AddConditionStats(StatsConditionType.WhenUsingCastAtk, ref casterUnitStats);
        // With a null target, only the skill-based and cost-based conditions can apply.
        if (effectTarget != null)
        {
            // The stun check is delegated to BuffSystem with the skill instance. The other status
            // conditions test for a specific buff on the target.
            if (this.GetSystem<BuffSystem>().IsStunnedForCondition(effectTarget, skillInstance, true))
                AddConditionStats(StatsConditionType.VsStunTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.CompleteArmorBreak))
                AddConditionStats(StatsConditionType.VsCArmorBreakTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.FrozenBuff))
                AddConditionStats(StatsConditionType.VsFrozeTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.Ignite))
                AddConditionStats(StatsConditionType.VsIgniteTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                AddConditionStats(StatsConditionType.VsPoisonTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.BleedBuff))
                AddConditionStats(StatsConditionType.VsBleedTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.ThunderBuff))
                AddConditionStats(StatsConditionType.VsThunderTarget, ref casterUnitStats);
            if (effectTarget.UnitBuffs.HasBuff(BuffDB.DarkBuff))
                AddConditionStats(StatsConditionType.VsDarknessTarget, ref casterUnitStats);
            if (IsUnitOnTerrain(effectTarget))
                AddConditionStats(StatsConditionType.TargetOnTerrain, ref casterUnitStats);

            // Bosses count as enhanced enemies for this bonus.
            if (effectTarget.UnitType == BattleUnitType.EnhanceEnemy||effectTarget.UnitType==BattleUnitType.Boss)
                AddConditionStats(StatsConditionType.VsEnhanceEnemy, ref casterUnitStats);
        }

        // Skills with a cost get the HP-cast bonus either when they cost HP or when any part of
        // mana cost is converted to HP. The second case applies even to mana-cost skills.
        if (skillConfig.Cost > 0)
        {
            if (skillConfig.CostResource == ResourceType.HP || this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.ManaCostTransferToHP_Percent) > 0)
                AddConditionStats(StatsConditionType.WhenUsingHpToCast, ref casterUnitStats);
        }
    }
    #endregion

}
