/*
 * Runs the pet side of the game for the selected save: it rolls eggs and hatches them into pets,
 * places pets on battle positions, trains them, fuses two pets into a new egg and pays out timed
 * expeditions. Hero data is read from GameSaveData.HeroSaveDatas at PlayerModel.SelectSaveIdx,
 * fusion state lives in PlayerModel.PetShopInfo, and computed battle stats are cached in
 * PlayerModel.EquippedPetStats. An egg is prepared by InitEgg or MergeEgg, then InitPet copies its
 * traits onto a pet and ends with GeneratePetStats. Expeditions flow from StartPetExpedition
 * through UpdatePetExpeditionRewards, which builds a pending reward list, to
 * GetPetExpeditionRewards, which moves it into the inventories. Most changes end by sending a
 * QFramework event so views can refresh.
 */
using QFramework;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Localization;

public class PetSystem : AbstractSystem
{
    GameCoreModel _GameCoreModel;
    PlayerModel _PlayerModel;
    /// <summary>
    /// Caches both models once at framework init; every method below reads the current save through
    /// these two fields, so none of them can run before OnInit.
    /// </summary>
    protected override void OnInit()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    public bool CheckEggCanHatch(int slotIndex)
    {
        // The slot is cast with as, so the selected hero's main-inventory slot at slotIndex is
        // expected to hold an Egg.
        var egg = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].Inventory.Slots[slotIndex].Item as Egg;

        // Ready once the counter reaches the threshold; AddEggHatchValue clamps CurrentHatch to
        // HatchThreshold, so equality is the normal ready state.
        if (egg.CurrentHatch >= egg.HatchThreshold)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the item ID a hatching egg becomes. A fused egg picks one of its stored parent pet
    /// IDs with equal odds; any other egg picks uniformly from the five default pets.
    /// </summary>
    public int GeneratePetId(Egg egg)
    {
        // 如果有融合继承的宠物ID，从中随机选一个
        if (egg.MergedParentPetIds != null && egg.MergedParentPetIds.Length > 0)
        {
            // With int arguments Random.Range excludes the upper bound, so two parents give index
            // 0 or 1.
            return egg.MergedParentPetIds[UnityEngine.Random.Range(0, egg.MergedParentPetIds.Length)];
        }

        // 否则从默认的宠物ID数组中随机选择
        int[] petIds = { ItemDB.LittleDragon, ItemDB.IceElem, ItemDB.DemonEye, ItemDB.ThunderBird, ItemDB.Butterfly };
        // Each of the five default pets has a 1 in 5 chance.
        return petIds[UnityEngine.Random.Range(0, petIds.Length)];
    }

    /// <summary>
    /// True when any of the first three unit slots has a field position (not -1) and the PetBattle
    /// slot with the same index is available; both arrays share the unit slot index.
    /// </summary>
    public bool IsPetOnField()
    {
        var deployPositions = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions;

        var petBattleInventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle, 0);

        //判断是否当前战斗宠物为空
        for (int i = 0; i <= 2; i++)
        {
            // Both conditions are needed: a position alone does not count if the battle slot is
            // unavailable.
            if (deployPositions[i] != -1 && petBattleInventory.Slots[i].IsAvaliable)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 增加孵化值
    /// 增加逻辑：根据战斗类型增加孵化值，增加的孵化值对所有的背包的宠物蛋生效
    /// </summary>
    /// <param name="battleType"></param>
    public void AddEggHatchValue(BattleUnitType battleType)
    {
        // Enemy kills add 1, boss kills add 10; any other unit type adds nothing and returns
        // before the inventory is touched.
        int hatchValue = battleType switch
        {
            BattleUnitType.Enemy => 1,
            BattleUnitType.Boss => 10,
            _ => 0
        };

        if (hatchValue == 0)
        {
            return;
        }

        // Every egg in the hero's main inventory gains the same amount, not only one chosen egg.
        var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].Inventory.Slots;
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Item != null)
            {
                var item = slots[i].Item;
                // Egg status is decided by the item config, so the cast below relies on config and
                // runtime object agreeing.
                if (this.GetSystem<ItemManageSystem>().GetItemConfig(item.ItemID).Type == ItemType.Egg)
                {
                    var egg = item as Egg;
                    if (egg.CurrentHatch < egg.HatchThreshold)
                    {
                        var newCurrentHatch = egg.CurrentHatch + hatchValue;
                        // Clamped so the counter never passes the threshold. Example: 95 of 100
                        // after a boss kill gives 105, stored as 100; eggs already at the
                        // threshold are skipped and send no event.
                        egg.CurrentHatch = newCurrentHatch > egg.HatchThreshold ? egg.HatchThreshold : newCurrentHatch;
                        // One slot event per changed egg lets the inventory view redraw just that
                        // slot.
                        this.SendEvent<InventorySlotModifyEvent>(new InventorySlotModifyEvent(InventoryType.Inventory, i, 0));
                    }

                }
            }
        }

    }

    /// <summary>
    /// 交换宠物出战位
    /// </summary>
    /// <param name="firstDeployPosition"></param>
    /// <param name="secondDeployPosition"></param>
    public void SwapDeployPosition(int firstDeployPosition, int secondDeployPosition)
    {
        // DeployPositions maps a unit slot index, cast to DeployUnitType, to the field position
        // that unit occupies; -1 means no position.
        var deployPositions = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions;
        DeployUnitType firstDeployUnitType = DeployUnitType.None;
        DeployUnitType secondDeployUnitType = DeployUnitType.None;
        //获取的对应的枚举位置
        for (int i = 0; i < deployPositions.Length; i++)
        {
            // Finds which unit slot holds each of the two positions; a position no unit holds
            // leaves its type at None.
            if (deployPositions[i] == firstDeployPosition)
            {
                firstDeployUnitType = (DeployUnitType)i;
            }

            if (deployPositions[i] == secondDeployPosition)
            {
                secondDeployUnitType = (DeployUnitType)i;
            }

        }



        // Each found unit receives the other position, so the units trade places. Example: slot 0
        // at position 4 and slot 2 at position 7, swapping 4 and 7, leaves slot 0 at 7 and slot 2
        // at 4. If only one position is occupied, its unit simply moves to the empty one.
        if (firstDeployUnitType != DeployUnitType.None)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[(int)firstDeployUnitType] = secondDeployPosition;
        }

        if (secondDeployUnitType != DeployUnitType.None)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[(int)secondDeployUnitType] = firstDeployPosition;
        }

        // Events carry field positions, and both are sent even when one position was empty so both
        // cells refresh.
        this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(firstDeployPosition));
        this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(secondDeployPosition));

        // The guidance step is completed only by a real move; swapping a position with itself does
        // not count.
        if (firstDeployPosition != secondDeployPosition)
        {
            GuidanceProgressStore.Complete(GuidanceTopic.PetPosition);
        }
    }

    /// <summary>
    /// Copies each egg growth level onto the pet with a chance per stat to raise it by one, capped
    /// at 2. The chance for stat i is the modifier i places after PetAtkGrowth_Percent in
    /// StatsType, so the six growth stats must stay consecutive and in this order, and the pet's
    /// growth array must be at least as long as the egg's.
    /// </summary>
    public void InitPetStatsGrowthLevels(Pet pet, Egg egg, Dictionary<StatsType, ModifiableInt> StatsDict)
    {
        int maxStatsGrowthCount = 0;
        for (int i = 0; i < egg.PetStatsGrowthLevels.Length; i++)
        {
            // The summed egg affix value is passed as the rate to IsSuccessTrigger with a 0–100
            // range.
            var rate = StatsDict[StatsType.PetAtkGrowth_Percent + i].ModifiedValue;
            if (this.GetUtility<Utility>().IsSuccessTrigger(rate, 0, 100))
            {
                //向上提升
                pet.PetStatsGrowthLevels[i] = (egg.PetStatsGrowthLevels[i] + 1) > 2 ? 2 : (egg.PetStatsGrowthLevels[i] + 1);
            }
            else
            {
                //使用原值
                pet.PetStatsGrowthLevels[i] = egg.PetStatsGrowthLevels[i];
            }

            if (pet.PetStatsGrowthLevels[i] == 2)
            {
                maxStatsGrowthCount++;
            }
        }
        // Achievements count stats at level 2: one or more unlocks the single-stat achievement,
        // and all six at 2 also unlocks the full one.
        if (maxStatsGrowthCount > 0)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_PET_1_ATTRIBUTE_S);
        }
        if (maxStatsGrowthCount == 6)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_PET_6_ATTRIBUTE_S);
        }
    }
    /// <summary>
    /// Builds the pet's property array from the egg's. An egg holding fewer than three properties
    /// gets one roll at the PetExtraPropRate_Percent modifier to add a property it lacks; the extra
    /// goes in the last cell and the egg's properties fill the front in order. Example: egg [A, B]
    /// plus a success gives [A, B, new].
    /// </summary>
    public void InitPetProperties(Pet pet, Egg egg, Dictionary<StatsType, ModifiableInt> statsDict)//这里不增加额外的属性如修正属性，天赋属性，负面属性
    {
        var petPropertydropRate = statsDict[StatsType.PetExtraPropRate_Percent].ModifiedValue;
        //额外新增正面属性逻辑
        if (egg.PetProperties.Length < 3 && this.GetUtility<Utility>().IsSuccessTrigger(petPropertydropRate, 0, 100))
        {
            //把已有属性加入到忽略列表
            List<int> ignoreList = new List<int>();
            for (int i = 0; i < egg.PetProperties.Length; i++)
            {
                ignoreList.Add((int)egg.PetProperties[i]);
            }

            // Sized one larger so the new property sits at index egg length; the loop below fills
            // the earlier cells.
            pet.PetProperties = new PetProperty[egg.PetProperties.Length + 1];
            pet.PetProperties[egg.PetProperties.Length] = GetAvailablePetProperty(ignoreList);
        }
        else
        {
            pet.PetProperties = new PetProperty[egg.PetProperties.Length];
        }

        for (int i = 0; i < egg.PetProperties.Length; i++)
        {
            pet.PetProperties[i] = egg.PetProperties[i];
        }
    }

    /// <summary>
    /// A passive ID of -1 means none. Without a stats dictionary the pet gets none; otherwise the
    /// chance is a base of 5 plus the egg's PetPassiveRate_Percent modifier, so a +10 affix rolls
    /// at 15 over 0–100.
    /// </summary>
    public void InitPetPassiveSkill(Pet pet, Dictionary<StatsType, ModifiableInt> StatsDict)
    {
        if (StatsDict == null)
        {
            pet.PassiveBuffID = -1;
            return;
        }
        var rate = 5 + StatsDict[StatsType.PetPassiveRate_Percent].ModifiedValue;
        // Reset before rolling so a failed roll leaves -1 rather than an earlier value.
        pet.PassiveBuffID = -1;
        if (this.GetUtility<Utility>().IsSuccessTrigger(rate, 0, 100))
        {
            pet.PassiveBuffID = this.GetSystem<BattleManageSystem>().GeneratePetPassiveBuff();
        }
    }

    //是否可以增加出战单位
    public bool CanIncreaseDeployUnits()
    {
        return false;
    }

    //处理遍历单位位置逻辑，不然这块代码冗长
    public void SwitchDeployUnitType(InventorySlot slot1, InventorySlot slot2)
    {
        // Takes the two slots of a move or swap and runs two phases. First each PetBattle slot
        // that held a pet gives up its field position: entry set to -1, level-up hook removed,
        // skill levels recomputed without the player bonus. Then each PetBattle slot receiving a
        // pet from the other slot takes a position, reusing the one just released or a new free
        // one. The order lets a released position be reused by the incoming pet.
        int firstUnitPosID = -1;
        int secondUnitPosID = -1;
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var battleManageSystem = this.GetSystem<BattleManageSystem>();

        if (slot1.InventoryType == InventoryType.PetBattle && slot1.Item != null)
        {
            // Read before the entry is cleared so the second phase can put the incoming pet on the
            // same field position.
            firstUnitPosID = GetDeployPosition((DeployUnitType)slot1.SlotIdx);
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[slot1.SlotIdx] = -1;

            var pet1 = slot1.Item as Pet;
            // Removing the hook stops a pet that left battle from raising level-up events for its
            // old slot.
            pet1.Level.OnLevelUp = null;
            UpdatePetSkillLevel(pet1, false);
            this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(firstUnitPosID));
        }


        if (slot2.InventoryType == InventoryType.PetBattle && slot2.Item != null)
        {
            secondUnitPosID = GetDeployPosition((DeployUnitType)slot2.SlotIdx);
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[slot2.SlotIdx] = -1;

            var pet2 = slot2.Item as Pet;
            pet2.Level.OnLevelUp = null;
            UpdatePetSkillLevel(pet2, false);
            this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(secondUnitPosID));
        }


        //加入
        if (slot1.InventoryType == InventoryType.PetBattle && slot2.Item != null && itemManageSystem.GetItemConfig(slot2.Item.ItemID).Type == ItemType.Pet)
        {
            // -1 means slot1 held no pet, so the incoming pet takes the lowest free position.
            // Example: positions {0, 3, -1} in use gives position 1.
            firstUnitPosID = (firstUnitPosID == -1) ? GetNewDeployPosition() : firstUnitPosID;
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[slot1.SlotIdx] = firstUnitPosID;

            var pet2 = slot2.Item as Pet;
            // The lambda captures slot1, so later level-ups are reported for the battle slot the
            // pet now occupies; stats are then regenerated for its current level.
            pet2.Level.OnLevelUp = () => { this.SendEvent<LevelUpEvent>(new LevelUpEvent((DeployUnitType)slot1.SlotIdx)); };
            GeneratePetStats(pet2);
            this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(firstUnitPosID));
        }

        //加入
        if (slot2.InventoryType == InventoryType.PetBattle && slot1.Item != null && itemManageSystem.GetItemConfig(slot1.Item.ItemID).Type == ItemType.Pet)
        {
            // Same steps as the block above, for a pet moving from slot1 into battle slot slot2.
            secondUnitPosID = (secondUnitPosID == -1) ? GetNewDeployPosition() : secondUnitPosID;
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[slot2.SlotIdx] = secondUnitPosID;

            var pet1 = slot1.Item as Pet;
            pet1.Level.OnLevelUp = () => { this.SendEvent<LevelUpEvent>(new LevelUpEvent((DeployUnitType)slot2.SlotIdx)); };
            GeneratePetStats(pet1);
            this.SendEvent<DeployPositionModifyEvent>(new DeployPositionModifyEvent(secondUnitPosID));
        }
    }

    /// <summary>
    /// Field position of one unit slot in the current save; -1 means that slot has no pet deployed.
    /// </summary>
    public int GetDeployPosition(DeployUnitType deployUnitType)
    {
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[(int)deployUnitType];
    }

    /// <summary>
    /// Field positions run 0 through 8. Every value already held in DeployPositions is removed from
    /// the candidates and the lowest remaining one is returned; -1 entries are not candidates and
    /// change nothing.
    /// </summary>
    public int GetNewDeployPosition()
    {
        var deployPositions = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions;

        var positionCandidateList = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
        //遍历位置信息，排除已经存在的
        for (int i = 0; i < deployPositions.Length; i++)
        {
            if (positionCandidateList.Contains(deployPositions[i]))
            {
                positionCandidateList.Remove(deployPositions[i]);
            }
        }

        return positionCandidateList[0];
    }

    /// <summary>
    /// Picks uniformly among indices 0 through 16 that are not in ownedPetProperties and casts the
    /// pick to PetProperty. Example: owning 0 and 5 leaves 15 candidates, each with a 1 in 15
    /// chance.
    /// </summary>
    public PetProperty GetAvailablePetProperty(List<int> ownedPetProperties)
    {
        var candidateList = new List<int>();
        for (int i = 0; i < 17; i++)
        {
            if (!ownedPetProperties.Contains(i))
            {
                candidateList.Add(i);
            }
        }

        // Upper bound excluded, so every remaining candidate index can be drawn.
        var curIndex = UnityEngine.Random.Range(0, candidateList.Count);
        return (PetProperty)candidateList[curIndex];
    }

    /// <summary>
    /// 生成宠物基础属性
    /// 计算逻辑：基于宠物蛋属性给定的等级
    /// </summary>
    /// <param name="pet"></param>
    public void GeneratePetStats(Pet pet)
    {
        // One multiplier per growth stat from PetCultivationRules: index 0 scales physical and
        // magic damage, 1 attack and cast speed, 2 elemental damage, 3 HP and MP, 4 crit, 5 shield
        // and armor. Attack power, dodge, accuracy and ignite damage use no growth multiplier.
        float[] rateArray = new float[6];
        for (int i = 0; i < pet.PetStatsGrowthLevels.Length; i++)
        {
            rateArray[i] = GetPetStatsGrowthValue(pet.PetStatsGrowthLevels[i]);
        }

        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Base values come from the unit config for pet.UnitId and each stat is set rather than
        // added to, so repeated calls at the same level and growth give the same result instead of
        // compounding.
        var petTemp = battleManageSystem.GetUnitConfig(pet.UnitId);

        var instanced1 = new UnitStats(petTemp.Stats);

        int level = pet.Level.CurLevel;
        // Damage grows 2% per level above 1, compounded, then is clamped to at least 1 and rounded
        // up. Example: level 11, base 50, multiplier 1.2 gives 1.02^10 ≈ 1.219 × 60 ≈ 73.1, stored
        // as 74.
        pet.PetStats.SetStatsValue(StatsType.PhysicalDmg_Percent, Mathf.CeilToInt(Mathf.Clamp((Mathf.Pow(1.02f, level - 1) * petTemp.Stats.PhysicalDmg_Percent * rateArray[0]), 1, (float)1e9)));//Mathf.Pow(1.02f,level-1)
        pet.PetStats.SetStatsValue(StatsType.MagicDmg_Percent, Mathf.CeilToInt(Mathf.Clamp((Mathf.Pow(1.02f, level - 1) * petTemp.Stats.MagicDmg_Percent * rateArray[0]), 1, (float)1e9)));

        // Speed compounds only 0.3% per level and elemental damage 0.2%; neither is clamped, so a
        // base of 0 stays 0.
        pet.PetStats.SetStatsValue(StatsType.AttackSpeed_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.AttackSpeed_Percent) * rateArray[1] * Mathf.Pow(1.003f, level - 1)));
        pet.PetStats.SetStatsValue(StatsType.CastSpeed_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.CastSpeed_Percent) * rateArray[1] * Mathf.Pow(1.003f, level - 1)));

        pet.PetStats.SetStatsValue(StatsType.FireDmg_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.FireDmg_Percent) * rateArray[2] * Mathf.Pow(1.002f, level - 1)));
        pet.PetStats.SetStatsValue(StatsType.ThunderDmg_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.ThunderDmg_Percent) * rateArray[2] * Mathf.Pow(1.002f, level - 1)));
        pet.PetStats.SetStatsValue(StatsType.IceDmg_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.IceDmg_Percent) * rateArray[2] * Mathf.Pow(1.002f, level - 1)));
        pet.PetStats.SetStatsValue(StatsType.DarkDmg_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.DarkDmg_Percent) * rateArray[2] * Mathf.Pow(1.002f, level - 1)));
        pet.PetStats.SetStatsValue(StatsType.ChaosDmg_Percent, Mathf.CeilToInt(instanced1.GetStatsValue(StatsType.ChaosDmg_Percent) * rateArray[2] * Mathf.Pow(1.002f, level - 1)));

        // HP and MP grow linearly by half the base per level: level 3 gives 2 × base × multiplier,
        // stored without rounding.
        pet.PetStats.SetStatsValue(StatsType.MaxHP, (1 + 0.5f * (level - 1)) * petTemp.Stats.MaxHP * rateArray[3]);
        pet.PetStats.SetStatsValue(StatsType.MaxMP, (1 + 0.5f * (level - 1)) * petTemp.Stats.MaxMP * rateArray[3]);

        // Crit rate adds 0.1 per level above 1, times the crit multiplier, to the base; crit
        // damage adds a full 1 per level. Example: base rate 5, level 21, multiplier 1 gives 5 + 2
        // = 7.
        pet.PetStats.SetStatsValue(StatsType.CriticalRate_Percent, Mathf.CeilToInt(petTemp.Stats.CriticalRate_Percent + 0.1f * (level - 1) * rateArray[4]));
        pet.PetStats.SetStatsValue(StatsType.CriticalDmg_Percent, Mathf.CeilToInt(petTemp.Stats.CriticalDmg_Percent + ((level - 1) * rateArray[4])));//因为是线性

        // Shield compounds 5% per level; armor sends the config armor scaled by 0.01 with the
        // level to BattleManageSystem, then applies the multiplier and a 0.4% per-level factor.
        pet.PetStats.SetStatsValue(StatsType.MaxShield, Mathf.Pow(1.05f, level - 1) * petTemp.Stats.MaxShield * rateArray[5]);
        pet.PetStats.SetStatsValue(StatsType.Armor, Mathf.CeilToInt(battleManageSystem.CalculateTotalArmorValueForRate(petTemp.Stats.Armor * 0.01f, level) * rateArray[5] * Mathf.Pow(1.004f, (level - 1))));

        // Attack power grows by 10% of base per level with a floor of 1; accuracy uses 1 + 0.2 ×
        // level counting from zero, so level 1 already gives 1.2 × base.
        pet.PetStats.SetStatsValue(StatsType.AttackPower, Mathf.CeilToInt(Mathf.Clamp((1 + 0.1f * (level - 1)) * petTemp.Stats.AttackPower, 1, (float)1e9)));
        pet.PetStats.SetStatsValue(StatsType.DodgeValue, battleManageSystem.CalculateTotalDodgeValueForRate(petTemp.Stats.DodgeValue * 0.01f, level));
        pet.PetStats.SetStatsValue(StatsType.Accuracy, Mathf.CeilToInt(petTemp.Stats.Accuracy * (1 + 0.2f * level)));

        // The level factor is rounded up before multiplying: level 5 gives ceil(1.5) = 2, level 15
        // gives ceil(2.5) = 3.
        pet.PetStats.SetStatsValue(StatsType.ExtraIgniteDmg, Mathf.CeilToInt(1 + level * 0.1f) * instanced1.GetStatsValue(StatsType.ExtraIgniteDmg));
    }

    public float GetPetStatsGrowthValue(int petStatsGrowthLevel)
    {
        return PetCultivationRules.GetPetStatsGrowthValue(petStatsGrowthLevel);
    }

    /// <summary>
    /// Two expedition slots are open without any unlock; each purchased unlock adds one, so one
    /// unlock gives 3.
    /// </summary>
    public int GetUnlockedPetExpeditionSlotAmount()
    {
        return _GameCoreModel.GameSaveData.UnlockedPetExpeditionSlotAmount + 2;
    }

    /// <summary>
    /// 在背包与探索栏位之间快速移动宠物
    /// </summary>
    /// <param name="source"></param>
    public bool TryQuickMovePetExpedition(InventorySlot source)
    {
        // Only pets move, and not while an expedition is running, so the expedition roster stays
        // fixed during a run.
        if (source?.Item is not Pet || _GameCoreModel.GameSaveData.IsPetExpeditionActive)
        {
            return false;
        }

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        InventorySlot targetSlot = null;

        if (source.InventoryType == InventoryType.Inventory)
        {
            var expeditionSlots = itemManageSystem.GetInventory(InventoryType.PetExpedition, 0).Slots;
            // Searches only the unlocked slots, capped at the real slot count, and takes the first
            // empty one.
            var unlockedCount = Mathf.Min(GetUnlockedPetExpeditionSlotAmount(), expeditionSlots.Length);
            for (int i = 0; i < unlockedCount; i++)
            {
                if (expeditionSlots[i].Item == null)
                {
                    targetSlot = expeditionSlots[i];
                    break;
                }
            }
        }
        else if (source.InventoryType == InventoryType.PetExpedition)
        {
            // Moving back uses an empty main-inventory slot; a null result means none is free and
            // the move fails below.
            targetSlot = itemManageSystem.GetEmptySlotFromInventory(InventoryType.Inventory);
        }

        // CanSwap has the final say; on false both slots stay unchanged.
        if (targetSlot == null || !itemManageSystem.CanSwap(source, targetSlot))
        {
            return false;
        }

        itemManageSystem.SwapItem(source, targetSlot);
        return true;
    }

    /// <summary>
    /// Cost grows with slots already open: 1000 × 2 = 2000 for the first unlock, 3000 for the next.
    /// </summary>
    public int GetUnlockPetExpeditionSlotCost()
    {
        return 1000 * GetUnlockedPetExpeditionSlotAmount();
    }

    /// <summary>
    /// 开始宠物探索
    /// </summary>
    public bool StartPetExpedition(DateTime now)
    {
        // Needs at least one expedition pet. Zeroing OfflineMinutes restarts the reward cap from
        // GetOfflineLimitHours, and the timestamp marks where accrual begins.
        var gameSaveData = _GameCoreModel.GameSaveData;
        if (gameSaveData.PetExpeditionInventory.ItemCount == 0)
        {
            return false;
        }

        gameSaveData.OfflineMinutes = 0;
        gameSaveData.PetExpeditionLastRewardTime = now;
        gameSaveData.IsPetExpeditionActive = true;
        return true;
    }

    /// <summary>
    /// Converts time since the last payout into pending rewards and returns the minutes paid; 0
    /// means nothing was added.
    /// </summary>
    public int UpdatePetExpeditionRewards(DateTime now)
    {
        var gameSaveData = _GameCoreModel.GameSaveData;
        //当前没有开始探索时直接返回，然后探索没有宠物的时候也直接返回
        if (!gameSaveData.IsPetExpeditionActive || gameSaveData.PetExpeditionInventory.ItemCount == 0)
        {
            return 0;
        }

        // A default timestamp means the clock was never set; it is set to now and the unknown gap
        // pays nothing.
        if (gameSaveData.PetExpeditionLastRewardTime == default)
        {
            gameSaveData.PetExpeditionLastRewardTime = now;
            return 0;
        }

        // Minutes are counted by PetCultivationRules between the stored time and now; zero or
        // negative pays nothing.
        var elapsedMinutes = PetCultivationRules.GetElapsedExpeditionMinutes(
            gameSaveData.PetExpeditionLastRewardTime, now);
        if (elapsedMinutes <= 0)
        {
            return 0;
        }

        AddPetExpeditionReward(elapsedMinutes);
        // Advances by the paid minutes rather than jumping to now, so any time not counted in
        // elapsedMinutes remains for the next call.
        gameSaveData.PetExpeditionLastRewardTime = gameSaveData.PetExpeditionLastRewardTime.AddMinutes(elapsedMinutes);
        return elapsedMinutes;
    }

    /// <summary>
    /// 终止宠物探索
    /// </summary>
    public void StopPetExpedition(DateTime now)
    {
        // Settles accrual up to now first; once the active flag is cleared
        // UpdatePetExpeditionRewards returns 0, so this order keeps the final stretch.
        UpdatePetExpeditionRewards(now);
        var gameSaveData = _GameCoreModel.GameSaveData;
        gameSaveData.IsPetExpeditionActive = false;
        gameSaveData.PetExpeditionLastRewardTime = now;
    }

    /// <summary>
    /// Restarts the cap counter and payout clock without changing the active flag or the pending
    /// rewards.
    /// </summary>
    public void ResetPetExpeditionProgress(DateTime now)
    {
        var gameSaveData = _GameCoreModel.GameSaveData;
        gameSaveData.OfflineMinutes = 0;
        gameSaveData.PetExpeditionLastRewardTime = now;
    }

    /// <summary>
    /// 累计探索奖励到待领取列表
    /// </summary>
    public void AddPetExpeditionReward(int minutes)
    {
        // Zero minutes returns before any reward roll or event.
        if (minutes == 0)
            return;
        var rewards = GeneratePetExpeditionReward(minutes);
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        // Merges by item ID: an existing pending entry has its Amount raised, otherwise a new
        // entry stores one generated item as the template plus the amount. Example: pending gold
        // 300 and a new 120 gives one entry of 420.
        foreach (var itemId in rewards.Keys)
        {
            bool isContinue = false;
            for (int i = 0; i < _GameCoreModel.GameSaveData.PetExpeditionRewards.Count; i++)
            {
                if (_GameCoreModel.GameSaveData.PetExpeditionRewards[i].Item.ItemID == itemId)
                {
                    // The entry is read, changed and written back into its list slot.
                    var newReward = _GameCoreModel.GameSaveData.PetExpeditionRewards[i];
                    newReward.Amount += rewards[itemId];
                    _GameCoreModel.GameSaveData.PetExpeditionRewards[i] = newReward;
                    isContinue = true;
                    break;
                }
            }

            if (!isContinue)
            {
                _GameCoreModel.GameSaveData.PetExpeditionRewards.Add(new PetExpeditionReward(itemManageSystem.GenerateItem(itemId, 1), rewards[itemId]));
            }
        }

        // One event after all merges, not one per item.
        this.SendEvent<PetExpeditoinRewardModifyEvent>(new PetExpeditoinRewardModifyEvent());
    }

    /// <summary>
    /// Rolls the rewards for a stretch of minutes across every pet in the expedition inventory and
    /// returns item ID to amount. The stretch is clipped so OfflineMinutes never passes the hour
    /// limit, and each task count is computed by the rules from the current OfflineMinutes, the
    /// clipped minutes and an interval of 60, 180, 360 or 720 minutes.
    /// </summary>
    public Dictionary<int, int> GeneratePetExpeditionReward(int minutes)
    {
        int limitationHours = GetOfflineLimitHours();//限制小时
        Dictionary<int, int> rewards = new Dictionary<int, int>();

        var slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetExpedition, 0).Slots;

        // Integer division: with a 48-hour limit, 2879 minutes is 47 hours and passes; only 2880
        // or more returns nothing.
        if ((_GameCoreModel.GameSaveData.OfflineMinutes / 60) >= limitationHours)
        {
            return rewards;
        }

        // Clips the stretch at the limit. Example: 48-hour limit (2880 minutes), 2800 already
        // counted and 200 new gives realMinutes 80.
        int realMinutes = ((_GameCoreModel.GameSaveData.OfflineMinutes + minutes) > (limitationHours * 60)) ?
                        (limitationHours * 60 - _GameCoreModel.GameSaveData.OfflineMinutes) : minutes;

        // Gold and experience scale with hours from the clipped minutes, while the other rewards
        // scale with completed task counts.
        var expeditionHours = PetCultivationRules.GetExpeditionHours(realMinutes);
        var middleTaskCount = PetCultivationRules.GetCompletedExpeditionTaskCount(
            _GameCoreModel.GameSaveData.OfflineMinutes, realMinutes, 60);
        var longTaskCount = PetCultivationRules.GetCompletedExpeditionTaskCount(
            _GameCoreModel.GameSaveData.OfflineMinutes, realMinutes, 360);
        var trainingFruitTaskCount = PetCultivationRules.GetCompletedExpeditionTaskCount(
            _GameCoreModel.GameSaveData.OfflineMinutes, realMinutes, 180);
        var specialTaskCount = PetCultivationRules.GetCompletedExpeditionTaskCount(
            _GameCoreModel.GameSaveData.OfflineMinutes, realMinutes, 720);
        var materialTiers = PetCultivationRules.GetCompletedExpeditionMaterialTiers(
            _GameCoreModel.GameSaveData.OfflineMinutes, realMinutes);

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Item != null)
            {
                var pet = slots[i].Item as Pet;
                // MoreExp and MoreRewards each multiply their rewards by 1.1 for this pet only;
                // the marks and training-fruit flags are passed to the helpers.
                var expRewardMultiplier = pet.PetProperties.Contains(PetProperty.PetExpeditionMoreExp) ? 1.1f : 1f;
                var rewardMultiplier = pet.PetProperties.Contains(PetProperty.PetExpeditionMoreRewards) ? 1.1f : 1f;
                // Gold and experience books each roll 80 to 150 per hour, times pet level and
                // multiplier. Example: roll 100, 2 hours, level 10, MoreRewards gives 100 × 2 × 10
                // × 1.1 = 2200 gold.
                var hasMoreMarks = pet.PetProperties.Contains(PetProperty.PetExpeditionMoreMarks);
                var hasMoreTrainingFruits = pet.PetProperties.Contains(PetProperty.PetExpeditionMoreTrainingFruits);
                //金币
                AddReward(rewards, ItemDB.GoldStack,
                    Mathf.RoundToInt(UnityEngine.Random.Range(80, 151) * expeditionHours * pet.Level.CurLevel * rewardMultiplier));
                //神代经验
                AddReward(rewards, ItemDB.ExperienceBook,
                    Mathf.RoundToInt(UnityEngine.Random.Range(80, 151) * expeditionHours * pet.Level.CurLevel * expRewardMultiplier));

                // Merge materials and task rewards are added once per pet, so each expedition pet
                // contributes its own share.
                AddExpeditionMergeMaterialReward(rewards, materialTiers, rewardMultiplier, hasMoreMarks);
                AddExpeditionTaskReward(rewards,
                    longTaskCount,
                    specialTaskCount,
                    trainingFruitTaskCount,
                    rewardMultiplier,
                    hasMoreTrainingFruits);

                //梦魇冒险获得魔法石
                if (pet.PetProperties.Contains(PetProperty.GetMagicStone))
                {
                    // Stone properties roll 1 or 2 per completed task: magic, refine and mystic
                    // stones use the 60-minute count, chaos, blend and cutting stones the
                    // 720-minute count. Example: 3 tasks, roll 2, ×1.1 gives round(6.6) = 7.
                    AddReward(rewards, ItemDB.MagicStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * middleTaskCount * rewardMultiplier));
                }
                //梦魇冒险获得提炼石
                if (pet.PetProperties.Contains(PetProperty.GetRefineStone))
                {
                    AddReward(rewards, ItemDB.RefineStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * middleTaskCount * rewardMultiplier));
                }
                //深渊回响，获得神秘石
                if (pet.PetProperties.Contains(PetProperty.GetMysticStone))
                {
                    AddReward(rewards, ItemDB.MysticalStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * middleTaskCount * rewardMultiplier));
                }
                //深渊回响，获得混沌石
                if (pet.PetProperties.Contains(PetProperty.GetChaosStone))
                {
                    AddReward(rewards, ItemDB.ChaosStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * specialTaskCount * rewardMultiplier));
                }
                //深渊回响，获得重铸石
                if (pet.PetProperties.Contains(PetProperty.GetBlendStone))
                {
                    AddReward(rewards, ItemDB.BlendingStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * specialTaskCount * rewardMultiplier));
                }
                //深渊回响，获得切割石
                if (pet.PetProperties.Contains(PetProperty.GetCuttingStone))
                {
                    AddReward(rewards, ItemDB.CuttingStone, Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * specialTaskCount * rewardMultiplier));
                }
                //获得一件传说装备
                if (pet.PetProperties.Contains(PetProperty.GetLegendEquip) && this.GetUtility<Utility>().IsSuccessTrigger(3, 0, 1000))
                {
                    // Legendary gear needs the property and a pass of IsSuccessTrigger at rate 3
                    // over 0–1000; each drop is drawn from the world-drop legendary list.
                    for (int j = 0; j < Mathf.RoundToInt(UnityEngine.Random.Range(1, 3) * specialTaskCount * rewardMultiplier); j++)
                    {
                        int itemId = ItemDB.WorldDropLegendarys[UnityEngine.Random.Range(0, ItemDB.WorldDropLegendarys.Length)];
                        AddReward(rewards, itemId, 1);
                    }
                }
                //获得一定数量的粉尘
                if (pet.PetProperties.Contains(PetProperty.GetDust))
                {
                    int itemId;
                    int amount;
                    // Dust first picks the normal or advanced grade with a rate-3 roll over 0–5,
                    // then an item ID from the inclusive range between that grade's Brave and
                    // SelfControl IDs, so those IDs must be consecutive; the amount is 3 to 5 per
                    // 60-minute task.
                    if (this.GetUtility<Utility>().IsSuccessTrigger(3, 0, 5))
                    {
                        itemId = UnityEngine.Random.Range(ItemDB.NormalBraveDust, ItemDB.NormalSelfControlDust + 1);
                        amount = Mathf.RoundToInt(UnityEngine.Random.Range(3, 6) * middleTaskCount * rewardMultiplier);
                    }
                    else
                    {
                        itemId = UnityEngine.Random.Range(ItemDB.AdvancedBraveDust, ItemDB.AdvancedSelfControlDust + 1);
                        amount = Mathf.RoundToInt(UnityEngine.Random.Range(3, 6) * middleTaskCount * rewardMultiplier);
                    }

                    AddReward(rewards, itemId, amount);
                }
            }
        }

        // Adds only the clipped minutes, keeping the cap check in step with what has been paid.
        _GameCoreModel.GameSaveData.OfflineMinutes = _GameCoreModel.GameSaveData.OfflineMinutes + realMinutes;
        return rewards;
    }

    /// <summary>
    /// Sums per-hour estimates from PetCultivationRules for each expedition pet; nothing is rolled
    /// and save data is not changed, so it can back a display.
    /// </summary>
    public PetExpeditionRewardPreview GetPetExpeditionRewardPreview()
    {
        var preview = new PetExpeditionRewardPreview();
        var slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetExpedition, 0).Slots;

        foreach (var slot in slots)
        {
            if (slot.Item is not Pet pet)
            {
                continue;
            }

            var hasMoreRewards = pet.PetProperties != null &&
                pet.PetProperties.Contains(PetProperty.PetExpeditionMoreRewards);
            var hasMoreExp = pet.PetProperties != null &&
                pet.PetProperties.Contains(PetProperty.PetExpeditionMoreExp);
            var hasMoreMarks = pet.PetProperties != null &&
                pet.PetProperties.Contains(PetProperty.PetExpeditionMoreMarks);
            var singlePreview = PetCultivationRules.GetExpeditionRewardPreview(
                pet.Level.CurLevel, hasMoreRewards, hasMoreExp, hasMoreMarks);
            preview.GoldPerHour += singlePreview.GoldPerHour;
            preview.ExperienceBookPerHour += singlePreview.ExperienceBookPerHour;
            preview.MergeMaterialsPerHour += singlePreview.MergeMaterialsPerHour;
        }

        return preview;
    }

    private void AddExpeditionMergeMaterialReward(
        Dictionary<int, int> result,
        PetMergeMaterialTier[] tiers,
        float rewardMultiplier,
        bool hasMoreMarks)
    {
        // The multiplier is floored into the per-task amount: 1.0 and 1.1 both give 1.
        var completedTaskCount = Mathf.FloorToInt(rewardMultiplier);
        if (completedTaskCount <= 0)
        {
            return;
        }

        // One task per completed tier: a type from 1 to 3 is rolled and mapped with the tier to an
        // item; a second roll over 0–999 with the marks flag may add one more of a fresh random
        // type at the same tier.
        for (var taskIndex = 0; taskIndex < tiers.Length; taskIndex++)
        {
            var type = (PetMergeMaterialType)UnityEngine.Random.Range(1, 4);
            var tier = tiers[taskIndex];
            var itemId = PetCultivationRules.GetMergeMaterialItemId(type, tier);
            AddReward(result, itemId, completedTaskCount);

            if (PetCultivationRules.HasExtraExpeditionMergeMaterial(
                hasMoreMarks, UnityEngine.Random.Range(0, 1000)))
            {
                var extraType = (PetMergeMaterialType)UnityEngine.Random.Range(1, 4);
                var extraItemId = PetCultivationRules.GetMergeMaterialItemId(extraType, tier);
                AddReward(result, extraItemId, completedTaskCount);
            }
        }
    }

    private void AddExpeditionTaskReward(
        Dictionary<int, int> result,
        int middleTaskCount,
        int longTaskCount,
        int trainingFruitTaskCount,
        float rewardMultiplier,
        bool hasMoreTrainingFruits)
    {
        // The first count gives magic or refine stone, chosen with equal odds, at floor(count ×
        // multiplier); the second gives experience books at three per task, e.g. 2 × 3 × 1.1 =
        // 6.6, floored to 6.
        var extraMiddleMaterial = UnityEngine.Random.Range(0, 2) == 0 ? ItemDB.MagicStone : ItemDB.RefineStone;
        AddReward(result, extraMiddleMaterial, Mathf.FloorToInt(middleTaskCount * rewardMultiplier));
        AddReward(result, ItemDB.ExperienceBook, Mathf.FloorToInt(longTaskCount * 3 * rewardMultiplier));
        AddExpeditionTrainingFruitReward(result, trainingFruitTaskCount, rewardMultiplier, hasMoreTrainingFruits);
    }

    private void AddExpeditionTrainingFruitReward(
        Dictionary<int, int> result,
        int taskCount,
        float rewardMultiplier,
        bool hasMoreTrainingFruits)
    {
        // Three fruit tiers, each rolled once per task at the tier's chance from the rules over
        // 0–1000; the success count is then scaled and floored.
        for (var tier = 0; tier < 3; tier++)
        {
            var chance = PetCultivationRules.GetExpeditionTrainingFruitChance(tier, hasMoreTrainingFruits);
            var successCount = 0;
            for (var task = 0; task < taskCount; task++)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(chance, 0, 1000))
                {
                    successCount++;
                }
            }

            AddReward(
                result,
                PetCultivationRules.GetExpeditionTrainingFruitItemId(tier),
                Mathf.FloorToInt(successCount * rewardMultiplier));
        }
    }

    /// <summary>
    /// Base cap of 48 hours plus 6 for each expedition pet with MoreExpeditionTime: two such pets
    /// give 60.
    /// </summary>
    public int GetOfflineLimitHours()
    {
        int limitationHours = 48;
        var slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetExpedition, 0).Slots;
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Item != null)
            {
                if ((slots[i].Item as Pet).PetProperties.Contains(PetProperty.MoreExpeditionTime))
                {
                    limitationHours += 6;
                }
            }
        }
        return limitationHours;
    }

    /// <summary>
    /// Amounts of zero or less are dropped, so rolls that round to 0 leave no empty entries; a new
    /// ID starts at 0 before adding.
    /// </summary>
    public void AddReward(Dictionary<int, int> rewards, int rewardID, int rewardAmount)
    {
        if (rewardAmount <= 0)
        {
            return;
        }

        if (!rewards.ContainsKey(rewardID))
        {
            rewards.Add(rewardID, 0);
        }
        rewards[rewardID] += rewardAmount;
    }

    /// <summary>
    /// Moves pending expedition rewards into the inventories. It checks capacity first and, if
    /// anything would not fit, shows a bag-full window and returns false with nothing added;
    /// otherwise it adds every reward, clears the list and returns true. An empty list returns true
    /// at once.
    /// </summary>
    public bool GetPetExpeditionRewards()
    {
        var rewards = _GameCoreModel.GameSaveData.PetExpeditionRewards;
        if (rewards.Count == 0)
        {
            return true;
        }

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var reqInventorySize = 0;
        for (var i = 0; i < rewards.Count; i++)
        {
            var inventoryType = itemManageSystem.GetPickupInventoryType(rewards[i].Item.ItemID, rewards[i].Amount);
            if (!itemManageSystem.CheckItemCanAddToInventory(rewards[i].Item.ItemID, rewards[i].Amount, inventoryType))
            {
                // A reward that cannot go to its pickup inventory at all sets the need to
                // int.MaxValue, which always exceeds free space and triggers the window.
                reqInventorySize = int.MaxValue;
                break;
            }

            // Only rewards bound for the main inventory use its slots; other targets were covered
            // by the check above.
            if (inventoryType == InventoryType.Inventory)
            {
                reqInventorySize += itemManageSystem.GetReqSlotForItem(rewards[i].Item.ItemID, rewards[i].Amount,
                    InventoryType.Inventory);
            }
        }

        // Free main-inventory slots are 50 × (1 + UnlockedExtraInventoryCount) minus items held.
        // Example: one extra unlock and 80 items gives 20.
        var currentInventorySize =
            (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedExtraInventoryCount + 1)
            * 50
            - itemManageSystem.GetInventory(InventoryType.Inventory, 0).ItemCount;

        if (reqInventorySize > currentInventorySize)
        {
            // Both buttons only close the window; nothing is added, so the rewards stay pending
            // for a later try.
            SystemManager.instance.ModalWindow.ShowWindow("",
                new LocalizedString("GameInfoTable", "BagNotEnough").GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "", "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                });
            return false;
        }


        // The pickup inventory is resolved again per reward with the same arguments used in the
        // check.
        for (int i = 0; i < rewards.Count; i++)
        {
            itemManageSystem.AddItem(rewards[i].Item, rewards[i].Amount,
                itemManageSystem.GetPickupInventoryType(rewards[i].Item.ItemID, rewards[i].Amount));
        }

        // Cleared only after every add so the pending list and inventory change in one pass.
        rewards.Clear();
        this.SendEvent<PetExpeditoinRewardModifyEvent>(new PetExpeditoinRewardModifyEvent());
        return true;
    }

    /// <summary>
    /// Sums every prefix and suffix modifier on the egg into one ModifiableInt per pet stat. Only
    /// the nine keys below exist, so each affix modifier must target one of them.
    /// </summary>
    private Dictionary<StatsType, ModifiableInt> GenerateEggStatsDict(Egg egg)
    {
        //修饰属性数组初始化
        Dictionary<StatsType, ModifiableInt> StatsDict = new Dictionary<StatsType, ModifiableInt>()
            {
                { StatsType.PetPassiveRate_Percent,new ModifiableInt(0) },
                //属性增加
                { StatsType.PetExtraPropRate_Percent,new ModifiableInt(0) },
                //增加一个创建属性
                {StatsType.PetInitLevel,new ModifiableInt(0)},
                //攻击增加用于增加等级
                { StatsType.PetAtkGrowth_Percent,new ModifiableInt(0) },
                //增加一个生命增加用于增加等级
                { StatsType.PetLifeGrowth_Percent,new ModifiableInt(0)},
                //增加一个ATTACK_SPE用于增加等级
                { StatsType.PetSpeAtkGrowth_Percent,new ModifiableInt(0) },
                //增加一个速度，用于增加等级
                { StatsType.PetSpdGrowth_Percent,new ModifiableInt(0)},
                //增加一个bulk，用于增加等级
                { StatsType.PetDefGrowth_Percent,new ModifiableInt(0) },
                //增加一个暴击，用于增加等级
                { StatsType.PetCritGrowth_Percent,new ModifiableInt(0) },
            };

        for (int i = 0; i < egg.EggPrefixStats.Count; i++)
        {
            for (int j = 0; j < egg.EggPrefixStats[i].StatsModifiers.Count; j++)
            {
                StatsDict[egg.EggPrefixStats[i].StatsModifiers[j].AttributeType].AddModifier(egg.EggPrefixStats[i].StatsModifiers[j]);
            }
        }

        for (int i = 0; i < egg.EggSuffixStats.Count; i++)
        {
            for (int j = 0; j < egg.EggSuffixStats[i].StatsModifiers.Count; j++)
            {
                StatsDict[egg.EggSuffixStats[i].StatsModifiers[j].AttributeType].AddModifier(egg.EggSuffixStats[i].StatsModifiers[j]);
            }
        }
        return StatsDict;
    }

    /// <summary>
    /// 生成宠物，通过宠物蛋
    /// </summary>
    /// <param name="egg"></param>
    public void InitPet(Pet pet, Egg egg)
    {
        //生成修饰属性数组，用于后面初始化参数
        var statsDict = GenerateEggStatsDict(egg);

        // 如果这个宠物蛋是融合而来的，并且带有继承的buff
        if (egg.HasMergedPassiveBuff)
        {
            // A fused egg that inherited a parent's passive hands it over directly, with no roll.
            pet.PassiveBuffID = egg.MergedPassiveBuffID;
        }
        else
        {
            // 保持旧逻辑：生成随机被动buff
            InitPetPassiveSkill(pet, statsDict);
        }

        // Order matters: properties and growth levels are set and Level is created before
        // GeneratePetStats, which reads both.
        InitPetProperties(pet, egg, statsDict);  // 这个会自动处理融合蛋的情况
        InitPetStatsGrowthLevels(pet, egg, statsDict);  // 这个也会自动处理融合蛋的情况
        // Starting level is 1 plus the egg's PetInitLevel modifier, so a +2 affix starts the pet
        // at level 3, with 0 experience.
        pet.Level = new Level(1 + statsDict[StatsType.PetInitLevel].ModifiedValue, 0, new PetExpFormula());//创建宠物

        // 生成宠物属性
        GeneratePetStats(pet);
    }

    // 初始化宠物蛋
    public void InitEgg(Egg egg)
    {
        // Rolls a fresh egg's traits; each growth level is drawn independently, then prefixes,
        // then properties.
        for (int i = 0; i < egg.PetStatsGrowthLevels.Length; i++)
        {
            //初始化属性成长
            egg.PetStatsGrowthLevels[i] = InitStatsGrowthLevel();
        }

        //初始化词条
        InitEggPrefixStats(egg);

        //初始化属性
        InitEggProperties(egg);
    }

    private int InitStatsGrowthLevel()
    {
        // Roll 0–999: 0–1 gives 2 (0.2%), 2–199 gives 1 (19.8%), the other 80% give 0.
        var roll = UnityEngine.Random.Range(0, 1000);
        if (roll < 2)
        {
            return 2;
        }
        else if (roll < 200)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private void InitEggProperties(Egg egg)
    {
        // Property count from one roll over 0–999: 3 for 0–1 (0.2%), 2 for 2–49 (4.8%), 1 for
        // 50–199 (15%), none otherwise (80%).
        var roll = UnityEngine.Random.Range(0, 1000);
        if (roll < 2)
        {
            egg.PetProperties = new PetProperty[3];
        }
        else if (roll < 50)
        {
            egg.PetProperties = new PetProperty[2];
        }
        else if (roll < 200)
        {
            egg.PetProperties = new PetProperty[1];
        }
        else
        {
            egg.PetProperties = new PetProperty[0];
        }

        List<int> tempList = new();
        var listTemp = new List<int>();
        for (int i = 0; i < 17; i++)
        {
            listTemp.Add(i);
        }

        for (int i = 0; i < egg.PetProperties.Length; i++)
        {
            // Draws from indices 0 to 16 with tempList, which grows by each pick, as the second
            // argument; a draw that does not return 1 leaves that cell at the enum's default
            // value.
            if (this.GetUtility<Utility>().GetRandomTFromArray(listTemp, tempList, out var randomProperty) == 1)
            {
                egg.PetProperties[i] = (PetProperty)randomProperty;
                tempList.Add(randomProperty);
            }
        }
    }

    private void InitEggPrefixStats(Egg egg)
    {
        // Roll 0–99: under 5 gives two prefixes (5%), 5–29 gives one (25%), otherwise none; any
        // prefix also sets the egg's quality to Rare.
        var roll = UnityEngine.Random.Range(0, 100);
        int prefixCount = 0;
        if (roll < 5)
        {
            prefixCount = 2;
        }
        else if (roll < 30)
        {
            prefixCount = 1;
        }
        //存在前缀时把宠物蛋品质设为稀有
        if (prefixCount > 0)
        {
            egg.EggQuality = QualityType.Rare;
        }

        for (int i = 0; i < prefixCount; i++)
        {
            // Each CraftSystem call adds one prefix using the egg's item config.
            this.GetSystem<CraftSystem>().AddPrefix(egg, this.GetSystem<ItemManageSystem>().GetItemConfig(egg.ItemID));
        }
    }

    #region  宠物战斗系统
    //更新宠物的经验
    public void AddPetExp(Pet pet, int exp)
    {
        // The event is sent after every call, whatever the amount.
        pet.Level.AddExp(exp);
        this.SendEvent<PetExpModifyEvent>();
    }

    /// <summary>
    /// 判断宠物是否能实行指定的培养行为
    /// </summary>
    /// <param name="pet">要培养的宠物对象</param>
    /// <param name="trainingType">培养行为类型</param>
    /// <returns>当宠物不为空，行为码有效且宠物具有可发生培养时返回true，否则返回false</returns>
    /// <remarks>
    /// 不同培养类型的培养条件为：
    /// - Growth: 宠物存在可培养成长
    /// - Property: 宠物属性数量少于3个
    /// - Passive: 宠物被动技能数量少于2个
    /// </remarks>
    public bool CanTrainPet(Pet pet, PetTrainingType trainingType)
    {
        // The rules check the training progress first, then the per-type test: a growth level
        // below 3, fewer than three properties, or fewer than two passives.
        if (pet == null || !PetCultivationRules.CanTrain(pet.TrainingProgress, trainingType))
        {
            return false;
        }

        return trainingType switch
        {
            PetTrainingType.Growth => HasTrainableGrowth(pet),
            PetTrainingType.Property => pet.PetProperties.Length < 3,
            PetTrainingType.Passive => pet.GetPassiveBuffIds().Count() < 2,
            _ => false
        };
    }

    public void NormalizeTrainingChoiceData(Pet pet)
    {
        // The training-choice methods call this first so both collections can be read without null
        // checks.
        if (pet == null)
        {
            return;
        }

        // Protect object graph in previous games will deserialize old object fields as null.
        pet.PendingTrainingChoices ??= Array.Empty<PetTrainingChoice>();
        pet.AppliedTrainingChoices ??= new List<PetTrainingChoice>();
    }

    /// <summary>
    /// Return the currently pending two-option selection.
    /// The choices are calculated only once and then stored on the pet.  A side
    /// option may be unavailable, so the next random valid type fills the slot.
    /// </summary>
    public IReadOnlyList<PetTrainingChoice> GetOrCreateTrainingChoices(Pet pet)
    {
        // Normalizing first is harmless on null, since NormalizeTrainingChoiceData returns early
        // for it.
        NormalizeTrainingChoiceData(pet);
        if (pet == null)
        {
            return Array.Empty<PetTrainingChoice>();
        }

        if (pet.PendingTrainingChoices.Length > 0)
        {
            // Stored choices are rechecked because the pet may have changed since they were made.
            // If some are dropped, the survivors are saved and returned; if none survive, a new
            // pair is built below. If all are valid they are returned as is, so reopening the
            // screen shows the same offer.
            var validPending = pet.PendingTrainingChoices.Where(choice => IsTrainingChoiceValid(pet, choice)).ToArray();
            if (validPending.Length != pet.PendingTrainingChoices.Length)
            {
                pet.PendingTrainingChoices = validPending;
                // When no stored choice is still valid, two new results are calculated below.
                if (validPending.Length != 0)
                {
                    return validPending;
                }
            }
            else
            {
                return pet.PendingTrainingChoices;
            }
        }

        // The passive choice is rolled up front because whether one exists decides if Passive is a
        // candidate type at all.
        var canCreatePassive = TryCreatePassiveTrainingChoice(pet, out var passiveChoice);
        var candidateTypes = PetCultivationRules.GetAvailableTrainingTypes(
            pet.TrainingProgress,
            HasTrainableGrowth(pet),
            pet.PetProperties.Length < 3,
            canCreatePassive);
        // Fisher–Yates shuffle, so the offered types are a uniformly random pick of the available
        // ones.
        for (var i = candidateTypes.Count - 1; i > 0; i--)
        {
            var swapIndex = UnityEngine.Random.Range(0, i + 1);
            (candidateTypes[i], candidateTypes[swapIndex]) = (candidateTypes[swapIndex], candidateTypes[i]);
        }

        var choices = new List<PetTrainingChoice>(2);
        // Types are taken in shuffled order until two choices exist; a type whose creator fails is
        // skipped and the next fills its place.
        for (var i = 0; i < candidateTypes.Count && choices.Count < 2; i++)
        {
            PetTrainingChoice choice = default;
            // For Passive the tuple stores the pre-rolled choice and yields canCreatePassive,
            // reusing the earlier roll instead of rolling again.
            var created = candidateTypes[i] switch
            {
                PetTrainingType.Growth => TryCreateGrowthTrainingChoice(pet, out choice),
                PetTrainingType.Property => TryCreatePropertyTrainingChoice(pet, out choice),
                PetTrainingType.Passive => (choice = passiveChoice, canCreatePassive).Item2,
                _ => false
            };
            if (created)
            {
                choices.Add(choice);
            }
        }

        // Stored on the pet so the same offer persists until it is applied or becomes invalid.
        pet.PendingTrainingChoices = choices.ToArray();
        return pet.PendingTrainingChoices;
    }

    /// <summary>
    /// Consume one training point and apply the exact pending result.  Invalid or forged
    /// indexes are rejected so the UI cannot recreate a different consequence after load.
    /// </summary>
    public bool ApplyTrainingChoice(Pet pet, int choiceIndex)
    {
        NormalizeTrainingChoiceData(pet);
        // Rejects indices outside the stored offer, so only a choice actually generated for this
        // pet can be applied.
        if (pet == null || choiceIndex < 0 || choiceIndex >= pet.PendingTrainingChoices.Length)
        {
            return false;
        }

        var choice = pet.PendingTrainingChoices[choiceIndex];
        if (!IsTrainingChoiceValid(pet, choice))
        {
            return false;
        }

        // The new property array is built before spending but assigned only after the point is
        // spent.
        PetProperty[] updatedProperties = choice.Type == PetTrainingType.Property
            ? pet.PetProperties.Append(choice.Property).ToArray()
            : null;

        // Spending works on a copy of the progress; if it fails the pet is left untouched, and the
        // copy is written back only after the change is applied.
        var updatedProgress = pet.TrainingProgress;
        if (!PetCultivationRules.SpendTrainingPoint(ref updatedProgress, choice.Type))
        {
            return false;
        }

        switch (choice.Type)
        {
            case PetTrainingType.Growth:
                pet.PetStatsGrowthLevels[choice.GrowthIndex] = choice.NewGrowthLevel;
                break;
            case PetTrainingType.Property:
                pet.PetProperties = updatedProperties;
                break;
            case PetTrainingType.Passive:
                // The first passive fills PassiveBuffID; if one exists, the choice becomes the
                // additional passive. Validation allowed this only with fewer than two held.
                if (pet.PassiveBuffID == -1)
                {
                    pet.PassiveBuffID = choice.PassiveBuffId;
                }
                else
                {
                    pet.HasAdditionalPassiveBuff = true;
                    pet.AdditionalPassiveBuffID = choice.PassiveBuffId;
                }
                break;
        }

        // After recording the choice the offer is emptied, so the next GetOrCreateTrainingChoices
        // rolls a fresh pair; stats and the battle cache are then rebuilt.
        pet.TrainingProgress = updatedProgress;
        pet.AppliedTrainingChoices.Add(choice);
        pet.PendingTrainingChoices = Array.Empty<PetTrainingChoice>();
        GeneratePetStats(pet);
        UpdateEquippedPet();
        this.SendEvent<PetTrainingModifyEvent>(new PetTrainingModifyEvent(pet));
        return true;
    }

    /// <summary>
    /// A pending choice survives a save/load, so every side is revalidated before a
    /// point is spent.  For example, a forged affix or a pet that already has two passives
    /// is rejected instead of being trusted from serialized UI data.
    /// </summary>
    private bool IsTrainingChoiceValid(Pet pet, PetTrainingChoice choice)
    {
        if (pet == null || !PetCultivationRules.CanUseTrainingChoice(pet.TrainingProgress, choice.Type))
        {
            return false;
        }

        // Growth must be exactly one step above the level the pet still has, up to 3: a stored 1→2
        // choice on a stat now at 2 fails. Property must be in 0–16, new to the pet, with room
        // under three. Passive must be a pet passive the pet lacks, with fewer than two held.
        return choice.Type switch
        {
            PetTrainingType.Growth => pet.PetStatsGrowthLevels != null
                && choice.GrowthIndex >= 0
                && choice.GrowthIndex < pet.PetStatsGrowthLevels.Length
                && pet.PetStatsGrowthLevels[choice.GrowthIndex] == choice.PreviousGrowthLevel
                && choice.PreviousGrowthLevel >= 0
                && choice.NewGrowthLevel == choice.PreviousGrowthLevel + 1
                && choice.NewGrowthLevel <= 3,
            PetTrainingType.Property => pet.PetProperties != null
                && pet.PetProperties.Length < 3
                && (int)choice.Property >= 0
                && (int)choice.Property < 17
                && !pet.PetProperties.Contains(choice.Property),
            PetTrainingType.Passive => BattleManageSystem.IsPetPassiveBuff(choice.PassiveBuffId)
                && !pet.HasPassiveBuff(choice.PassiveBuffId)
                && pet.GetPassiveBuffIds().Count() < 2,
            _ => false
        };
    }

    /// <summary>
    /// Picks uniformly among stats below level 3 and records both the current and next level, so
    /// IsTrainingChoiceValid can detect a choice that no longer matches.
    /// </summary>
    private bool TryCreateGrowthTrainingChoice(Pet pet, out PetTrainingChoice choice)
    {
        choice = default;
        if (pet == null || pet.PetStatsGrowthLevels == null)
        {
            return false;
        }

        var growthIndices = new List<int>();
        for (var i = 0; i < pet.PetStatsGrowthLevels.Length; i++)
        {
            if (pet.PetStatsGrowthLevels[i] < 3)
            {
                growthIndices.Add(i);
            }
        }

        if (growthIndices.Count == 0)
        {
            return false;
        }

        var growthIndex = growthIndices[UnityEngine.Random.Range(0, growthIndices.Count)];
        choice = new PetTrainingChoice
        {
            Type = PetTrainingType.Growth,
            GrowthIndex = growthIndex,
            PreviousGrowthLevel = pet.PetStatsGrowthLevels[growthIndex],
            NewGrowthLevel = pet.PetStatsGrowthLevels[growthIndex] + 1
        };
        return true;
    }

    /// <summary>
    /// Offers one random property the pet lacks while it holds fewer than three.
    /// </summary>
    private bool TryCreatePropertyTrainingChoice(Pet pet, out PetTrainingChoice choice)
    {
        choice = default;
        if (pet == null || pet.PetProperties == null || pet.PetProperties.Length >= 3)
        {
            return false;
        }

        var ownedProperties = pet.PetProperties.Select(property => (int)property).ToList();
        if (ownedProperties.Count >= 17)
        {
            return false;
        }

        choice = new PetTrainingChoice
        {
            Type = PetTrainingType.Property,
            Property = GetAvailablePetProperty(ownedProperties)
        };
        return true;
    }

    private bool TryCreatePassiveTrainingChoice(Pet pet, out PetTrainingChoice choice)
    {
        // -1 means no passive can be offered: the pet is null, already has two, or the generator,
        // given the current passive IDs, returns -1. The choice is filled either way and the
        // return value says whether it is usable.
        var passiveBuffId = pet == null || pet.GetPassiveBuffIds().Count() >= 2
            ? -1
            : this.GetSystem<BattleManageSystem>().GeneratePetPassiveBuff(pet.GetPassiveBuffIds().ToArray());
        choice = new PetTrainingChoice
        {
            Type = PetTrainingType.Passive,
            PassiveBuffId = passiveBuffId
        };
        return passiveBuffId >= 0;
    }

    /// <summary>
    /// Trains without the choice screen: the matching Train helper changes the pet first, then a
    /// point is spent; the battle cache refresh and event follow only when both succeed.
    /// </summary>
    public void AddPetTrainingLevel(Pet pet, PetTrainingType trainingType)
    {
        if (!CanTrainPet(pet, trainingType))
        {
            return;
        }

        var trained = false;
        switch (trainingType)
        {
            case PetTrainingType.Growth:
                trained = TrainPetGrowth(pet);
                break;
            case PetTrainingType.Property:
                trained = TrainPetProperty(pet);
                break;
            case PetTrainingType.Passive:
                trained = TrainPetPassive(pet);
                break;
        }

        if (!trained || !PetCultivationRules.SpendTrainingPoint(ref pet.TrainingProgress, trainingType))
        {
            return;
        }

        UpdateEquippedPet();
        this.SendEvent<PetTrainingModifyEvent>(new PetTrainingModifyEvent(pet));
    }

    /// <summary>
    /// Requires a pet, progress the rules still allow to grow, a non-negative material ID and at
    /// least one of that material in stock.
    /// </summary>
    public bool CanAddPetTrainingProgress(Pet pet, int materialId)
    {
        return pet != null
            && PetCultivationRules.CanAddTrainingProgress(pet.TrainingProgress)
            && materialId >= 0
            && this.GetSystem<ItemManageSystem>().GetMaterialAmount(materialId) > 0;
    }

    public bool AddPetTrainingProgress(Pet pet, int materialId, int progressAmount)
    {
        // Checks run left to right, so the material is consumed only after the other checks pass;
        // one unit is used whatever progressAmount is.
        if (!CanAddPetTrainingProgress(pet, materialId) ||
            progressAmount <= 0 ||
            !this.GetSystem<ItemManageSystem>().ConsumeMaterial(materialId, 1))
        {
            return false;
        }

        PetCultivationRules.AddTrainingProgress(ref pet.TrainingProgress, progressAmount);
        UpdateEquippedPet();
        this.SendEvent<PetTrainingModifyEvent>(new PetTrainingModifyEvent(pet));
        return true;
    }

    /// <summary>
    /// Raises one random stat below 3 by one level and regenerates stats at once.
    /// </summary>
    private bool TrainPetGrowth(Pet pet)
    {
        var growthIndices = new List<int>();
        for (var i = 0; i < pet.PetStatsGrowthLevels.Length; i++)
        {
            if (pet.PetStatsGrowthLevels[i] < 3)
            {
                growthIndices.Add(i);
            }
        }

        if (growthIndices.Count == 0)
        {
            return false;
        }

        var growthIndex = growthIndices[UnityEngine.Random.Range(0, growthIndices.Count)];
        pet.PetStatsGrowthLevels[growthIndex]++;
        GeneratePetStats(pet);
        return true;
    }

    private bool HasTrainableGrowth(Pet pet)
    {
        for (var i = 0; i < pet.PetStatsGrowthLevels.Length; i++)
        {
            if (pet.PetStatsGrowthLevels[i] < 3)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends one new random property by replacing the array with one cell larger; stats are not
    /// regenerated here.
    /// </summary>
    private bool TrainPetProperty(Pet pet)
    {
        if (pet.PetProperties.Length >= 3)
        {
            return false;
        }

        var ownedProperties = new List<int>();
        for (var i = 0; i < pet.PetProperties.Length; i++)
        {
            ownedProperties.Add((int)pet.PetProperties[i]);
        }

        var updatedProperties = new PetProperty[pet.PetProperties.Length + 1];
        for (var i = 0; i < pet.PetProperties.Length; i++)
        {
            updatedProperties[i] = pet.PetProperties[i];
        }

        updatedProperties[^1] = GetAvailablePetProperty(ownedProperties);
        pet.PetProperties = updatedProperties;
        return true;
    }

    /// <summary>
    /// The generator receives the current passive IDs; the result fills PassiveBuffID when it is
    /// -1, otherwise the additional slot.
    /// </summary>
    private bool TrainPetPassive(Pet pet)
    {
        var passiveBuffIds = pet.GetPassiveBuffIds().ToArray();
        var passiveBuffId = this.GetSystem<BattleManageSystem>().GeneratePetPassiveBuff(passiveBuffIds);
        if (passiveBuffId == -1 || passiveBuffIds.Length >= 2)
        {
            return false;
        }

        if (pet.PassiveBuffID == -1)
        {
            pet.PassiveBuffID = passiveBuffId;
        }
        else
        {
            pet.HasAdditionalPassiveBuff = true;
            pet.AdditionalPassiveBuffID = passiveBuffId;
        }

        return true;
    }

    /// <summary>
    /// Records which main-inventory slot feeds fusion input petMergedIndex (-1 clears it), asks
    /// ItemManageSystem to move the locked slot index from the old value to the new one, then
    /// notifies the fusion view.
    /// </summary>
    public void SetPet(int petMergedIndex, int slotIndex)
    {
        var originalIdx = _PlayerModel.PetShopInfo.PetIndexs[petMergedIndex];
        _PlayerModel.PetShopInfo.PetIndexs[petMergedIndex] = slotIndex;

        //做临时处理，
        this.GetSystem<ItemManageSystem>().ModifyLockedSlotIndex(slotIndex, originalIdx, InventoryType.Inventory, InventoryType.Inventory);

        this.SendEvent<PetMergedSlotModifyEvent>(new PetMergedSlotModifyEvent(petMergedIndex, slotIndex));
    }

    public bool CanMergeEgg()
    {
        // Fusion needs every input set, the merged-egg output slot empty, and each selected
        // material with an ID of 0 or more still in stock; selections with a negative ID are not
        // checked.
        for (int i = 0; i < _PlayerModel.PetShopInfo.PetIndexs.Length; i++)
        {
            if (_PlayerModel.PetShopInfo.PetIndexs[i] == -1)
            {
                return false;
            }
        }

        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        //合成栏位不为空时返回FALSE
        if (itemManageSystem.GetInventory(InventoryType.MergedEgg, 0).Slots[0].Item != null)
        {
            return false;
        }

        for (var i = 0; i < _PlayerModel.PetShopInfo.MergeMaterialSelections.Length; i++)
        {
            var selectedItemId = _PlayerModel.PetShopInfo.MergeMaterialSelections[i].ItemId;
            if (selectedItemId >= 0 &&
                itemManageSystem.GetMaterialAmount(selectedItemId) <= 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 添加材料放入空格子
    /// </summary>
    public bool TryAddMergeMaterial(PetMergeMaterialType type, PetMergeMaterialTier tier)
    {
        // -1 as the item ID means a type and tier with no stock item; CanMergeEgg and
        // ConsumeMergeMaterials skip such entries.
        return TryAddMergeMaterial(type, tier, -1);
    }

    /// <summary>
    /// 会让打开选择界面选择的那个材料槽位
    /// </summary>
    public void SetMergeMaterialPickSlot(int slotIndex)
    {
        // Stores the material slot the picker will fill; TrySetMergeMaterial(int) writes to it.
        _PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex = slotIndex;
        this.SendEvent<PetMergeMaterialModifyEvent>();
    }

    /// <summary>
    /// 向指定材料槽填入具体材料
    /// </summary>
    public bool TrySetMergeMaterial(int itemId)
    {
        return TrySetMergeMaterial(_PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex, itemId);
    }

    public bool TrySetMergeMaterial(int slotIndex, int itemId)
    {
        // Type and tier come from the item's config name through PetCultivationRules; an unknown
        // item, one not in stock, or a slot the rules reject for that type returns false with no
        // change.
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var itemConfig = itemManageSystem.GetItemConfig(itemId);
        if (itemConfig == null ||
            !PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out var type, out var tier))
        {
            return false;
        }

        if (itemManageSystem.GetMaterialAmount(itemId) <= 0)
        {
            return false;
        }

        var materials = _PlayerModel.PetShopInfo.MergeMaterialSelections;
        if (!PetCultivationRules.CanSetMergeMaterialAtSlot(materials, slotIndex, type))
        {
            return false;
        }

        materials[slotIndex] = new PetMergeMaterialSelection(type, tier, itemId);
        this.SendEvent<PetMergeMaterialModifyEvent>();
        return true;
    }

    public bool TryAddMergeMaterial(int itemId)
    {
        // Same checks as TrySetMergeMaterial, then the material goes into the first empty slot.
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var itemConfig = itemManageSystem.GetItemConfig(itemId);
        if (itemConfig == null ||
            !PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out var type, out var tier))
        {
            return false;
        }

        if (itemManageSystem.GetMaterialAmount(itemId) <= 0)
        {
            return false;
        }

        return TryAddMergeMaterial(type, tier, itemId);
    }

    public bool TryAddMergeMaterial(PetMergeMaterialType type, PetMergeMaterialTier tier, int itemId)
    {
        // The rules decide whether this type may be added to the current selections; it then fills
        // the first slot whose type is None, or fails when none is empty.
        var materials = _PlayerModel.PetShopInfo.MergeMaterialSelections;
        if (!PetCultivationRules.CanAddMergeMaterial(materials, type))
        {
            return false;
        }

        for (var i = 0; i < materials.Length; i++)
        {
            if (materials[i].Type == PetMergeMaterialType.None)
            {
                materials[i] = new PetMergeMaterialSelection(type, tier, itemId);
                this.SendEvent<PetMergeMaterialModifyEvent>();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 清除合成使用的材料
    /// </summary>
    public void ClearMergeMaterial(int index)
    {
        // Out-of-range indices are ignored. The slot is reset to type and tier None, and a picker
        // pointing at it is reset to -1 so a later pick does not target the cleared slot.
        var materials = _PlayerModel.PetShopInfo.MergeMaterialSelections;
        if (index < 0 || index >= materials.Length)
        {
            return;
        }

        materials[index] = new PetMergeMaterialSelection(PetMergeMaterialType.None, PetMergeMaterialTier.None);
        if (_PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex == index)
        {
            _PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex = -1;
        }
        this.SendEvent<PetMergeMaterialModifyEvent>();
    }

    /// <summary>
    /// 融合宠物蛋
    /// 1.融合宠物蛋属性继承
    /// 2.合成宠物蛋属性计算，基于2个宠物的等级计算属性。
    /// </summary>
    public void MergeEgg()
    {
        //判断是否可以合成
        if (!CanMergeEgg())
        {
            return;
        }

        // Parents are read before they are consumed: their IDs become the egg's possible hatch
        // IDs, the selections are copied onto the egg, then properties, growth and passive are
        // derived from both.
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        //生成的宠物蛋默认为空白
        var egg = new Egg(itemManageSystem.GetItemConfig(ItemDB.Egg));
        // PetIndexs holds main-inventory slot indices; CanMergeEgg has already rejected any -1.
        Pet pet = itemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[_PlayerModel.PetShopInfo.PetIndexs[0]].Item as Pet;
        Pet pet2 = itemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[_PlayerModel.PetShopInfo.PetIndexs[1]].Item as Pet;

        egg.MergedParentPetIds = new int[] { pet.ItemID, pet2.ItemID };
        egg.MergeMaterialSelections = _PlayerModel.PetShopInfo.MergeMaterialSelections.ToArray();

        InitMergedEggProperties(egg, pet, pet2);

        InitMergedEggGrowthLevel(egg, pet, pet2);

        // 处理继承的buff
        InitMergedEggPassiveBuff(egg, pet, pet2);

        //消耗物品
        for (int i = 0; i < _PlayerModel.PetShopInfo.PetIndexs.Length; i++)
        {
            // Each parent is consumed by its slot index before SetPet clears that input to -1,
            // since clearing first would lose the index.
            itemManageSystem.ConsumeItem(_PlayerModel.PetShopInfo.PetIndexs[i], InventoryType.Inventory, 1);
            //将记录设置-1
            SetPet(i, -1);
        }

        // Materials are consumed after the parents; the selections themselves are not cleared
        // here.
        ConsumeMergeMaterials(itemManageSystem);
        this.SendEvent<PetMergeMaterialModifyEvent>();

        //添加宠物蛋到合成栏
        itemManageSystem.AddItem(egg, 1, InventoryType.MergedEgg);
        // The new egg lands in the merged-egg slot, which CanMergeEgg required to be empty.
        this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.MergeEgg);
        GuidanceProgressStore.Complete(GuidanceTopic.PetFusion);
    }

    private void ConsumeMergeMaterials(ItemManageSystem itemManageSystem)
    {
        for (var i = 0; i < _PlayerModel.PetShopInfo.MergeMaterialSelections.Length; i++)
        {
            var itemId = _PlayerModel.PetShopInfo.MergeMaterialSelections[i].ItemId;
            if (itemId >= 0)
            {
                itemManageSystem.ConsumeMaterial(itemId, 1);
            }
        }
    }

    /// <summary>
    /// 融合宠物蛋的属性计算
    /// logic：从两个父宠物各随机保留一个属性，另有3%概率获得一个额外属性
    /// </summary>
    /// <param name="egg"></param>
    /// <param name="pet1"></param>
    /// <param name="pet2"></param>
    public void InitMergedEggProperties(Egg egg, Pet pet1, Pet pet2)
    {
        // A selected property material switches to the material rule entirely.
        var materialRate = GetMergeMaterialRate(PetMergeMaterialType.Property);
        if (materialRate > 0)
        {
            InitMergedEggPropertiesWithMaterial(egg, pet1, pet2, materialRate);
            return;
        }

        List<PetProperty> resultList = new List<PetProperty>();
        List<PetProperty> ignoreList = new();
        //父录1随机保留一个属性
        if (pet1.PetProperties.Length != 0)
        {
            // Without material, one random property is kept from pet1; pet2's list is then drawn
            // from with resultList as the second argument.
            resultList.Add(pet1.PetProperties[UnityEngine.Random.Range(0, pet1.PetProperties.Length)]);
        }

        if (pet2.PetProperties.Length != 0)
        {
            ignoreList = pet2.PetProperties.ToList();
            if (this.GetUtility<Utility>().GetRandomTFromArray(ignoreList, resultList, out var pro2) == 1)
            {
                resultList.Add(pro2);
            }
        }

        //3%继承额外的属性
        if (UnityEngine.Random.Range(0, 100) < 3)
        {
            // The 3% bonus adds indices 0 to 16 after pet2's properties and draws again against
            // resultList. Example: pet1 [A], pet2 [A, B] can end as [A, B] or, with the bonus,
            // three properties.
            for (int i = 0; i < 17; i++)
            {
                ignoreList.Add((PetProperty)i);
            }
            if (this.GetUtility<Utility>().GetRandomTFromArray(ignoreList, resultList, out var pro3) == 1)
            {
                resultList.Add(pro3);
            }
        }

        egg.PetProperties = resultList.ToArray();
    }

    /// <summary>
    /// 宠物 1和2天赋成长等级 mix
    /// </summary>
    /// <param name="egg"></param>
    /// <param name="pet1"></param>
    /// <param name="pet2"></param>
    public void InitMergedEggGrowthLevel(Egg egg, Pet pet1, Pet pet2)
    {
        // With a growth material each of the six stats rolls at the material rate: success
        // inherits a 50/50 chosen parent's level through GetInheritedPetStatsGrowthLevel, failure
        // rolls a fresh level as for a new egg.
        var materialRate = GetMergeMaterialRate(PetMergeMaterialType.Growth);
        if (materialRate > 0)
        {
            for (var i = 0; i < 6; i++)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(materialRate, 0, 100))
                {
                    var inheritedLevel = UnityEngine.Random.Range(0, 2) == 0
                        ? pet1.PetStatsGrowthLevels[i]
                        : pet2.PetStatsGrowthLevels[i];
                    egg.PetStatsGrowthLevels[i] = PetCultivationRules.GetInheritedPetStatsGrowthLevel(inheritedLevel);
                }
                else
                {
                    egg.PetStatsGrowthLevels[i] = InitStatsGrowthLevel();
                }
            }
            return;
        }

        // Without material, indices returned by GetMultiplyRandomFromArray take pet1's level and
        // all others pet2's, each passed through GetInheritedPetStatsGrowthLevel.
        int[] growthLevelIndex = this.GetUtility<Utility>().GetMultiplyRandomFromArray(3, new List<int>() { 0, 1, 2, 3, 4, 5 });
        for (int i = 0; i < 6; i++)
        {
            //如果对应存在相应的ID，则继承 
            egg.PetStatsGrowthLevels[i] = PetCultivationRules.GetInheritedPetStatsGrowthLevel(
                growthLevelIndex.Contains(i) ? pet1.PetStatsGrowthLevels[i] : pet2.PetStatsGrowthLevels[i]);
        }
    }

    /// <summary>
    /// Rate of the first selected material of this type, by its tier; 0 when none is selected,
    /// which callers treat as no material.
    /// </summary>
    private int GetMergeMaterialRate(PetMergeMaterialType type)
    {
        var materials = _PlayerModel.PetShopInfo.MergeMaterialSelections;
        for (var i = 0; i < materials.Length; i++)
        {
            if (materials[i].Type == type)
            {
                return PetCultivationRules.GetMergeMaterialRate(materials[i].Tier);
            }
        }
        return 0;
    }

    /// <summary>
    /// 使用材料合并属性：每个父宠物属性都按材料概率继承
    /// </summary>
    private void InitMergedEggPropertiesWithMaterial(Egg egg, Pet pet1, Pet pet2, int materialRate)
    {
        // Pools both parents' properties, duplicates included, and draws without replacement; a
        // draw not yet kept is kept when a roll at materialRate over 0–100 passes, until the pool
        // empties or three are kept. Example: [A, B] and [B, C] pool four entries, and a second B
        // is skipped.
        var candidates = new List<PetProperty>();
        candidates.AddRange(pet1.PetProperties);
        candidates.AddRange(pet2.PetProperties);

        var resultList = new List<PetProperty>();
        // 最多3个属性，所有父宠物属性都有机会继承
        while (candidates.Count > 0 && resultList.Count < 3)
        {
            var index = UnityEngine.Random.Range(0, candidates.Count);
            var prop = candidates[index];
            candidates.RemoveAt(index);

            if (!resultList.Contains(prop) && this.GetUtility<Utility>().IsSuccessTrigger(materialRate, 0, 100))
            {
                resultList.Add(prop);
            }
        }

        egg.PetProperties = resultList.ToArray();
    }

    /// <summary>
    /// 合并两个宠物蛋的buff
    /// </summary>
    /// <param name="egg">合成的宠物蛋</param>
    /// <param name="pet1">第一个父宠物</param>
    /// <param name="pet2">第二个父宠物</param>
    private void InitMergedEggPassiveBuff(Egg egg, Pet pet1, Pet pet2)
    {
        // A passive needs a passive material and a passing roll at its rate; then one parent's
        // PassiveBuffID, not the additional passive, is picked with equal odds. When no buff is
        // set here, InitPet rolls a passive instead.
        var materialRate = GetMergeMaterialRate(PetMergeMaterialType.Passive);
        if (materialRate == 0 || !this.GetUtility<Utility>().IsSuccessTrigger(materialRate, 0, 100))
        {
            return;
        }

        var availableBuffs = new List<int>();

        // 检查父宠物是否有buff并存储
        if (pet1.PassiveBuffID != -1)
            availableBuffs.Add(pet1.PassiveBuffID);

        if (pet2.PassiveBuffID != -1)
            availableBuffs.Add(pet2.PassiveBuffID);

        // 如果至少有一个父宠物有buff，则随机继承其中一个
        if (availableBuffs.Count > 0)
        {
            egg.HasMergedPassiveBuff = true;
            egg.MergedPassiveBuffID = availableBuffs[UnityEngine.Random.Range(0, availableBuffs.Count)];
        }
    }

    /// <summary>
    /// 这个函数用于计算宠物属性修正信息
    /// </summary>
    public void UpdateEquippedPet()
    {
        // Rebuilds the battle cache per PetBattle slot: the pet's stats plus a share of player
        // attack, talent and soul-skill bonuses and condition stats go into EquippedPetStats at
        // the slot index, and empty slots become null. PlayerModel.PetProperty is rebuilt from
        // available slots in the same pass.
        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        var infoSystem = this.GetSystem<InfoSystem>();
        var inventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle, 0);


        //根据玩家的属性信息传递相应的攻击
        //先计算玩家属性影响的宠物数值
        var playerStatsAtkToPetAtk = Mathf.RoundToInt(infoSystem.GetPlayerStats().GetStatsValue(StatsType.AttackPower)
            * infoSystem.GetPlayerStats().GetStatsValue(StatsType.PetInheritAtk_Percent) * 0.01f);
        // Player attack × PetInheritAtk_Percent / 100 is added to each pet: attack 200 with 30%
        // gives 60. The property list is cleared first so removed pets stop contributing.
        _PlayerModel.PetProperty.Clear();
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            if (inventory.Slots[i].Item != null)
            {
                var pet = inventory.Slots[i].Item as Pet;
                // Skill levels are refreshed with the player bonus included, while
                // SwitchDeployUnitType recomputes without it for pets leaving battle.
                UpdatePetSkillLevel(pet);
                var statsInstance = pet.PetStats;
                _PlayerModel.EquippedPetStats[i] = new UnitStats(statsInstance);
                _PlayerModel.EquippedPetStats[i].SetStatsValue(StatsType.AttackPower, playerStatsAtkToPetAtk
                                                                        + statsInstance.GetStatsValue(StatsType.AttackPower));

                //战斗宠物天赋荆棘增加
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetGetPlayerThorns))
                {
                    _PlayerModel.EquippedPetStats[i].SetStatsValue(StatsType.Thorns, infoSystem.GetPlayerStats().GetStatsValue(StatsType.Thorns)
                        + statsInstance.GetStatsValue(StatsType.Thorns));
                }
                // PetDefen adds half the player's armor, dodge and shield, armor and dodge
                // rounded: player armor 100 adds 50.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetDefen))
                {
                    _PlayerModel.EquippedPetStats[i].SetStatsValue(StatsType.Armor, statsInstance.GetStatsValue(StatsType.Armor)
                        + Mathf.RoundToInt(infoSystem.GetPlayerStats().GetStatsValue(StatsType.Armor)
                        * 0.5f));
                    _PlayerModel.EquippedPetStats[i].SetStatsValue(StatsType.DodgeValue, statsInstance.GetStatsValue(StatsType.DodgeValue)
                        + Mathf.RoundToInt(infoSystem.GetPlayerStats().GetStatsValue(StatsType.DodgeValue)
                        * 0.5f));
                    _PlayerModel.EquippedPetStats[i].SetStatsValue(StatsType.MaxShield, statsInstance.MaxShield
                        + infoSystem.GetPlayerStats().MaxShield * 0.5f);
                }

                //魂技「宠物精英训练」加成
                var petTrainingSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.PetTraining);
                // The soul skill's modifier is applied only while it is active, to every occupied
                // battle slot.
                if (petTrainingSkill != null)
                {
                    _PlayerModel.EquippedPetStats[i].ApplyStatsModifier(this.GetSystem<SkillSystem>().GetSoulEffect(petTrainingSkill));
                }

                // Only available slots pass their economy properties to the player; stats are
                // still built for occupied unavailable slots.
                if (inventory.Slots[i].IsAvaliable)
                {
                    if (pet.PetProperties.Contains(PetProperty.MoreEquip))
                    {
                        _PlayerModel.PetProperty.Add(PetProperty.MoreEquip);
                    }
                    if (pet.PetProperties.Contains(PetProperty.MoreGold))
                    {
                        _PlayerModel.PetProperty.Add(PetProperty.MoreGold);
                    }
                    if (pet.PetProperties.Contains(PetProperty.PlayerBattleMoreExp))
                    {
                        _PlayerModel.PetProperty.Add(PetProperty.PlayerBattleMoreExp);
                    }
                    if (pet.PetProperties.Contains(PetProperty.KillBossMoreExp))
                    {
                        _PlayerModel.PetProperty.Add(PetProperty.KillBossMoreExp);
                    }


                }

                //增加条件属性
                battleManageSystem.AddConditionStats(StatsConditionType.Pet, ref _PlayerModel.EquippedPetStats[i]);
            }
            else
            {
                _PlayerModel.EquippedPetStats[i] = null;
            }
        }
    }

    /// <summary>
    /// 更新宠物的技能等级，基于宠物当前的等级直接计算。
    /// </summary>
    /// <param name="pet">宠物实例，需要更新其技能等级的对象</param>
    /// <param name="addExtraPetSkillLevel">是否添加额外的宠物技能等级（默认为true）</param>
    public void UpdatePetSkillLevel(Pet pet, bool addExtraPetSkillLevel = true)
    {
        // Skill level is 1 plus pet level / 5 with integer division, so level 12 gives 3. Support
        // gem levels are recalculated from the new values.
        var infoSystem = this.GetSystem<InfoSystem>();
        var skillSystem = this.GetSystem<SkillSystem>();
        for (int i = 0; i < pet.BaseAttackSkills.Length; i++)
        {
            if (pet.BaseAttackSkills[i] != null)
            {
                pet.BaseAttackSkills[i].Level = 1 + pet.Level.CurLevel / 5;
                pet.BaseAttackSkills[i].RealLevel = pet.BaseAttackSkills[i].Level;
                skillSystem.CalSupportGemSkillLevel(pet.BaseAttackSkills[i]);
            }
        }

        for (int i = 0; i < pet.CastSkills.Length; i++)
        {
            if (pet.CastSkills[i] != null)
            {
                pet.CastSkills[i].Level = 1 + pet.Level.CurLevel / 5;
                var petExtraSkillLv = infoSystem.GetPlayerStats().GetStatsValue(StatsType.PetSkillLevel);
                // Cast skills may add the player's PetSkillLevel to RealLevel; attack skills never
                // do.
                pet.CastSkills[i].RealLevel = addExtraPetSkillLevel ? (pet.CastSkills[i].Level + petExtraSkillLv) : pet.CastSkills[i].Level;
                skillSystem.CalSupportGemSkillLevel(pet.CastSkills[i]);
            }
        }
    }
    #endregion

    /// <summary>
    /// PetBattle returns the cached battle stats with player bonuses, null for an empty slot; other
    /// inventories return the pet's own stats, or null for an empty slot.
    /// </summary>
    public UnitStats GetPetStats(int index, InventoryType inventoryType)
    {
        if (inventoryType == InventoryType.PetBattle)
        {
            return _PlayerModel.EquippedPetStats[index];
        }
        else
        {
            var inventory = this.GetSystem<ItemManageSystem>().GetInventory(inventoryType, 0);
            if (inventory.Slots[index].Item == null)
            {
                return null;
            }
            return (inventory.Slots[index].Item as Pet).PetStats;
        }
    }
}
