/*
 * Applies and removes the player's condition stat modifiers, drives manual and automatic potion
 * use, grants secret realm talent rewards, and resets the field or the whole battle between
 * fights. Condition modifiers come from the ConditionStatsDict of a PlayerStats and are recorded
 * in _PlayerModel.AddedConditionStats, so InitPlayerBattleConditionStats can add each condition
 * once and DeInitPlayerBattleConditionStats can later take back exactly what was recorded. Potion
 * use flows from TryAutoUsePotion to UsePotion, which spends a charge and then calls
 * ApplyPotionRecovery to turn the recovery amount into buffs on the player, deployed pets and
 * summons. Most save-related methods read and write the hero save selected by
 * _PlayerModel.SelectSaveIdx, so that index must be valid before they run.
 */
using QFramework;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// Reads the player's current HP, MP and shield and adds each matching condition. For example,
    /// with MaxHP 1000 and CurHp 850, Healthy (at least 80%) and NonFullHealth are added and
    /// Injured is not, because the base injured threshold is 300. Each add is filtered through
    /// AddedConditionStats, so calling this twice does not apply a modifier twice.
    /// </summary>
    public void InitPlayerBattleConditionStats()
    {
        BattleUnit playerUnit = GetPlayerUnit();
        if (playerUnit.CurHp >= playerUnit.UnitStats.MaxHP * 0.8f)
        {
            AddConditionStats(StatsConditionType.Healthy, ref playerUnit.UnitStats);
        }
        AddConditionStats(playerUnit.CurHp >= playerUnit.UnitStats.MaxHP ?
            StatsConditionType.FullHealth : StatsConditionType.NonFullHealth, ref playerUnit.UnitStats);
        if (playerUnit.CurHp <= GetInjuredThrehold(playerUnit))
        {
            AddConditionStats(StatsConditionType.Injured, ref playerUnit.UnitStats);
        }

        // The shield test reads MaxShield from the battle stats model's PlayerBattleStats, not
        // from the player unit's own UnitStats.
        if (_BattleStatsModel.PlayerBattleStats.MaxShield > 0)
        {
            AddConditionStats(StatsConditionType.ShieldActive, ref GetPlayerUnit().UnitStats);
        }
        else
        {
            AddConditionStats(StatsConditionType.ShieldInactive, ref GetPlayerUnit().UnitStats);
        }

        // HighMP is granted whenever the battle stats have any max MP. LowMP is tested against
        // the low-MP threshold, as Injured is for HP.
        if (_BattleStatsModel.PlayerBattleStats.MaxMP > 0)
        {
            AddConditionStats(StatsConditionType.HighMP, ref GetPlayerUnit().UnitStats);
        }
        // GetLowMPThrehold is a flat 30% of MaxMP. With MaxMP 200, LowMP is added once CurMp is 60
        // or less.
        if (playerUnit.CurMp <= GetLowMPThrehold(playerUnit))
        {
            AddConditionStats(StatsConditionType.LowMP, ref playerUnit.UnitStats);
        }
    }

    /// <summary>
    /// With isNeedFilter set, the condition is recorded in AddedConditionStats before anything is
    /// applied. A repeat call returns early, and the condition stays recorded even when the
    /// dictionary has no modifiers for it. With the filter off, the modifiers are applied without
    /// being recorded and special effects are not refreshed, so RemoveConditionStats will not later
    /// undo them.
    /// </summary>
    public void AddConditionStats(StatsConditionType conditionType, ref UnitStats playerUnitStats, bool isNeedFilter = true)
    {
        if (isNeedFilter)
        {
            if (_PlayerModel.AddedConditionStats.Contains(conditionType))
            {
                return;
            }
            _PlayerModel.AddedConditionStats.Add(conditionType);
        }
        // Modifiers are looked up on the passed stats when it is a PlayerStats, otherwise on the
        // player model's PlayerStats. They are always applied to the passed stats object.
        if ((playerUnitStats as PlayerStats ?? _PlayerModel.PlayerStats).ConditionStatsDict.TryGetValue(conditionType, out List<StatsModifier> statsModifiers))
        {
            for (int i = 0; i < statsModifiers.Count; i++)
            {
                playerUnitStats.ApplyStatsModifier(statsModifiers[i]);
            }
            if (isNeedFilter)
            {
                // The refresh runs only on the filtered path, after the condition is already in
                // AddedConditionStats, so the NoWeapon check inside sees the new state.
                RefreshConditionSpecialEffects(playerUnitStats, conditionType);
            }
        }
    }

    /// <summary>
    /// Convenience overload that targets the player model's persistent PlayerStats, with filtering
    /// on.
    /// </summary>
    public void AddConditionStats(StatsConditionType conditionType)
    {
        UnitStats playerUnitStats = _PlayerModel.PlayerStats;
        AddConditionStats(conditionType, ref playerUnitStats); 
    }

    /// <summary>
    /// Does nothing unless the condition is recorded, so it cannot remove modifiers that were never
    /// applied through the filtered add. The condition is dropped from the set before the modifiers
    /// are removed. It then removes the same StatsModifier instances held in the dictionary list,
    /// which are the ones AddConditionStats applied.
    /// </summary>
    public void RemoveConditionStats(StatsConditionType conditionType, ref UnitStats playerUnitStats)
    {
        if (!_PlayerModel.AddedConditionStats.Contains(conditionType))
        {
            return;
        }
        _PlayerModel.AddedConditionStats.Remove(conditionType);

        if ((playerUnitStats as PlayerStats ?? _PlayerModel.PlayerStats).ConditionStatsDict.TryGetValue(conditionType, out List<StatsModifier> statsModifiers))
        {
            for (int i = 0; i < statsModifiers.Count; i++)
            {
                playerUnitStats.RemoveStatsModifier(statsModifiers[i]);
            }
            // The refresh runs after the set update, so removing NoWeapon itself is already
            // reflected when effects are recalculated.
            RefreshConditionSpecialEffects(playerUnitStats, conditionType);
        }
    }

    public void RemoveConditionStats(StatsConditionType conditionType)
    {
        UnitStats playerUnitStats = _PlayerModel.PlayerStats;
        RemoveConditionStats(conditionType, ref playerUnitStats);
    }

    /// <summary>
    /// Recalculates all special effects only for a PlayerStats whose dictionary has at least one
    /// modifier for this condition. It passes whether NoWeapon is currently among the added
    /// conditions.
    /// </summary>
    private void RefreshConditionSpecialEffects(UnitStats unitStats, StatsConditionType conditionType)
    {
        PlayerStats playerUnitStats = unitStats as PlayerStats;
        if (playerUnitStats != null 
            && playerUnitStats.ConditionStatsDict.TryGetValue(conditionType, out List<StatsModifier> conditionStatsModifiers)
            && conditionStatsModifiers.Count > 0)
        {
            playerUnitStats.CalAllSpecialEffects(_PlayerModel.AddedConditionStats.Contains(StatsConditionType.NoWeapon));
        }
    }

    /// <summary>
    /// Removes every condition Init can add, plus Solo and Surrounded, from the stats returned by
    /// InfoSystem. Each call is a no-op for a condition that is not recorded, so this is safe to
    /// run whatever Init actually added.
    /// </summary>
    public void DeInitPlayerBattleConditionStats()
    {
        UnitStats playerUnit = this.GetSystem<InfoSystem>().GetPlayerStats();
        RemoveConditionStats(StatsConditionType.Healthy, ref playerUnit);
        RemoveConditionStats(StatsConditionType.Injured, ref playerUnit);
        RemoveConditionStats(StatsConditionType.FullHealth, ref playerUnit);
        RemoveConditionStats(StatsConditionType.NonFullHealth, ref playerUnit);
        RemoveConditionStats(StatsConditionType.ShieldActive, ref playerUnit);
        RemoveConditionStats(StatsConditionType.ShieldInactive, ref playerUnit);
        RemoveConditionStats(StatsConditionType.LowMP, ref playerUnit);
        RemoveConditionStats(StatsConditionType.HighMP, ref playerUnit);
        RemoveConditionStats(StatsConditionType.Solo, ref playerUnit);
        RemoveConditionStats(StatsConditionType.Surrounded, ref playerUnit);
    }

    /// <summary>
    /// True only when the enemy count equals exactly 16.
    /// </summary>
    public bool IsEnemyFull()
    {
        return _BattleStatsModel.CurrentEnemyAmount == 16;
    }

    /// <summary>
    /// Collects the non-null, living units from GetTargetBattleUnits(false) and picks one
    /// uniformly. The integer Random.Range excludes its upper bound, so every index is valid.
    /// Returns null when none are alive.
    /// </summary>
    public BattleUnit GetRandomAliveEnemy()
    {
        List<BattleUnit> aliveUnit = new List<BattleUnit>();
        BattleUnit[] temp = GetTargetBattleUnits(false);
        for (int i = 0;i < temp.Length; i++)
        {
            if (temp[i] != null && temp[i].IsAlive)
            {
                aliveUnit.Add(temp[i]);    
            }
        }
        if (aliveUnit.Count == 0)
        {
            return null;
        }
        return aliveUnit[Random.Range(0, aliveUnit.Count)];  
    }

    /// <summary>
    /// Picks any enemy slot index from 0 to EnemyUnits.Length - 1. The slot may be empty or hold a
    /// dead unit.
    /// </summary>
    public BattlePosition GetRandomEnemySlotPosition()
    {
        return new BattlePosition(BattleUnitDisplayType.Enemy, Random.Range(0, _BattleStatsModel.EnemyUnits.Length));
    }

    /// <summary>
    /// The order of steps matters here. Rewards are computed from the saved unlocked level before
    /// that level is raised, otherwise the new levels would already count as reached and yield
    /// nothing. For example, with unlocked level 1 and stone _3, cases 1 and 2 give 4 level-one
    /// points, the saved level becomes 3, and UnlockPlayerSpecEvent is sent.
    /// </summary>
    public void ConcludeSecretRealmTalentRewards()
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        SharedCurrencyType secretRealmStoneType = _BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType;
        GetSecretRealmRewardsInfo(secretRealmStoneType, out int unlockedCareerSpecLevel,
            out int levelOneCareerTalentPoints, out int levelTwoCareerTalentPoints);

        TalentTreeSystem talentTreeSystem = this.GetSystem<TalentTreeSystem>();
        if (levelOneCareerTalentPoints > 0)
        {
            talentTreeSystem.AddTalentPoints(levelOneCareerTalentPoints, TalentTreeType.LevelOneCareer);
        }
        if (levelTwoCareerTalentPoints > 0)
        {
            talentTreeSystem.AddTalentPoints(levelTwoCareerTalentPoints, TalentTreeType.LevelTwoCareer);
        }
        int originSecretRealmMaxLevel = heroSaveData.UnlockedMaxSecretRealmLevel;
        // Same stone-to-level formula as in GetSecretRealmRewardsInfo.
        int newSecretRealmMaxLevel = (int)this.GetModel<BattleStatsModel>().
            SecretRealmModeInfo.SecretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone_1 + 1;

        // Keeps the larger value, so clearing a lower stone never lowers the unlocked level.
        heroSaveData.UnlockedMaxSecretRealmLevel = newSecretRealmMaxLevel > originSecretRealmMaxLevel ?
           newSecretRealmMaxLevel : originSecretRealmMaxLevel;

        if (unlockedCareerSpecLevel > 0 || levelOneCareerTalentPoints > 0 || levelTwoCareerTalentPoints > 0)
        {
            this.SendEvent<UnlockPlayerSpecEvent>();
        }
        // One stone of the run's type is deducted last, after rewards and the saved level are
        // settled.
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType, -1);
    }

    /// <summary>
    /// Sums rewards only for the levels between the saved unlocked level and the stone's level, so
    /// replaying an already reached level returns all zeros. Per level index: 0 gives 4 level-one
    /// points and spec level 1, 1 and 2 give 2 level-one points each, 3 gives 2 level-two points
    /// and spec level 2, 4 gives 2 level-two points. Higher indexes give nothing.
    /// </summary>
    public void GetSecretRealmRewardsInfo(SharedCurrencyType secretRealmStoneType, out int unlockedCareerSpecLevel, out int levelOneCareerTalentPoints, out int levelTwoCareerTalentPoints)
    {
        unlockedCareerSpecLevel = 0;
        levelOneCareerTalentPoints = 0;
        levelTwoCareerTalentPoints = 0;

        // The stone's level is its enum offset from SecretRealmStone_1 plus one, so _1 is level
        // 1. This needs the realm stone values to be consecutive and to start at _1.
        int sceretRealmTypeLevel = ((int)secretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone_1 + 1);
        int unlockLevel = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedMaxSecretRealmLevel;

        // Example: unlocked 0 with stone _5 runs i = 0 to 4, giving 8 level-one points, 4
        // level-two points and spec level 2.
        for (int i = unlockLevel; i < sceretRealmTypeLevel; i++)
        {
            switch (i)
            {
                case 0:
                    levelOneCareerTalentPoints += 4;
                    unlockedCareerSpecLevel = 1;
                    break;
                case 1:
                    levelOneCareerTalentPoints += 2;
                    break;
                case 2:
                    levelOneCareerTalentPoints += 2;
                    break;
                case 3:
                    levelTwoCareerTalentPoints += 2;
                    unlockedCareerSpecLevel = 2;
                    break;
                case 4:
                    levelTwoCareerTalentPoints += 2;
                    break;
            }
        }
    }

    /// <summary>
    /// Round starts at 0 after ResetField at battle end, so the first three calls send
    /// SecretRealmRoundEndEvent and the fourth, reaching round 4, finishes the battle as a win.
    /// </summary>
    private void SecretRealmRoundEnd()
    {
        _BattleStatsModel.SecretRealmModeInfo.Round++;
        if (_BattleStatsModel.SecretRealmModeInfo.Round >= 4)
        {
            this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(true));
        }
        else
        {
            this.SendEvent<SecretRealmRoundEndEvent>();
        }
    }

    /// <summary>
    /// Timers are only flagged with IsDestoryed. Their entries stay in CountDownTimerDict and
    /// PetReviveCountDownTimers here.
    /// </summary>
    public void RemoveAllCountDownTimers()
    {
        foreach (CountDownTimer cd in _BattleStatsModel.CountDownTimerDict.Values)
        {
            cd.IsDestoryed = true;
        }

        foreach (CountDownTimer cd in _BattleStatsModel.PetReviveCountDownTimers)
        {
            cd.IsDestoryed = true;
        }
    }

    /// <summary>
    /// Stun splash needs all four conditions: the caster is the player, the player has
    /// THStunSplash, the skill is a click attack, and the target is currently controlled.
    /// </summary>
    public bool IsClickStunUnitSplash(BattleUnit caster, BattleUnit target, SkillInstance skillInstance)
    {
        return caster == GetPlayerUnit() && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.THStunSplash) &&
            skillInstance.SkillType == SkillType.ClickAttack && IsUnitControlled(target);
    }

    /// <summary>
    /// Crit splash needs the player as caster, a critical hit, an equipped giant sword weapon and
    /// the THSwordCritSplash effect.
    /// </summary>
    public bool IsCritSplash(BattleUnit caster, Damage damage)
    {
        return caster == GetPlayerUnit() && damage.IsCritical &&
            this.GetSystem<ItemManageSystem>().IsPlayerWearWeapon(EquipmentType.Weapon_GiantSword) &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.THSwordCritSplash);
    }

    /// <summary>
    /// The choice is written to the save first, so it persists even when no player unit exists. The
    /// live unit is updated only when present.
    /// </summary>
    public void ModifyPlayerAutoPickEnemy(PickTargetType pickTargetType)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.PlayerPickTargetType = pickTargetType;

        if (GetPlayerUnit() != null)
        {
            GetPlayerUnit().PickTargetType = pickTargetType;
        }
    }

    /// <summary>
    /// Slot 1 is treated as MP and any other slot as HP. The threshold is a percentage of the max
    /// value; for example, MaxHP 1000 with HPUseThrehold 40 gives 400. Nothing happens unless
    /// auto-use is unlocked, the slot holds a Potion, and either no matching potion buff is active
    /// or the option allows use during the buff.
    /// </summary>
    public void TryAutoUsePotion(int potionSlot)
    {
        if (_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions)
        {
            HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
            SuperNumber thresholdValue = potionSlot == 1 ? GetPlayerUnit().UnitStats.MaxMP * heroSaveData.IdleOptionInfo.MPUseThrehold * 0.01 :
                GetPlayerUnit().UnitStats.MaxHP * heroSaveData.IdleOptionInfo.HPUseThrehold * 0.01;
            SuperNumber curResourceValue = potionSlot == 1 ? GetPlayerUnit().CurMp : GetPlayerUnit().CurHp;

            Potion curPotion = heroSaveData.PotionInventory.Slots[potionSlot].Item as Potion;
            if (curPotion == null)
            {
                return;
            }
            bool canWhileHasPotionBuff = potionSlot == 1 ? heroSaveData.IdleOptionInfo.UseMPPotionWithMPBuff : heroSaveData.IdleOptionInfo.UseHPPotionWithHPBuff;
            bool hasPotionBuff = potionSlot == 1 ? GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.MpPotionBuff) : GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.HpPotionBuff);
            if (hasPotionBuff && !canWhileHasPotionBuff)
            {
                return;
            }
            AutoUsePotionType autoUsePotionType = potionSlot == 1 ? heroSaveData.IdleOptionInfo.MpPotionAutoUseType : heroSaveData.IdleOptionInfo.HpPotionAutoUseType;
            switch (autoUsePotionType)
            {
                case AutoUsePotionType.LowThreshold:
                    // LowThreshold drinks at most one potion per call, and only while the resource
                    // is strictly below the threshold.
                    if (curResourceValue - thresholdValue < 0 && CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }
                    break;
                case AutoUsePotionType.CanUse:
                    // CanUse drinks repeatedly in one call. The loop ends only because UsePotion
                    // spends charges until CanUsePotion turns false.
                    while (CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }
                    break;
                case AutoUsePotionType.KeepPotionInCharge:
                    // KeepPotionInCharge drinks only when the potion is at full charge, so
                    // recharging is not wasted.
                    if (curPotion.CurrentCharge >= curPotion.MaxCharge && CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// With TwinPotion, the charge is taken from the slot returned by GetSharedPotionChargeSlot,
    /// and a negative result cancels the whole use. One charge then restores both slot 0 and slot
    /// 1. Potion Knife casts once per drink whichever path ran. The event carries the requested
    /// slot, not the slot that paid the charge.
    /// </summary>
    public void UsePotion(int potionSlotIndex)
    {
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();

        bool isTwinPotion = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TwinPotion);
        int chargeSlotIndex = isTwinPotion ? GetSharedPotionChargeSlot(potionSlotIndex) : potionSlotIndex;

        if (chargeSlotIndex < 0)
        {
            return;
        }

        Potion chargePotion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].
            PotionInventory.Slots[chargeSlotIndex].Item as Potion;
        ConsumePotionCharge(chargePotion, chargeSlotIndex);

        // Apply recovery for both potion types when Twin Potion is active
        if (isTwinPotion)
        {
            ApplyPotionRecovery(0, buffSystem, itemManageSystem);
            ApplyPotionRecovery(1, buffSystem, itemManageSystem);
        }
        else
        {
            ApplyPotionRecovery(potionSlotIndex, buffSystem, itemManageSystem);
        }

        // Potion Knife: when drinking a potion, attack the opponent (once per drink)
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PotionKnife) && GetPlayerUnit().Target != null)
        {
            CastSkill(GetPlayerUnit(), GetPlayerUnit().Target.BattlePosition,
                new SkillInstance(SkillDB.PotionKnife, 1, SkillType.ExtraSkill, false), 0);
        }

        this.SendEvent<UsePotionEvent>(new UsePotionEvent(potionSlotIndex));
    }

    /// <summary>
    /// Scales the potion's base recovery by its type-specific enhance percent plus the general one.
    /// For example, base 100 with 20% HP enhance and 10% general gives RoundToInt(100 * 1.3) = 130.
    /// That value is passed as the buff's amount, and the shield, pet and summon shares are all
    /// derived from it. An empty slot returns silently, which the Twin Potion path relies on.
    /// </summary>
    private void ApplyPotionRecovery(int potionSlotIndex, BuffSystem buffSystem, ItemManageSystem itemManageSystem)
    {
        Potion potion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].
            PotionInventory.Slots[potionSlotIndex].Item as Potion;
        if (potion == null)
        {
            return;
        }
        PotionConfigSO potionConfigSO = itemManageSystem.GetItemConfig(potion.ItemID) as PotionConfigSO;
        int resourceRecovery = potion.ResourceRecovery;
        // Only the HpPotionSlotID slot uses the HP stats; any other index falls through to the MP
        // stats.
        float enhancePercent = potionSlotIndex == (int)PotionConfigSO.SlotID.HpPotionSlotID ?
            _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionRegenEnhance_Percent) :
            _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionRegenEnhance_Percent);
        enhancePercent += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionRegenEnhance_Percent);
        resourceRecovery = Mathf.RoundToInt(resourceRecovery * (1f + enhancePercent * 0.01f));
        buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), potionConfigSO.BuffID, null,
               0f, 1, resourceRecovery);

        // HP Potion: grant shield based on HP potion recovery
        if (potionSlotIndex == (int)PotionConfigSO.SlotID.HpPotionSlotID)
        {
            // Example: 130 recovery with HpPotionRegenShield_Percent 50 gives a shield of 65. A
            // zero or negative result adds no shield buff.
            int shieldAmount = Mathf.RoundToInt(resourceRecovery * _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionRegenShield_Percent) * 0.01f);
            if (shieldAmount > 0)
            {
                buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.HpPotionRegenShield, null,
                       0f, 1, shieldAmount);
            }
        }

        StatsType potionEnhancedType = potionSlotIndex == (int)PotionConfigSO.SlotID.HpPotionSlotID ?
            StatsType.HpPotionPetRegen_Percent : StatsType.MpPotionPetRegen_Percent;
        // The pet share percentage is read from the player unit's UnitStats, not from
        // PlayerBattleStats.
        if (GetPlayerUnit().UnitStats.GetStatsValue(potionEnhancedType) != 0)
        {
            int[] deployPosition = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions;
            // Index i walks DeployPositions and the PetBattle inventory slots in parallel. The
            // loop stops before the final entry of DeployPositions. A pet is healed only when its
            // position is set (not -1), its slot is available and the unit there is alive.
            for (int i = 0; i < deployPosition.Length - 1; i++)
            {
                if (deployPosition[i] != -1 &&
                    itemManageSystem.GetInventory(InventoryType.PetBattle, 0).Slots[i].IsAvaliable)
                {
                    BattleUnit targetUnit = GetUnitInstance(new BattlePosition(BattleUnitDisplayType.Player, deployPosition[i]));
                    if (targetUnit != null && targetUnit.IsAlive)
                    {
                        // Example: 130 recovery with a 40% pet share gives 52, applied through the
                        // same potion buff.
                        int potionEnhanceRecovery = Mathf.RoundToInt(resourceRecovery * GetPlayerUnit().UnitStats.GetStatsValue(potionEnhancedType) * 0.01f);
                        buffSystem.AddBuff(targetUnit, targetUnit, potionConfigSO.BuffID, null,
                        0f, 1, potionEnhanceRecovery);
                    }
                }
            }
        }

        // Summons Get Potion Effect: 25% of potion recovery to all alive player summons
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumGetPotionEffect))
        {
            BattleUnit[] aliveSummons = GetAlivePlayerSummon();
            // Mathf.RoundToInt rounds halves to even, so 130 recovery gives 32.5 and then 32 for
            // each summon.
            int summonPotionRecovery = Mathf.RoundToInt(resourceRecovery * 0.25f);
            for (int i = 0; i < aliveSummons.Length; i++)
            {
                buffSystem.AddBuff(aliveSummons[i], aliveSummons[i], potionConfigSO.BuffID, null,
                0f, 1, summonPotionRecovery);
            }
        }
    }

    public AdventrueModeSaveInfo GetAdventrueModeSaveInfo()
    {
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].AdventrueModeSaveInfo;
    }

    /// <summary>
    /// Each challenge type keeps its own end-of-battle setting in the save. Passing false sets None
    /// even if AutoRepeat was stored. Challenge types not listed return without sending
    /// AutoFarmToggleEvent.
    /// </summary>
    public void ModifyAutoNextStage(bool isAutoNext)
    {
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BattleEndOperation = isAutoNext ?
            BattleEndOperation.AutoChallenge : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.AbyssBattleEndOperation = isAutoNext ?
            BattleEndOperation.AutoChallenge : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BossBattleEndOperation = isAutoNext ?
            BattleEndOperation.AutoChallenge : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.DemonAbyssBattleEndOperation = isAutoNext ?
            BattleEndOperation.AutoChallenge : BattleEndOperation.None;
        }
        else
        {
            return;
        }

        this.SendEvent<AutoFarmToggleEvent>();
    }

    /// <summary>
    /// Shares the same save fields as ModifyAutoNextStage, so enabling repeat replaces
    /// auto-challenge and the reverse.
    /// </summary>
    public void ModifyAutoRepeatStage(bool isAutoRepeat)
    {
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BattleEndOperation = isAutoRepeat ?
            BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.AbyssBattleEndOperation = isAutoRepeat ?
            BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BossBattleEndOperation = isAutoRepeat ?
            BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.DemonAbyssBattleEndOperation = isAutoRepeat ?
            BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else
        {
            return;
        }

        this.SendEvent<AutoFarmToggleEvent>();
    }

    /// <summary>
    /// The base is 30% of MaxHP, plus InjuredThresholdPercent taken as whole percentage points.
    /// MaxHP 1000 with a stat of 10 gives 400.
    /// </summary>
    public SuperNumber GetInjuredThrehold(BattleUnit battleUnit)
    {
        return battleUnit.UnitStats.MaxHP * (0.30 + battleUnit.UnitStats.GetStatsValue(StatsType.InjuredThresholdPercent) * 0.01);
    }

    public SuperNumber GetLowMPThrehold(BattleUnit battleUnit)
    {
        return battleUnit.UnitStats.MaxMP * 0.3f;
    }

    /// <summary>
    /// Targets are gathered from every player unit, enemy unit and the dummy before any Ignite is
    /// applied. Because of this, units ignited in this pass do not spread again in the same pass.
    /// Two sources can pick the same target, and that unit then receives Ignite twice.
    /// </summary>
    public void UpdateSpreadIgniteEffect()
    {
        List<BattleUnit> targetUnits = new List<BattleUnit>();
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            GetSpreadIgniteEffectTarget(_BattleStatsModel.PlayerUnits[i], targetUnits);
        }

        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            GetSpreadIgniteEffectTarget(_BattleStatsModel.EnemyUnits[i], targetUnits);
        }
        GetSpreadIgniteEffectTarget(_BattleStatsModel.DummyUnit, targetUnits);

        for (int i = 0; i < targetUnits.Count; i++)
        {
            buffSystem.AddBuff(GetPlayerUnit(), targetUnits[i], BuffDB.Ignite, null);
        }
    }

    /// <summary>
    /// Only Ignite cast by the player unit spreads. Each qualifying unit adds at most one random
    /// nearby target, and adds nothing when no living neighbour exists.
    /// </summary>
    public void GetSpreadIgniteEffectTarget(BattleUnit battleUnit, List<BattleUnit> targetUnits)
    {
        if (battleUnit != null && battleUnit.UnitBuffs.HasBuff(BuffDB.Ignite) &&
            battleUnit.UnitBuffs.GetBuffInstance(BuffDB.Ignite).Caster == GetPlayerUnit())
        {
            BattleUnit target = GetRandomUnitFormRoundUnits(battleUnit.BattlePosition);
            if (target == null)
            {
                return;
            }
            targetUnits.Add(target);
        }
    }

    /// <summary>
    /// For the dummy, candidates are the living units in the first three enemy slots. For other
    /// units, the indexes come from GetExplodeIdxs on the unit's own side's array. One living
    /// candidate is picked uniformly, and null is returned when there are none.
    /// </summary>
    public BattleUnit GetRandomUnitFormRoundUnits(BattlePosition battlePosition)
    {
        List<BattleUnit> aliveUnit = new List<BattleUnit>();
        if (battlePosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            for (int i = 0; i < 3; i++)
            {
                if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
                {
                    aliveUnit.Add(_BattleStatsModel.EnemyUnits[i]);
                }
            }
        }
        else
        {
            int[] explodeIdxs;
            BattleUnit[] battleUnits;
            if (battlePosition.DisplayType == BattleUnitDisplayType.Player)
            {
                explodeIdxs = this.GetUtility<BattleUtils>().GetExplodeIdxs(3, battlePosition.Position, 1);
                battleUnits = _BattleStatsModel.PlayerUnits;
            }
            else
            {
                explodeIdxs = this.GetUtility<BattleUtils>().GetExplodeIdxs(4, battlePosition.Position, 1);
                battleUnits = _BattleStatsModel.EnemyUnits;
            }
            for (int i = 0; i < explodeIdxs.Length; i++)
            {
                if (battleUnits[explodeIdxs[i]] != null && battleUnits[explodeIdxs[i]].IsAlive)
                {
                    aliveUnit.Add(battleUnits[explodeIdxs[i]]);
                }
            }
        }
        if (aliveUnit.Count == 0)
        {
            return null;
        }
        return aliveUnit[Random.Range(0, aliveUnit.Count)];
    }

    /// <summary>
    /// Clears the contents of each terrain collection while keeping the array and its collections
    /// in place.
    /// </summary>
    public void RemoveAllTerrains()
    {
        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances.Length; i++)
        {
            _BattleStatsModel.TerrainEffectInstances[i].Clear();
        }
    }

    /// <summary>
    /// Secret realm runs keep their other countdown timers and lose only the stage and spawn
    /// countdowns. Every other mode flags all timers. The extra block runs only when the game state
    /// is BattleEnd: it replaces the aura dictionaries, resets the secret realm round and its
    /// negative effects, and removes player summons. KilledEnemyAmount is zeroed in every case.
    /// </summary>
    public void ResetField()
    {
        RemoveAllEnemy();
        RemoveAllTerrains();

        if (_BattleStatsModel.ChallengeType != ChallengeType.SecretRealm)
        {
            RemoveAllCountDownTimers();
        }
        if (_BattleStatsModel.DummyUnit != null)
        {
            RemoveUnit(_BattleStatsModel.DummyUnit);
        }
        _BattleStatsModel.BattleProgress = 0;
        _BattleStatsModel.CurrentEnemyAmount = 0;
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            _BattleStatsModel.SecretRealmModeInfo.HuntAmount = 0;
            _BattleStatsModel.SecretRealmModeInfo.ChallengeType = SecretRealmChallengeType.None;
            if (_BattleStatsModel.CountDownTimerDict.TryGetValue(CountDownType.StageCountDown, out CountDownTimer stageCountDown))
            {
                stageCountDown.IsDestoryed = true;
            }
            if (_BattleStatsModel.CountDownTimerDict.TryGetValue(CountDownType.SpawnEnemy, out CountDownTimer spawnEnemyCountDown))
            {
                spawnEnemyCountDown.IsDestoryed = true;
            }
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _BattleStatsModel.ActiveAbyssEffectTypes.Clear();
        }
        if (GameCore.GameState.Value == GameStates.BattleEnd)
        {
            _BattleStatsModel.PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
            _BattleStatsModel.EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();
            _BattleStatsModel.SecretRealmModeInfo.Round = 0;
            _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Clear();
            for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
            {
                if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                {
                    RemoveUnit(_BattleStatsModel.PlayerUnits[i]);
                }
            }
        }
        _BattleStatsModel.KilledEnemyAmount = 0;
    }

    /// <summary>
    /// Only PlayerSummon units change the count, and the count is clamped at zero, so 0 with -1
    /// stays 0. SingleStrongSum goes to the first living summon when exactly one exists and is
    /// stripped from all living summons otherwise. SummonAmountDmg is removed before being re-added
    /// with the new count, so the buff reflects the current amount instead of an old one.
    /// </summary>
    public void ModifyPlayerSummonAmount(BattleUnit battleUnit, int modifyValue)
    {
        if (battleUnit == null)
        {
            return;
        }
        if (battleUnit.UnitType == BattleUnitType.PlayerSummon)
        {
            _BattleStatsModel.PlayerSummonedUnitAmount = ((_BattleStatsModel.PlayerSummonedUnitAmount + modifyValue) >= 0 ?
                _BattleStatsModel.PlayerSummonedUnitAmount + modifyValue : 0);
            BuffSystem buffSystem = this.GetSystem<BuffSystem>();
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SingleStrongSum))
            {
                if (_BattleStatsModel.PlayerSummonedUnitAmount == 1)
                {
                    for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
                    {
                        if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive && _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                        {
                            buffSystem.AddBuff(GetPlayerUnit(), _BattleStatsModel.PlayerUnits[i], BuffDB.SingleStrongSum);
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
                    {
                        if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive && _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                        {
                            buffSystem.RemoveBuff(_BattleStatsModel.PlayerUnits[i], BuffDB.SingleStrongSum);
                        }
                    }
                }
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonAmountDmg))
            {
                buffSystem.RemoveBuff(GetPlayerUnit(), BuffDB.SummonAmountDmg);
                if (_BattleStatsModel.PlayerSummonedUnitAmount > 0)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SummonAmountDmg, null, 0f, _BattleStatsModel.PlayerSummonedUnitAmount);
                }
            }
        }
    }

    /// <summary>
    /// Zeroes the cooldown of every active skill on the target that has this ID. For the player
    /// unit it reports the new ratio, current cooldown over actual cooldown, which is 0 after the
    /// reset. Dead units and units without skills are left unchanged.
    /// </summary>
    public void ResetUnitSkill(BattleUnit target, int skillID)
    {
        if (target.ActiveSkills == null || !target.IsAlive)
        {
            return;
        }
        for (int i = 0; i < target.ActiveSkills.Length; i++)
        {
            if (target.ActiveSkills[i] != null && target.ActiveSkills[i].SkillID == skillID)
            {
                target.ActiveSkills[i].CurrentCooldown = 0f;
                if (target.BattlePosition == this.GetSystem<BattleManageSystem>().GetPlayerUnit().BattlePosition)
                {
                    this.SendEvent<SkillCooldownModifyEvent>(new SkillCooldownModifyEvent(i,
                        target.ActiveSkills[i].CurrentCooldown / this.GetSystem<SkillSystem>().GetActualSkillCD(target.ActiveSkills[i], target.UnitStats)));
                }
            }
        }
    }

    /// <summary>
    /// PlayerBattleStats is rebuilt from the model's PlayerStats before the units are recreated.
    /// This gives InitPlayerUnits fresh stats. Every occupied player slot is removed first, and
    /// ResetBattleEvent is sent only after the new units exist.
    /// </summary>
    public void ResetBattle()
    {
        _BattleStatsModel.PlayerBattleStats = new PlayerStats(_PlayerModel.PlayerStats);
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null)
            {
                RemoveUnit(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        InitPlayerUnits();
        this.SendEvent<ResetBattleEvent>();
    }

    /// <summary>
    /// A zero change returns early so no resource event is sent.
    /// </summary>
    public void ModifyUsedSoulPoint(int modifyValue)
    {
        if (modifyValue == 0)
        {
            return;
        }
        _PlayerModel.UsedSoulPoint += modifyValue;
        this.SendEvent<PlayerResourceModifyEvent>(new PlayerResourceModifyEvent(ResourceType.SoulPoint));
    }

    /// <summary>
    /// Picks from the player side or the enemy side, but accepts either summon type on that side.
    /// Returns null when no living summon is found.
    /// </summary>
    public BattleUnit GetRandomSummonUnit(bool isPlayerSummon)
    {
        BattleUnit[] targetUnits = isPlayerSummon ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
        List<BattleUnit> aliveSummonUnits = new List<BattleUnit>();
        for (int i = 0; i < targetUnits.Length; i++)
        {
            if (targetUnits[i] != null && targetUnits[i].IsAlive)
            {
                if (targetUnits[i].UnitType == BattleUnitType.PlayerSummon || targetUnits[i].UnitType == BattleUnitType.EnemySummon)
                {
                    aliveSummonUnits.Add(targetUnits[i]);
                }
            }
        }
        if (aliveSummonUnits.Count > 0)
        {
            return aliveSummonUnits[Random.Range(0, aliveSummonUnits.Count)];
        }
        return null;
    }

    /// <summary>
    /// Only living summons are removed; dead units left in the array are not touched.
    /// </summary>
    public void RemoveSummonUnits(bool isPlayerSummon)
    {
        BattleUnit[] targetUnits = isPlayerSummon ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
        for (int i = 0; i < targetUnits.Length; i++)
        {
            if (targetUnits[i] != null && targetUnits[i].IsAlive)
            {
                if (targetUnits[i].UnitType == BattleUnitType.PlayerSummon || targetUnits[i].UnitType == BattleUnitType.EnemySummon)
                {
                    RemoveUnit(targetUnits[i]);
                }
            }
        }
    }
}
