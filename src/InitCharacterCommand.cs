/*
 * Rebuilds the player's runtime state from the loaded hero save. It resets battle stats, creates
 * fresh talent trees, stats and per-session records, and hooks level-up events for the hero and
 * deployed pets. It activates saved soul skills and re-equips saved equipment and potions under
 * the saved difficulty. It then restores the story chapter and stage, recomputes skill-gem effects
 * and talent stats, and finally refreshes the shops when needed.
 */
using QFramework;
using System.Collections.Generic;

public class InitCharacterCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var talentTreeSystem = this.GetSystem<TalentTreeSystem>();
        var heroData = this.SendQuery(new HeroSaveQuery());
        this.GetModel<BattleStatsModel>().Reset();
        // Reassigned on each init; a hero level-up raises a LevelUpEvent for the player.
        heroData.HeroLevel.OnLevelUp =
            () => this.SendEvent<LevelUpEvent>(new LevelUpEvent(DeployUnitType.Player));
        playerModel.Spec = heroData.Career;
        playerModel.TalentTree = new TalentTree(talentTreeSystem.GetSelectedPresetTree());
        playerModel.LevelOneCareerTalentTree = new CareerTalentTree(heroData.LevelOneCareerTalentTree);
        playerModel.LevelTwoCareerTalentTree = new CareerTalentTree(heroData.LevelTwoCareerTalentTree);
        playerModel.PlayerStats = new PlayerStats();
        // The soul point stat starts at the points acquired in the save, while UsedSoulPoint is
        // reset to 0 below.
        playerModel.PlayerStats.SetStatsValue(StatsType.SoulPoint, heroData.AcquiredSoulPoints);

        playerModel.AutoCastSkillInstances = new Dictionary<int, AutoCastSkillEffectInstance>();
        playerModel.MainHandSkillInstance = heroData.BaseMainHandSkill;
        playerModel.OffHandSkillInstance = null;
        playerModel.ClickSkillInstance = heroData.BaseClickSkill;
        // No ticket and index -1, the same cleared state that SetMassarceTicketCommand writes.
        playerModel.MassarceModeInfo = new MassarceModeInfo(null, -1);
        playerModel.CurrentObservePet = null;
        
        playerModel.UsedSoulPoint = 0;
        playerModel.CraftInfo = new CraftInfo();

        playerModel.EquippedPetStats = new UnitStats[3];
        var gameCoreModel = this.GetModel<GameCoreModel>();
        playerModel.StarMapTree = new StarMapTree(gameCoreModel.GameSaveData.StarMap);
        playerModel.AddedConditionStats = new HashSet<StatsConditionType>();
        playerModel.DPSStatisticsManager = new DPSStatisticsManager();
        playerModel.GemsEffectDict = new Dictionary<int, Dictionary<int, StatsModifier>>();
        playerModel.PetShopInfo = new PetShopInfo(-1);
        //已解锁的灵魂技能
        for (int i = 0; i < heroData.ActiveSoulSkills.Count; i++)
        {
            this.GetSystem<SkillSystem>().ActiveSoulSkill(heroData.ActiveSoulSkills[i]);
        }

        //装备装备
        itemManageSystem.ModifyWorldDifficulty(heroData.SelectedDifficulty);
        // Each slot is cast to EquipmentSlot, so these inventories must hold EquipmentSlot
        // entries.
        for (var i = 0; i < heroData.EquippedInventory.Slots.Length; i++)
        {
            if (heroData.EquippedInventory.Slots[i].Item != null)
                itemManageSystem.EquipItem(heroData.EquippedInventory.Slots[i].Item as Equipment, (EquipmentSlot)heroData.EquippedInventory.Slots[i]);
        }
        for (var i = 0; i < heroData.PotionInventory.Slots.Length; i++)
        {
            if (heroData.PotionInventory.Slots[i].Item != null)
                itemManageSystem.EquipItem(heroData.PotionInventory.Slots[i].Item as Equipment, (EquipmentSlot)heroData.PotionInventory.Slots[i]);
        }
        // The chapter must be set before the stage: SetStoryChapterCommand resets the stage to 0,
        // which would otherwise overwrite the saved stage.
        this.SendCommand(new SetStoryChapterCommand(gameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter));
        this.SendCommand(new SetStoryStageCommand(gameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryStage));
        for (var i = 0; i < heroData.PetDeployInventory.Slots.Length; i++)
        {
            var pet = heroData.PetDeployInventory.Slots[i].Item as Pet;
            if (pet != null)
            {
                // The slot index doubles as the DeployUnitType. The per-iteration local gives each
                // closure its own slot's type rather than the shared loop variable.
                var type = (DeployUnitType)i;
                pet.Level.OnLevelUp =
                    () => this.SendEvent<LevelUpEvent>(new LevelUpEvent(type));
            }
        }
        
        // 宝石系统
        var skillSystem = this.GetSystem<SkillSystem>();
        for (int i = 0; i < heroData.SkillInventory.Slots.Length; i++)
        {
            // Soul skill stones are left out of the gem-effect calculation.
            if (heroData.SkillInventory.Slots[i].Item != null
                && (heroData.SkillInventory.Slots[i].Item as SkillStone).skill.SkillType !=
                SkillType.SoulSkill)
            {
                skillSystem.CalSkillGemsEffect((heroData.SkillInventory.Slots[i].Item as SkillStone).skill);
            }
        }

        talentTreeSystem.AddTalentStats();
        var shopInventory = itemManageSystem.GetInventory(InventoryType.Shop);
        // An empty shop starts out as needing a refresh. Otherwise the shop is refreshed only when
        // some slot holds legendary equipment, so a shop of five ordinary items is kept.
        var hasLegendaryItem = shopInventory.ItemCount == 0;
        if (!hasLegendaryItem)
        {
            foreach (var slot in shopInventory.Slots)
            {
                if (slot.Item == null)
                {
                    continue;
                }

                if (itemManageSystem.GetItemConfig(slot.Item.ItemID) is EquipmentConfigSO equipmentConfig &&
                    equipmentConfig.IsLegendary)
                {
                    hasLegendaryItem = true;
                    break;
                }
            }
        }

        if (hasLegendaryItem)
        {
            itemManageSystem.RefreshShop();
        }

        // The pet shop is refilled only when it holds no items.
        if (itemManageSystem.GetInventory(InventoryType.PetShop).ItemCount == 0)
            itemManageSystem.RefreshEggs();
    }
}
