using System.Collections.Generic;

/// <summary>
/// Item ids. Each id is the item's index in ItemDatabaseSO.Items, so the ids run from 0 with no
/// gaps, and each name is the item's ItemName (PetCultivationRules matches names made with
/// nameof). They are const, not static fields as in SkillDB, because CraftSystem uses them as
/// switch case labels.
/// </summary>
public class ItemDB
{
    //货币与经验
    public const int GoldStack = 0;
    public const int ExperienceBook = 1;
    public const int SoulBook = 2;
    public const int ComTalentPoint = 3;
    public const int TalentPointLv1 = 4;
    public const int TalentPointLv2 = 5;

    //技能石、辅助宝石、宠物蛋、屠杀券
    public const int SkillStone = 6;
    public const int SoulStone = 7;
    public const int SupportGem = 8;
    public const int Egg = 9;
    public const int MassarceTicket = 10;

    //石头碎片与石头，按石头仓库的槽位顺序
    public const int MagicStoneFragment = 11;
    public const int RefineStoneFragment = 12;
    public const int LuckyStoneFragment = 13;
    public const int MagicStone = 14;
    public const int MysticalStone = 15;
    public const int RefineStone = 16;
    public const int AscensionStone = 17;
    public const int ChaosStone = 18;
    public const int CuttingStone = 19;
    public const int BlendingStone = 20;
    public const int PerfectBlendStone = 21;
    public const int AdvanChaosStone = 22;
    public const int LuckyStone = 23;
    public const int MirrorStone = 24;
    public const int LegancyStatsModifyStone = 25;

    /// <summary>
    /// Lv1 to Lv3 are consecutive: PolishItemCommand maps them onto the consecutive
    /// SharedCurrencyType values from SkillStoneUpgradeMaterialLv1.
    /// </summary>
    public const int SkillStoneUpgradeMaterialLv1 = 26;
    public const int SkillStoneUpgradeMaterialLv2 = 27;
    public const int SkillStoneUpgradeMaterialLv3 = 28;

    /// <summary>
    /// The six normal dusts and then the six advanced dusts, in the SharedCurrencyType order
    /// (Brave, Wisdom, Dexterity, Alert, Discipline, SelfControl). Callers draw them as a range
    /// from the Brave dust, so ids 30-33 and 36-39 are the four middle dusts of each kind.
    /// </summary>
    public const int NormalBraveDust = 29;
    public const int NormalSelfControlDust = 34;
    public const int AdvancedBraveDust = 35;
    public const int AdvancedSelfControlDust = 40;
    public const int SecretRealmNormDust = 41;
    public const int SecretRealmAdvDust = 42;

    /// <summary>
    /// SecretRealmStone_2 to _5 follow at 44-47; the boss drop adds 0 to 4 to this id.
    /// </summary>
    public const int SecretRealmStone_1 = 43;

    //挑战门票
    public const int AbyssTicket = 48;
    public const int GoblinTicket = 49;
    public const int WereWolfTicket = 50;
    public const int MummyTicket = 51;
    public const int FireDragonTicket = 52;
    public const int BoneDragonTicket = 53;
    public const int FinalBossTicket = 54;

    //宠物融合材料与训练果实
    public const int PetGrowthMaterialLow = 55;
    public const int PetGrowthMaterialMiddle = 56;
    public const int PetGrowthMaterialHigh = 57;
    public const int PetPropertyMaterialLow = 58;
    public const int PetPropertyMaterialMiddle = 59;
    public const int PetPropertyMaterialHigh = 60;
    public const int PetPassiveMaterialLow = 61;
    public const int PetPassiveMaterialMiddle = 62;
    public const int PetPassiveMaterialHigh = 63;
    public const int PetTrainingFruitLow = 64;
    public const int PetTrainingFruitMiddle = 65;
    public const int PetTrainingFruitHigh = 66;

    //宠物
    public const int LittleDragon = 67;
    public const int IceElem = 68;
    public const int DemonEye = 69;
    public const int ThunderBird = 70;
    public const int Butterfly = 71;

    /// <summary>
    /// Base equipment from 72 to 99, in EquipmentType order. The code names only some of them;
    /// the tables below give the others by number: 73 giant sword, 78 dagger, 79 flail, 80
    /// shield, 81 magic offhand, 82 quiver, 83 helmet, 84 chest, 85 belt, 86 legs, 87 boots, 88
    /// gloves, 89-92 cloak, 93 necklace, 97 ring.
    /// </summary>
    public const int IronSword = 72;
    public const int AzureScepter = 74;
    public const int VioletScepter = 75;
    public const int BaseStaff = 76;
    public const int BaseBow = 77;
    /// <summary>
    /// Cloak.Upgrade moves a cloak to the next id at each quality step, so 89 to 92 are the
    /// Normal, Rare, Epic and Legend forms of the one cloak; only 89 drops.
    /// </summary>
    private const int BaseCloak = 89;
    public const int ClickTrinket = 94;
    public const int AtkTrinket = 95;
    public const int SkillTrinket = 96;
    public const int HpPotion = 98;
    public const int MpPotion = 99;

    /// <summary>
    /// Legendary equipment from 100: 100 sword, 101 ring, the smith ring, then one per challenge
    /// boss from 103 to 108.
    /// </summary>
    public const int SmithRing = 102;

    /// <summary>
    /// Indexed by (int)EquipmentType. Types that never drop in the world have an empty list, which
    /// the black market reads as nothing to sell.
    /// </summary>
    public static int[][] WorldDropEquipmentId =
    {
        new[] { IronSword },                     //Weapon_Sword
        new[] { 73 },                            //Weapon_GiantSword
        new[] { 109 },                           //Weapon_Spear
        new[] { AzureScepter, VioletScepter },   //Weapon_Wand
        new[] { BaseStaff },                     //Weapon_Staff
        new[] { BaseBow },                       //Weapon_Bow
        new[] { 110 },                           //Weapon_Crossbow
        new[] { 111 },                           //Weapon_Hammer
        new[] { 112 },                           //Weapon_Stick
        new[] { 78 },                            //Weapon_Dagger
        new[] { 113 },                           //Weapon_GiantCrossbow
        new[] { 79 },                            //Weapon_Flail
        new[] { 80 },                            //Offhand_Shield
        new[] { 81 },                            //Offhand_Magic
        new[] { 82 },                            //Offhand_Quiver
        new[] { 83 },                            //Helmet
        new[] { 84 },                            //Chest
        new[] { 85 },                            //Belt
        new[] { 86 },                            //Legs
        new[] { 87 },                            //Boots
        new[] { 88 },                            //Gloves
        new[] { BaseCloak },                     //Cloak
        new[] { 93 },                            //Necklace
        new[] { ClickTrinket, AtkTrinket, SkillTrinket }, //Trinket
        new[] { 97 },                            //Ring
        new[] { HpPotion },                      //BloodPotion
        new[] { MpPotion },                      //MagicPotion
    };

    /// <summary>
    /// The shop sells base weapons, offhands, armour, necklaces and rings; no legendary, since
    /// loading a shop that holds one refreshes it.
    /// </summary>
    public static int[] ShopItems =
    {
        IronSword, 73, AzureScepter, VioletScepter, BaseStaff, BaseBow, 78, 79,
        80, 81, 82, 83, 84, 85, 86, 87, 88, 93, 97
    };

    public static int[] WorldDropLegendarys = { 100, 101 };

    /// <summary>
    /// Base item id to the legendaries a lucky stone can turn it into; a ring may also become the
    /// smith ring.
    /// </summary>
    public static Dictionary<int, int[]> ItemToLegendaryDict = new Dictionary<int, int[]>
    {
        { IronSword, new[] { 100 } },
        { 97, new[] { 101 } },
    };

    /// <summary>
    /// Every boss of the boss challenge needs an entry, because the drop reads it without a check.
    /// </summary>
    public static Dictionary<int, int[]> BossDropItemIdDict = new Dictionary<int, int[]>
    {
        { UnitDB.GoblinKingZombie, new[] { 103 } },
        { UnitDB.WereWolfBoss, new[] { 104 } },
        { UnitDB.BossMummyKing, new[] { 105 } },
        { UnitDB.BossFireDragon, new[] { 106 } },
        { UnitDB.BossBoneDragon, new[] { 107 } },
        { UnitDB.FinalBoss_Body, new[] { 108 } },
    };
}
