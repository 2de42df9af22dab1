/*
 * Turns a defeated unit or an opened chest into loot. OnExecute works out how many items to drop,
 * picks each one and sends a DropItemEvent at BattleUnitPosition for every item; it never returns
 * the items. An EnemyId that matches a chest id takes its own fixed-count branch and returns
 * early, so none of the later extras apply to chests. Other units roll a cumulative table for each
 * item and then get mode-specific extras from the Gen* helpers, which read PlayerModel,
 * BattleStatsModel and the hero save themselves. GetLegendEquipIDs supplies the legendary pool
 * that GenEquipment and the boss-challenge loop draw from.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;

public class DropItemCommand : AbstractCommand
{
    /// <summary>
    /// World position carried by every DropItemEvent this command sends, so all items from one
    /// execution land at the same spot.
    /// </summary>
    public Vector3 BattleUnitPosition;
    /// <summary>
    /// Selects the base amount and the probability table. Types other than Enemy, EnhanceEnemy and
    /// Boss get a base of 0, so no table items drop for them.
    /// </summary>
    public BattleUnitType DropBattleUnitType;
    /// <summary>
    /// Level given to most generated items. It also gates gem, stone, egg, ticket and material
    /// drops and scales gold stack sizes.
    /// </summary>
    public int DropLevel;
    /// <summary>
    /// Compared with UnitDB chest ids to choose a chest branch; any other value takes the normal
    /// drop path.
    /// </summary>
    public int EnemyId;

    public DropItemCommand(Vector3 battleUnitPosition, BattleUnitType battleUnitType, int dropLevel, int enemyId = -1)
    {
        BattleUnitPosition = battleUnitPosition;
        DropBattleUnitType = battleUnitType;
        DropLevel = dropLevel;
        EnemyId = enemyId;
    }

    protected override void OnExecute()
    {
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        var playerModel = this.GetModel<PlayerModel>();
        // Hero save data is read once here for the chest, egg and boss rules below; the helpers
        // query it again on their own.
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        //*********掉落数量***********/
        int BaseDropAmount = 0;
        // Amounts are in hundredths of an item: 10 is a chance of one item, and 305 is three items
        // plus a 5-in-100 chance of a fourth.
        if (DropBattleUnitType == BattleUnitType.Enemy) BaseDropAmount = 10;
        else if (DropBattleUnitType == BattleUnitType.EnhanceEnemy) BaseDropAmount = 150;
        else if (DropBattleUnitType == BattleUnitType.Boss) BaseDropAmount = 305;
        // Scaled by the ItemDropAmount percent stat and floored. For example, an Enemy with a stat
        // of 50 gives floor(10 * 1.5) = 15.
        BaseDropAmount = Mathf.FloorToInt(BaseDropAmount * (1 + playerModel.PlayerStats.GetStatsValue(StatsType.ItemDropAmount_Percent) * 0.01f));
        int dropItemAmount = BaseDropAmount / 100;
        int remain = BaseDropAmount % 100;//余数部分，用于百分位制中最后两位，以概率形式需要增加一个掉落数量
        // Random.Range(0, 100) yields 0–99, so a remainder of 15 passes on 15 of the 100 values;
        // the 15 above becomes no guaranteed item plus a 15% chance of one.
        if (Random.Range(0, 100) < remain)
        {
            dropItemAmount++;
        }

        //1.点击宝箱路径
        if (EnemyId == UnitDB.GoldChestson)
        {
            // Chests ignore the amount computed above; Random.Range's upper bound is exclusive, so
            // this gives 10–14 gold stacks.
            dropItemAmount = Random.Range(10, 15);
            for (int i = 0; i < dropItemAmount; i++)
            {
                // Each stack holds 1 to DropLevel * 2 - 1 gold, drawn separately for each stack.
                int amount = Random.Range(1, DropLevel * 2);
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.GoldStack, amount, DropLevel)));
            }
            // Returning here skips the normal table, the boss-challenge loot and every extra drop
            // helper.
            return;
        }
        //2.装备宝箱
        if (EnemyId == UnitDB.EquipChestson)
        {
            // 7–10 equipment pieces, each from GenEquipment.
            dropItemAmount = Random.Range(7, 11);
            // Records whether a legendary has appeared, so that the last piece can be forced to
            // one.
            bool containsLegend = false;
            for (int i = 0; i < dropItemAmount; i++)
            {
                var equip = GenEquipment();

                // With the TorChestLegend effect on Torture difficulty the chest ends with at
                // least one legendary. Quality is checked before any replacement, so a legendary
                // last piece counts and is kept.
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TorChestLegend) && heroSaveData.SelectedDifficulty == Difficulty.Torture)
                {
                    if ((equip as IHasQuality).GetQuality() == QualityType.Legend)
                    {
                        containsLegend = true;
                    }
                    if (i == dropItemAmount - 1 && !containsLegend)
                    {
                        // Only the final piece is swapped, for a random world-drop legendary, and
                        // only when no piece so far was legendary; for example, 8 pieces with none
                        // legendary turns the eighth into one.
                        equip = itemManageSystem.GenerateItem(ItemDB.WorldDropLegendarys[Random.Range(0, ItemDB.WorldDropLegendarys.Length)], 1, DropLevel);
                    }
                    
                }
                this.SendEvent(new DropItemEvent(BattleUnitPosition, equip));
            }
            return;
        }
        //3.石化桶
        if (EnemyId == UnitDB.StoneChestson)
        {
            // 5–8 items. Each is either an ascension stone or a GenStone roll.
            dropItemAmount = Random.Range(5, 9);
            for (int i = 0; i < dropItemAmount; i++)
            {
                Item item;
                //【地狱模式宝箱选项 增加升阶之石几率】
                if (heroSaveData.SelectedDifficulty == Difficulty.Torture && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TorChestAscensionStone) && this.GetUtility<Utility>().IsSuccessTrigger(3, 0, 100000))
                {
                    // IsSuccessTrigger is evaluated last, only when the difficulty and the effect
                    // already match; a hit gives a level-1 ascension stone instead of a GenStone
                    // roll.
                    item = itemManageSystem.GenerateItem(ItemDB.AscensionStone, 1, dropLv: 1);
                }
                else
                {
                    item = GenStone();
                }
                this.SendEvent(new DropItemEvent(BattleUnitPosition, item));
            }
            return;
        }
        //掉落概率
        int[] normalProbablity = new int[] { 15, 3, 10, 2 };
        // Each table lists per-item percent weights for equipment, gem, stone and egg, in that
        // order; whatever remains of 0–99 becomes gold.
        int[] eliteProbablity = new int[] { 52, 3, 13, 2 };
        int[] bossProbablity = new int[] { 65, 4, 15, 2 };
        // The switch turns the weights into cumulative upper bounds. Enemy gives 15, 18, 28, 30,
        // so a roll of 20 lands in the stone band; an unlisted unit type leaves all four at 0.
        int equipProbablity = 0;
        int gemProbablity = 0;
        int stoneProbablity = 0;
        int eggProbablity = 0;
        switch (DropBattleUnitType)
        {
            case BattleUnitType.Enemy:
                equipProbablity = normalProbablity[0];
                gemProbablity = equipProbablity + normalProbablity[1];
                stoneProbablity = gemProbablity + normalProbablity[2];
                eggProbablity = stoneProbablity + normalProbablity[3];
                break;
            case BattleUnitType.EnhanceEnemy:
                equipProbablity = eliteProbablity[0];
                gemProbablity = equipProbablity + eliteProbablity[1];
                stoneProbablity = gemProbablity + eliteProbablity[2];
                eggProbablity = stoneProbablity + eliteProbablity[3];
                break;
            case BattleUnitType.Boss:
                equipProbablity = bossProbablity[0];
                gemProbablity = equipProbablity + bossProbablity[1];
                stoneProbablity = gemProbablity + bossProbablity[2];
                eggProbablity = stoneProbablity + bossProbablity[3];
                break;
        }
        for (int i = 0; i < dropItemAmount; i++)
        {
            // Each item rolls on its own. A roll whose band's level or unlock condition fails ends
            // as gold, because the later bands have stricter level gates; for example, Enemy with
            // roll 20 at DropLevel 4 gives gold. Gold stacks hold 1 to DropLevel * 2 - 1.
            int judge = Random.Range(0, 100);
            Item item = null;
            if (judge < equipProbablity) item = GenEquipment();
            else if (judge < gemProbablity && DropLevel > 3) item = GenSkillGem();
            else if (judge < stoneProbablity && DropLevel > 4) item = GenStone();
            else if (judge < eggProbablity && DropLevel >= 15 && heroSaveData.UnlockedFunctionTypes[(int)FunctionType.PetEquip]) item = itemManageSystem.GenerateItem(ItemDB.Egg, 1, 1);
            else item = itemManageSystem.GenerateItem(ItemDB.GoldStack, Random.Range(1, DropLevel * 2), DropLevel);
            this.SendEvent(new DropItemEvent(BattleUnitPosition, item));
        }

        // The boss-challenge loot below is added on top of the table items for every unit type
        // killed in that mode, not only for bosses.
        var battleModel = this.GetModel<BattleStatsModel>();
        //【特定Boss专属掉落】
        if (battleModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            //传说专属掉落
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BossLegend) &&
                heroSaveData.SelectedDifficulty == Difficulty.Torture &&
                battleModel.BossModeInfo.BossDifficulty == BossDiffGrad.BossDiffGradThird)
            {
                // Needs an entry for the current BossId in BossDropItemIdDict; one random item
                // from that boss's list drops.
                var items = ItemDB.BossDropItemIdDict[battleModel.BossModeInfo.BossId];
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(items[Random.Range(0, items.Length)], 1, DropLevel)));
            }

            //BOSS挑战模式下专属掉落的物品数量
            var bossDropAmount = Mathf.RoundToInt(50 * Mathf.Pow(1.5f, (int)heroSaveData.SelectedDifficulty) + (int)battleModel.BossModeInfo.BossDifficulty * 60);
            // Also in hundredths. With the difficulty casting to 0 and the boss grade to 1, 50 +
            // 60 = 110 gives one item plus an IsSuccessTrigger(10) check for a second. This
            // overwrites dropItemAmount from the table loop.
            dropItemAmount = bossDropAmount / 100;
            if (this.GetUtility<Utility>().IsSuccessTrigger(bossDropAmount % 100))
            {
                dropItemAmount++;
            }
            for (int i = 0; i < dropItemAmount; i++)
            {
                // The pool is rebuilt for each item because GetLegendEquipIDs rolls its own
                // boss-only trigger on each call, so pieces from one kill can come from different
                // pools.
                int[] equipIds = GetLegendEquipIDs();
                var bossDropItem = equipIds[Random.Range(0, equipIds.Length)];
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(bossDropItem, 1, dropLv: DropLevel)));
            }
        }

        //【宠物栏 额外掉落装备】
        if (playerModel.PetProperty.Contains(PetProperty.MoreEquip) && this.GetUtility<Utility>().IsSuccessTrigger(3))
        {
            // The pet extras roll independently of each other and of the table, and each adds at
            // most one item.
            this.SendEvent(new DropItemEvent(BattleUnitPosition, GenEquipment()));
        }
        //【宠物栏 额外掉落金币】
        if (playerModel.PetProperty.Contains(PetProperty.MoreGold) && this.GetUtility<Utility>().IsSuccessTrigger(10))
        {
            // Unlike table gold, this stack holds 1 to DropLevel - 1.
            this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.GoldStack, Random.Range(1, DropLevel), DropLevel)));
        }

        //深渊船票掉落
        GenAbyssTicket();
        //秘境船票掉落
        GenSecretRealmTicket();
        //粉尘材料
        GenDustMaterial();
        //小怪票掉落
        GenTickets();
        //【宠物融合材料掉落】
        GenPetMergeMaterial();

        //【秘境悬赏令】
        if (DropBattleUnitType == BattleUnitType.Boss && battleModel.ChallengeType == ChallengeType.SecretRealm && DropLevel >= 60)
        {
            // The bounty count is (DropLevel - 50) times the difficulty's int value, again in
            // hundredths. For example, DropLevel 70 at difficulty 3 gives 60: no guaranteed item
            // and one IsSuccessTrigger(60) check.
            var dropAmount = (DropLevel - 50) * (int)heroSaveData.SelectedDifficulty;
            var dropItemAmount1 = dropAmount / 100;
            if (this.GetUtility<Utility>().IsSuccessTrigger(dropAmount % 100))
            {
                dropItemAmount1++;
            }
            for (int i = 0; i < dropItemAmount1; i++)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.SkillStoneUpgradeMaterialLv2, 1, dropLv: 1)));
            }
        }
    }
    /// <summary>
    /// 【宠物融合材料掉落】
    /// </summary>
    public void GenPetMergeMaterial()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        // Same gates as egg drops in the table: DropLevel 15 or more and the pet-equip function
        // unlocked.
        if (DropLevel < 15 || !heroSaveData.UnlockedFunctionTypes[(int)FunctionType.PetEquip])
        {
            return;
        }

        // Trigger chance for each unit type; unlisted types get 0, which is passed to
        // IsSuccessTrigger.
        int petMaterialDropPer = DropBattleUnitType switch
        {
            BattleUnitType.Enemy => 1,
            BattleUnitType.EnhanceEnemy => 3,
            BattleUnitType.Boss => 10,
            _ => 0
        };

        if (!this.GetUtility<Utility>().IsSuccessTrigger(petMaterialDropPer))
        {
            return;
        }

        // The tier comes from DropLevel and a fresh 0–99 roll; None ends the drop.
        PetMergeMaterialTier materialTier = PetCultivationRules.GetMergeMaterialDropTier(DropLevel, Random.Range(0, 100));
        if (materialTier == PetMergeMaterialTier.None)
        {
            return;
        }

        // The material type is a random cast of 1–3. A negative item id drops nothing.
        int materialItemId = PetCultivationRules.GetMergeMaterialItemId((PetMergeMaterialType)Random.Range(1, 4), materialTier);
        if (materialItemId >= 0)
        {
            this.SendEvent(new DropItemEvent(BattleUnitPosition, this.GetSystem<ItemManageSystem>().GenerateItem(materialItemId, 1, dropLv: 1)));
        }
    }
    /// <summary>
    /// 【小怪票掉落】
    /// </summary>
    public void GenTickets()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        // Runs only once the boss challenge is unlocked and at DropLevel 50 or more.
        if (!heroSaveData.UnlockedChallengeTypes[(int)ChallengeType.BossChanllenge] || DropLevel < 50)
        {
            return;
        }
        //哥布林票 / 凶神恶煞票
        int judge = Random.Range(0, 1000);
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var battleModel = this.GetModel<BattleStatsModel>();
        // One 0–999 roll picks exactly one band. If that band's mode, unit or level check fails,
        // nothing drops and no other band is tried. Goblin takes 0–1 with no further check,
        // werewolf 2–31, mummy 32–34, fire dragon 35–64 and bone dragon 65–399.
        if (judge < 2)
        {
            this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.GoblinTicket, 1, dropLv: 1)));
        }
        else if (judge < 32)
        {
            if (DropBattleUnitType == BattleUnitType.Boss && DropLevel >= 60)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.WereWolfTicket, 1, dropLv: 1)));
            }
        }
        else if (judge < 35)
        {
            //狂暴木乃伊
            if (battleModel.ChallengeType == ChallengeType.LimitTimeKill && DropLevel >= 60)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.MummyTicket, 1, dropLv: 1)));
            }
        }
        else if (judge < 65)
        {
            //炎龙票
            if (battleModel.ChallengeType == ChallengeType.Adventure && DropBattleUnitType == BattleUnitType.Boss && DropLevel >= 60)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.FireDragonTicket, 1, dropLv: 1)));
            }
        }
        else if (judge < 400)
        {
            //【骨龙票：BOSS挑战专属掉落】
            if (battleModel.ChallengeType == ChallengeType.BossChanllenge && DropBattleUnitType == BattleUnitType.Boss)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.BoneDragonTicket, 1, dropLv: 1)));
            }
        }
        else if (judge < Mathf.RoundToInt(400 + 30 * (1 + heroSaveData.SelectedAbyssFloor * 0.01f)) && battleModel.ChallengeType == ChallengeType.Abyss)
        {
            //魔王票
            if (DropBattleUnitType == BattleUnitType.Boss && DropLevel >= 80)
            {
                // The last band starts at 400, grows with the abyss floor and applies only in
                // Abyss. Floor 50 gives round(400 + 30 * 1.5) = 445, so rolls 400–444 qualify.
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.FinalBossTicket, 1, dropLv: 1)));
            }
        }
    }
    /// <summary>
    /// 【粉尘材料掉落】
    /// </summary>
    public void GenDustMaterial()
    {
        var battleModel = this.GetModel<BattleStatsModel>();
        //秘境粉尘掉落
        if (battleModel.ChallengeType != ChallengeType.SecretRealm)
        {
            return;
        }
        // Dust drops only when IsSuccessTrigger(90) fails; a success returns with nothing.
        if (this.GetUtility<Utility>().IsSuccessTrigger(90))
        {
            return;
        }
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        //小怪粉尘掉落
        this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(Random.Range(ItemDB.NormalBraveDust, ItemDB.NormalSelfControlDust + 1), 1, dropLv: 1)));
        // The + 1 on Random.Range makes the last id in each dust span reachable. The advanced dust
        // drops in addition for stone types from SecretRealmStone_4 to SecretRealmStone_5
        // inclusive.
        if (battleModel.SecretRealmModeInfo.SecretRealmStoneType >= SharedCurrencyType.SecretRealmStone_4 && battleModel.SecretRealmModeInfo.SecretRealmStoneType <= SharedCurrencyType.SecretRealmStone_5)
        {
            this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(Random.Range(ItemDB.AdvancedBraveDust, ItemDB.AdvancedSelfControlDust + 1), 1, dropLv: 1)));
        }
    }
    /// <summary>
    /// 【深渊船票掉落】
    /// </summary>
    public void GenAbyssTicket()
    {
        var battleModel = this.GetModel<BattleStatsModel>();
        //深渊票：冒险挑战中击杀BOSS掉落
        var playerModel = this.GetModel<PlayerModel>();
        // Applies only to bosses in Adventure at a world difficulty of Torture or above.
        if (DropBattleUnitType == BattleUnitType.Boss && playerModel.WorldDifficulty >= Difficulty.Torture && battleModel.ChallengeType == ChallengeType.Adventure)
        {
            // In hundredths. Above Torture, 50 gives a single IsSuccessTrigger(50) check. Torture
            // gives 125, one ticket plus a 25 check, or 225 with TorAdvTicket, two tickets plus a
            // 25 check.
            var dropAmount = 50;
            if (playerModel.WorldDifficulty == Difficulty.Torture)
            {
                dropAmount += 75;
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TorAdvTicket))
                {
                    dropAmount += 100;
                }
            }
            int dropItemAmount = dropAmount / 100;
            if (this.GetUtility<Utility>().IsSuccessTrigger(dropAmount % 100))
            {
                dropItemAmount++;
            }
            var itemManageSystem = this.GetSystem<ItemManageSystem>();
            for (int i = 0; i < dropItemAmount; i++)
            {
                this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.AbyssTicket, 1, dropLv: 1)));
            }
        }
    }
    /// <summary>
    /// 【秘境船票掉落】
    /// </summary>
    public void GenSecretRealmTicket()
    {
        var battleModel = this.GetModel<BattleStatsModel>();
        //冒险模式 / 深渊模式 15%
        if (battleModel.ChallengeType == ChallengeType.Adventure || battleModel.ChallengeType == ChallengeType.Abyss)
        {
            // Bosses only, behind an IsSuccessTrigger(15) check.
            if (DropBattleUnitType == BattleUnitType.Boss && this.GetUtility<Utility>().IsSuccessTrigger(15))
            {
                //BOSS掉落秘境罗盘
                int dropId = ItemDB.SecretRealmStone_1 + Mathf.Clamp(DropLevel / 25, 0, 3) + Random.Range(0, 2);
                // The compass id is SecretRealmStone_1 plus DropLevel / 25 clamped to 0–3, plus 0
                // or 1. DropLevel 60 gives an offset of 2 or 3, and the highest reachable offset
                // is 4.
                this.SendEvent(new DropItemEvent(BattleUnitPosition, this.GetSystem<ItemManageSystem>().GenerateItem(dropId, 1, dropLv: 1)));
            }
        }
    }
    /// <summary>
    /// Rolls 0–999 for a legendary first, with a cut of 3 + ceil(rarity * 0.03); a rarity stat of
    /// 100 gives 6, a 6-in-1000 chance. Otherwise it picks an equipment type and then a random id
    /// from that type's WorldDropEquipmentId array.
    /// </summary>
    public Item GenEquipment()
    {
        //*********掉落装备***********/
        int randomNum = Random.Range(0, 1000);
        int id = 0;
        if (randomNum < 3 + Mathf.CeilToInt(this.GetModel<PlayerModel>().PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent) * 0.03f))
        {
            var ids = GetLegendEquipIDs();
            id = ids[Random.Range(0, ids.Length)];
        }
        else
        {
            // The type list grows with difficulty: Necklace joins from difficulty int 2 and
            // Trinket from 3, and each added type shrinks every other type's share.
            List<EquipmentType> equipmentTypes = new List<EquipmentType>();
            equipmentTypes.Add(EquipmentType.Weapon_GiantSword);
            equipmentTypes.Add(EquipmentType.Weapon_Bow);
            equipmentTypes.Add(EquipmentType.Weapon_Sword);
            equipmentTypes.Add(EquipmentType.Helmet);
            equipmentTypes.Add(EquipmentType.Chest);
            equipmentTypes.Add(EquipmentType.Belt);
            equipmentTypes.Add(EquipmentType.Boots);
            equipmentTypes.Add(EquipmentType.Gloves);
            equipmentTypes.Add(EquipmentType.BloodPotion);
            equipmentTypes.Add(EquipmentType.MagicPotion);
            equipmentTypes.Add(EquipmentType.Legs);
            equipmentTypes.Add(EquipmentType.Ring);
            equipmentTypes.Add(EquipmentType.Offhand_Shield);
            equipmentTypes.Add(EquipmentType.Weapon_Staff);
            equipmentTypes.Add(EquipmentType.Offhand_Quiver);
            equipmentTypes.Add(EquipmentType.Weapon_Dagger);
            equipmentTypes.Add(EquipmentType.Offhand_Magic);
            equipmentTypes.Add(EquipmentType.Offhand_Magic);
            equipmentTypes.Add(EquipmentType.Weapon_Wand);
            equipmentTypes.Add(EquipmentType.Weapon_Flail);
            equipmentTypes.Add(EquipmentType.Cloak);
            if ((int)this.SendQuery(new HeroSaveQuery()).SelectedDifficulty >= 2)
            {
                equipmentTypes.Add(EquipmentType.Necklace);
            }
            if ((int)this.SendQuery(new HeroSaveQuery()).SelectedDifficulty >= 3)
            {
                equipmentTypes.Add(EquipmentType.Trinket);
            }
            int equipmentId = (int)equipmentTypes[Random.Range(0, equipmentTypes.Count)];
            // The EquipmentType's int value indexes WorldDropEquipmentId, which needs a non-empty
            // array for every listed type.
            id = ItemDB.WorldDropEquipmentId[equipmentId][Random.Range(0, ItemDB.WorldDropEquipmentId[equipmentId].Length)];
        }

        return this.GetSystem<ItemManageSystem>().GenerateItem(id, 1, DropLevel);
    }
    /// <summary>
    /// One 0–99 roll. Below 10 gives a soul stone from DropLevel 23, below 40 a support gem from
    /// DropLevel 5, and anything else a skill stone. At DropLevel 10, rolls 0–39 all become support
    /// gems.
    /// </summary>
    public Item GenSkillGem()
    {
        int randomNum = Random.Range(0, 100);
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        if (randomNum < 10 && DropLevel >= 23) return itemManageSystem.GenerateItem(ItemDB.SoulStone, 1, DropLevel);
        else if (randomNum < 40 && DropLevel >= 5) return itemManageSystem.GenerateItem(ItemDB.SupportGem, 1, DropLevel);
        else return itemManageSystem.GenerateItem(ItemDB.SkillStone, 1, DropLevel);
    }
    /// <summary>
    /// probablity_magicStone starts at 10000 and each stone lowers it by its weight times multi. A
    /// 0–9999 roll above the new threshold returns that stone, so the weights are band widths cut
    /// from the top, rarest first, and magic stone keeps the rest.
    /// </summary>
    public Item GenStone()
    {
        int randomNum = Random.Range(0, 10000);
        var playerModel = this.GetModel<PlayerModel>();
        // multi is 1 plus the rarity percent / 100; a stat of 50 gives 1.5 and widens every rare
        // band by half.
        float multi = (100 + playerModel.PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent)) * 0.01f;
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        int probablity_mirrorStone = 20;
        int probablity_legacyStatsModifyStone = 30;
        int probablity_ascensionStone = 35;
        int probablity_perfectBlendStone = 35;
        int probablity_advancedChaosStone = 35;
        int probablity_blendingStone = 50;
        int probablity_cuttingStone = 60;
        int probablity_skillUpgradeStone = 400;
        int probablity_chaosStone = 90;
        int probablity_refineStone = 500;
        int probablity_mysticalStone = 3500;
        int probablity_magicStone = 10000;

        var battleModel = this.GetModel<BattleStatsModel>();

        // Abyss floors add bands above the shared ones, and each deeper band opens only past its
        // floor.
        if (battleModel.ChallengeType == ChallengeType.Abyss)
        {
            int abyssFloor = this.SendQuery(new HeroSaveQuery()).SelectedAbyssFloor;
            //【升阶之石】60楼以上
            if (abyssFloor > 60)
            {
                // Floor 61 with multi 1 removes 35 + 2 * 0.5 = 36, so rolls 9965–9999 give an
                // ascension stone.
                probablity_magicStone -= Mathf.RoundToInt((probablity_ascensionStone + (abyssFloor - 59) * 0.5f) * multi);
                if (randomNum > probablity_magicStone)
                {
                    return itemManageSystem.GenerateItem(ItemDB.AscensionStone, 1, dropLv: 1);
                }
            }

            if (abyssFloor > 80)
            {
                probablity_magicStone -= Mathf.RoundToInt(
                    (probablity_perfectBlendStone + (abyssFloor - 79) * 0.5f) * multi
                );

                if (randomNum > probablity_magicStone)
                {
                    return itemManageSystem.GenerateItem(ItemDB.PerfectBlendStone, 1, dropLv: 1);
                }
            }

            if (abyssFloor > 100)
            {
                probablity_magicStone -= Mathf.RoundToInt(
                    (probablity_advancedChaosStone + (abyssFloor - 99) * 0.5f) * multi
                );

                if (randomNum > probablity_magicStone)
                {
                    return itemManageSystem.GenerateItem(ItemDB.AdvanChaosStone, 1, dropLv: 1);
                }
            }

            // The blending and cutting bands widen by one for each floor on top of their base
            // weights.
            probablity_magicStone -= Mathf.RoundToInt(
                (probablity_blendingStone + abyssFloor) * multi
            );

            if (randomNum > probablity_magicStone)
            {
                return itemManageSystem.GenerateItem(ItemDB.BlendingStone, 1, dropLv: 1);
            }

            probablity_magicStone -= Mathf.RoundToInt(
                (probablity_cuttingStone + abyssFloor) * multi
            );

            if (randomNum > probablity_magicStone)
            {
                return itemManageSystem.GenerateItem(ItemDB.CuttingStone, 1, dropLv: 1);
            }
        }
        if (battleModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            int floor = this.SendQuery(new HeroSaveQuery()).SelectedDemonAbyssFloor;
            // Demonic abyss floors add mirror and legacy modify stone bands, which widen by 0.5
            // and 0.8 per floor.
            probablity_magicStone -= Mathf.RoundToInt((probablity_mirrorStone + floor * 0.5f) * multi);
            if (randomNum > probablity_magicStone)
            {
                return itemManageSystem.GenerateItem(ItemDB.MirrorStone, 1, dropLv: 1);
            }
            probablity_magicStone -= Mathf.RoundToInt((probablity_legacyStatsModifyStone + floor * 0.8f) * multi);
            if (randomNum > probablity_magicStone)
            {
                return itemManageSystem.GenerateItem(ItemDB.LegancyStatsModifyStone, 1, dropLv: 1);
            }
        }


        // From DropLevel 40 a skill-upgrade band of 400 * multi is cut. In Abyss above floor 70, a
        // hit becomes Lv3 on an IsSuccessTrigger(round(5 * multi)) check, otherwise Lv1.
        if (DropLevel >= 40)
        {
            //技能石升级材料掉率
            probablity_magicStone -= Mathf.RoundToInt(probablity_skillUpgradeStone * multi);
            if (randomNum > probablity_magicStone)
            {
                if (battleModel.ChallengeType == ChallengeType.Abyss && this.SendQuery(new HeroSaveQuery()).SelectedAbyssFloor > 70 && this.GetUtility<Utility>().IsSuccessTrigger(Mathf.RoundToInt(5 * multi)))
                {
                    return itemManageSystem.GenerateItem(ItemDB.SkillStoneUpgradeMaterialLv3, 1, dropLv: 1);
                }
                return itemManageSystem.GenerateItem(ItemDB.SkillStoneUpgradeMaterialLv1, 1, dropLv: 1);
            }
        }

        // The shared tail outside the abysses, with multi 1 and DropLevel 40+: skill upgrade
        // 9601–9999, chaos 9511–9600, refine 9011–9510, mystical 5511–9010, magic 0–5510.
        probablity_magicStone -= Mathf.RoundToInt(probablity_chaosStone * multi);
        if (randomNum > probablity_magicStone)
        {
            return itemManageSystem.GenerateItem(ItemDB.ChaosStone, 1, dropLv: 1);
        }
        probablity_magicStone -= Mathf.RoundToInt(probablity_refineStone * multi);
        if (randomNum > probablity_magicStone)
        {
            return itemManageSystem.GenerateItem(ItemDB.RefineStone, 1, dropLv: 1);
        }
        probablity_magicStone -= Mathf.RoundToInt(probablity_mysticalStone * multi);
        if (randomNum > probablity_magicStone)
        {
            return itemManageSystem.GenerateItem(ItemDB.MysticalStone, 1, dropLv: 1);
        }

        return itemManageSystem.GenerateItem(ItemDB.MagicStone, 1, dropLv: 1);
    }
    /// <summary>
    /// Returns the world-drop legendaries, plus the current boss's list in boss challenge mode.
    /// There, an IsSuccessTrigger(ceil(1 + rarity * 0.01)) hit returns only the boss list; a rarity
    /// of 150 passes 3.
    /// </summary>
    public int[] GetLegendEquipIDs()
    {
        List<int> ids = new List<int>();
        ids.AddRange(ItemDB.WorldDropLegendarys);
        var battleModel = this.GetModel<BattleStatsModel>();
        if (battleModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            ids.AddRange(ItemDB.BossDropItemIdDict[battleModel.BossModeInfo.BossId]);
            if (this.GetUtility<Utility>().IsSuccessTrigger(Mathf.CeilToInt(1 + this.GetModel<PlayerModel>().PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent) * 0.01f)))
            {
                // This returns the dictionary's own array, so callers must only read the result.
                return ItemDB.BossDropItemIdDict[battleModel.BossModeInfo.BossId];
            }
        }
        return ids.ToArray();
    }
}
