/*
 * Declares the game's shared vocabulary as enums, small data structs and interfaces, with no
 * executable logic. The enums name equipment slots and kinds, skills, quests, currencies, pets and
 * game states. Several end with a ...Max member that equals the number of zero-based members
 * before it, and some start at -1 so that a None value sits outside that 0-based range. Structs
 * such as IdleOptionInfo and ItemFilterRule hold saved settings and mark later-added fields with
 * OptionalField. The interfaces describe items with quality, tier and affix stats, and a modifier
 * scheme in which modifiers update running totals passed by reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

/// <summary>
/// Gear slots take the values 0 to 11, Weapon through Ring. These numbers differ from
/// EquipmentType, where Helmet is 15 but here it is 2, so an integer cast between the two enums
/// does not pair matching names.
/// </summary>
[Serializable]
public enum EquipmentSlotType
{
    Weapon,
    Offhand,
    Helmet,
    Chest,
    Belt,

    Legs,
    Boots,
    Gloves,
    Cloak,
    Necklace,
    Trinket,
    Ring,
    /// <summary>
    /// EquipmentSlotTypeMax is 12, the count of gear slots. BloodPotion (13) and MagicPotion (14)
    /// come after it, so any range bounded by this sentinel leaves out the two potion slots.
    /// </summary>
    EquipmentSlotTypeMax,
    BloodPotion,
    MagicPotion,
}

/// <summary>
/// Weapon_None is -1, so weapons run from 0 to 11, offhands from 12 to 14, armour and accessories
/// from 15 to 24, and potions are 25 and 26, which makes EquipmentTypeMax 27.
/// </summary>
[Serializable]
public enum EquipmentType
{
    Weapon_None = -1,
    Weapon_Sword,
    Weapon_GiantSword,
    Weapon_Spear,
    Weapon_Wand,
    Weapon_Staff,
    Weapon_Bow,
    Weapon_Crossbow,
    Weapon_Hammer,
    Weapon_Stick,
    Weapon_Dagger,
    Weapon_GiantCrossbow,
    Weapon_Flail,
    Offhand_Shield,
    Offhand_Magic,
    Offhand_Quiver,
    Helmet,
    Chest,
    Belt,
    Legs,
    Boots,
    Gloves,
    Cloak,
    Necklace,
    Trinket,
    Ring,
    BloodPotion,
    MagicPotion,
    EquipmentTypeMax,
}

public enum EventBuffTriggerType
{
    BaseAttackHit,
    CastActiveSkill,
    TakeDamage,
    Critical,
    Death,
    Heal,
    ClickAttackHit,

    ThunderDamage,
    TakeNormalAtk,
    ReapplyThunderBuff,
    FrozeTarget,
    ExplodeTarget,
    FireDamage,
    IceDamage,
    ApplyThunderBuff,
    CastBaseAttack,
    ApplyDarkBuff,
    ActiveSkillHit,
    PhysicsDmg,
    MagicalDmg,
    Block,
    ApplyIgniteBuff,
    ApplyFreezeBuff,
    ApplyCompleteArmorBreak,
    GetGold,
    CreateTerrain,
    BleedDamage,
    TerrainDamage,
    ProjectilePenetrate,
    IgniteDamage,

    TakeActiveSkillAtk
}

/// <summary>
/// A Flags enum with one bit per extra attack, so values combine: Sweep | Explode is 1 + 4 = 5, and
/// masking that value with each member recovers both parts.
/// </summary>
[Flags]
public enum ExtraAttackType
{
    None = 0,
    Sweep = 1 << 0,
    Splash = 1 << 1,
    Explode = 1 << 2,


}

public enum FaithType
{
    Str,
    Int,
    Dex,
    DexInt,
    StrInt,
    StrDex,
}



public enum FilterRuleCategory
{
    All = -1,
    Weapon,
    Offhand,
    Armor,
    Accessory,
    Other,
}

[Serializable]
public enum FunctionType
{
    None = -1,
    Shop,
    PetShop,
    BlackMarket,
    BlackSmith,
    Bar,
    QuestBoard,
    SkillBook,
    PetEquip,
    Chest,
    /// <summary>
    /// FunctionTypeMax is 9, the count of functions from Shop to Chest; None (-1) lies outside that
    /// range.
    /// </summary>
    FunctionTypeMax,
}

public enum GameStates
{
    StartScreen,	// 开始画面
    StartMovie,	// 开始动画
    MainScreen,	// 主画面
    Battle,	// 战斗中
    BattleEnd,	// 战斗结束
    Pause,	// 暂停
    PrepareBattle,
}


public enum GenEnergyType
{
    None,
    Stun,
    Injure,
    IgniteDamage,
    FrozenTarget,
    ThunderTarget,
    Dodge,
    Dark,
    Critical,
    Block,
    Thorns,
}

/// <summary>
/// An event payload that pairs a guidance topic with a free-form detail string; in a default
/// instance Detail is null.
/// </summary>
public struct GuidanceCompletedEvent
{
    public GuidanceTopic Topic;
    public string Detail;
}

public enum GuidanceTopic
{
    PotionCraft,
    EggCraft,
    SkillEquip,
    SupportGem,
    SoulSkill,
    PetEquip,
    PetPosition,
    PetFusion,
    BattleClick,
    PotionUse,
    Story,
    Adventure,
    SecretRealm,
    Massacre,
    Boss,
    Abyss,
    DemonAbyss,
    TalentPoint,
    CareerTalent,
    EquipmentEquip,
    PotionEquip,
    ItemLock,
    InventorySearch,
    InventoryFilter,
    InventorySort,
    WarehouseStore,
    EggHatch,
    PetInspect,
    QuestAccept,
    QuestClaim,
    MissionClaim,
    PetExpedition,
    CloakInspect,
    TrinketInspect,
    StackSplit,
    EquipmentCraft,
    EggBuy,
    BlackMarketBuy,
    StoryStageSelect,
    StoryChapterSelect,
    DifficultySelect,
    AbyssFloorSelect,
    BossSelect,
    FusionCollect,
}

[Serializable]
public enum GuildEntryUnlockType
{
    ItemFilter,
    PetExpedition,
    StarMap,
    AutoUsePotion,
}

public interface IExpFormula
{
    int CalculateExpForLevel(int level);
}

public interface IHasPrefix
{
    List<StatsEntry> GetPrefixStatsEntries();
}

public interface IHasQuality
{
    QualityType GetQuality();
    void SetQuality(QualityType quality);
}

public interface IHasSuffix
{
    List<StatsEntry> GetSuffixStatsEntries();
}

public interface IHasTier
{
    int GetTier();
    void SetTier(int tier);
}

public interface IModifiable
{
    void AddModifier(IModifier modifier);
    void RemoveModifier(IModifier modifier);
    void UpdateModifiedValue();
    void Reset();
}
/// <summary>
/// Both methods take their totals by ref, so each modifier writes into the caller's variables in
/// place. Applying several modifiers in turn accumulates into the same baseValue and multiValue
/// instead of returning new values.
/// </summary>
public interface IModifier
{
    void AddValue(ref float baseValue);
    void AddMultiValue(ref float baseValue, ref float multiValue);
}

/// <summary>
/// Idle and automation settings kept as one serializable struct. Copies of it are independent,
/// except for the list and array fields, whose contents stay shared between copies.
/// </summary>
[Serializable]
public struct IdleOptionInfo
{
    // 战斗结束操作
    public BattleEndOperation BattleEndOperation;
    /// <summary>
    /// One battle-end choice per battle kind: the unprefixed field, plus one each for abyss, boss
    /// and demon abyss battles.
    /// </summary>
    public BattleEndOperation AbyssBattleEndOperation;
    public BattleEndOperation BossBattleEndOperation;
    public BattleEndOperation DemonAbyssBattleEndOperation;
    // 自动领取奖励开启
    public bool AutoCollectRewards;
    // 物品处理
    public ItemOperationType ItemOperationType; // 分解优先，售卖优先
    // 怪物选择方式
    public PickTargetType PlayerPickTargetType;

    // 药水自动拾取
    public AutoUsePotionType HpPotionAutoUseType;
    public AutoUsePotionType MpPotionAutoUseType;

    // 过滤规则
    public bool ApplyFilterRules;
    /// <summary>
    /// OptionalField marks fields that may be missing from data written before the given version.
    /// When such data is read through .NET serialization, these fields keep their default values,
    /// so the lists and arrays can be null and the booleans false.
    /// </summary>
    [OptionalField(VersionAdded = 1)] public bool ShowAdvancedFilter;
    [OptionalField(VersionAdded = 1)] public List<FilterRule> FilterRules;

    [OptionalField(VersionAdded = 2)] public List<ItemFilterRule> ItemFilterRules;

    /// <summary>
    /// StoneLevelFilters, StoneTypeFilters and MaterialFilters are plain arrays whose lengths are
    /// not fixed here, so code reading them needs to check the length as well as null.
    /// </summary>
    [OptionalField(VersionAdded = 2)] public int[] StoneLevelFilters;

    [OptionalField(VersionAdded = 2)] public bool[] StoneTypeFilters;

    [OptionalField(VersionAdded = 2)] public bool[] MaterialFilters;

    public bool IsCastSkillWithoutTarget;

    // 药剂使用规则
    public bool UseHPPotionWithHPBuff;
    public bool UseMPPotionWithMPBuff;
    public int HPUseThrehold;
    public int MPUseThrehold;
}

public enum InventoryType
{
    Inventory,
    SkillEquip,
    Equipment,
    Repository,
    SupportGem,
    Shop,
    Potion,
    PetBattle,
    PetExpedition,
    PetShop,
    MergedEgg,
    StoneRepository,
    GemRepository
}

/// <summary>
/// One saved item-filter rule. ItemType is the RuleItemType bit set, so a single rule can cover
/// several item kinds at once, for example Helmet | Chest.
/// </summary>
[Serializable]
public struct ItemFilterRule
{
    public int RuleIdx;
    public RuleItemType ItemType;
    public int ItemQuailty;
    public int ItemTier;
    /// <summary>
    /// Added in version 1, so rules read from older data leave AffixFilterIds null rather than
    /// empty.
    /// </summary>
    [OptionalField(VersionAdded = 1)]
    public int[] AffixFilterIds;
}

public enum ItemOperationType
{
    None,
    SoldFirst,
    DecomposeFirst,
}

/// <summary>
/// ItemTypeMax is 9, the count of item kinds before it.
/// </summary>
public enum ItemType
{
    Equipment,
    SkillStone,
    SupportGem,
    CraftCurrency,
    Egg,
    CraftFragment,
    Pet,
    Litter,
    Ticket,
    ItemTypeMax
}

public enum LayerType
{
    None,
    All,
    Single,
    Multi,

}

/// <summary>
/// Members are numbered by position, so inserting one in the middle renumbers every later member,
/// and values already stored as numbers would then name a different mission. MaxMission is last and
/// equals the number of missions.
/// </summary>
[Serializable]
public enum MissionEnum
{
    StoryStage11,
    LearnTalent,
    EquipEquipment,
    StoryStage12,
    EquipSkillStone,
    StoryStage13,
    PolishItem,
    StoryStage14,
    EquipSupportGem,
    StoryStage15,
    CompleteAdventure,
    StoryStage21,
    StoryStage22,
    AcceptQuest,
    StoryStage23,
    StoryStage24,
    StoryStage25,
    StoryStage31,
    StoryStage33,
    StoryStage34,
    StoryStage35,
    HardStoryStage35,
    NormalStoryStage41,
    BuyEgg,
    MergeEgg,
    NormalStoryStage42,
    NormalStoryStage43,
    NormalStoryStage44,
    NormalStoryStage45,
    NormalStoryStage51,
    NormalStoryStage52,
    NormalStoryStage53,
    NormalStoryStage54,
    NormalStoryStage55,
    HardStoryStage51,
    HardStoryStage52,
    HardStoryStage53,
    HardStoryStage54,
    HardStoryStage55,
    CompleteGoblinBoss,
    ExpertStoryStage51,
    ExpertStoryStage52,
    ExpertStoryStage53,
    ExpertStoryStage54,
    ExpertStoryStage55,
    HardAdventure,
    CompleteAbyss,
    BuyFromBlackMarket,
    CompleteAbyss10,
    CompleteAbyss20,
    TortureStoryStage51,
    TortureStoryStage52,
    TortureStoryStage53,
    TortureStoryStage54,
    TortureStoryStage55,
    CompleteFinalBoss,
    CompleteAbyss40,
    CompleteAbyss60,
    MaxMission,
}

public enum ModifierType
{
    Increase,
    Multiply,
    MultiplySeperate,
}

public enum MonsterType
{
    Forest,
    Desert,
    Cave,
    IceLand,
    Volcano,
    TreasureBay,
}

public enum NodeType
{
    Start,
    Attribute,
    Small,
    Large,
    Special,
}

[Serializable]
public enum PetExpeditionTaskTier
{
    None,
    Short,
    Middle,
    Long
}

[Serializable]
public enum PetMergeMaterialTier
{
    None,
    Low,
    Middle,
    High,
}

[Serializable]
public enum PetMergeMaterialType
{
    None,
    Growth,
    Property,
    Passive,
}

[Serializable]
public enum PetProperty
{
    MoreEquip,
    MoreGold,
    PetExpeditionMoreRewards,
    PetExpeditionMoreExp,
    PlayerBattleMoreExp,
    KillBossMoreExp,
    MoreExpeditionTime,
    GetDust,
    GetChaosStone,
    GetBlendStone,
    GetCuttingStone,
    GetMagicStone,
    GetRefineStone,
    GetMysticStone,
    GetLegendEquip,
    PetExpeditionMoreMarks,
    PetExpeditionMoreTrainingFruits,
    PetPropertyMax
}

public enum PetSkillType
{
    BaseAttackSkill,
    ActiveSkill,
    PassiveSkill,
}

public enum PetStatsGrowthType
{
    Attack,
    AttackSpeed,
    SpecialAttack,
    Stamina,
    Critical,
    Shield,
}

[Serializable]
public struct PetTrainingChoice
{
    public PetTrainingType Type;
    public int GrowthIndex;
    public int PreviousGrowthLevel;
    public int NewGrowthLevel;
    public PetProperty Property;
    public int PassiveBuffId;
}

[Serializable]
public struct PetTrainingProgress
{
    public int Level;

    /// <summary>
    /// Progress was added in version 2; data from before it reads back with Progress at 0.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    public int Progress;
    public int GrowthCount;
    public int PropertyCount;
    public int PassiveCount;
}

[Serializable]
public enum PetTrainingType
{
    Growth,
    Property,
    Passive,
}

public enum PickTargetType
{
    FrontFirst,
    BackFirst,
    Random,
}

public enum PlayerPartType
{
    Hair,
    Eye,
    HairColor,
}

[Serializable]
public enum PlayerSpec
{
    Warrior,
    Berserker,
    FrenzyLord,
    BloodmarchChampion,
    Valiant,
    Warmaster,
    Spartan,
    Wanderer,
    Duelist,
    Gladiator,
    Fighter,
    Monk,
    MartialArtist,
    Ascetic,
    Ranger,
    Scout,
    Deadeye,
    Beastmaster,
    Rogue,
    Assassin,
    VenomMaster,
    Apprentice,
    Polymath,
    Alchemist,
    Omniarch,
    Engineer,
    ArtificerMaster,
    ArtillerySpecialist,
    Mage,
    Elementalist,
    ArcaneFusionMage,
    Spellblade,
    Warlock,
    Necromancer,
    Lich,
    Templar,
    Paladin,
    Lightbringer,
    Oathbreaker,
    Guardian,
    Bulwark,
    Thornguard,
}

[Serializable]
public struct PresetTalent
{
    public string TreeName;
    public TalentTree TalentTree;
}

[Serializable]
public enum QualityType
{
    Normal,
    Rare,
    Epic,
    Legend,
}

public enum QuestRefreshType
{
    Normal,
    Super,
    Legend
}

public enum QuestStatus
{
    Avaliable,
    Track,
}

public enum QuestType
{
    KillMonster,
    KillBoss,
    CompleteAdventure,
    CompleteAbyss,
    KillTargetBoss,
    CompleteStory,
    LearnTalent,
    EquipEquipment,
    EquipSkillStone,
    EquipSupportGem,
    PolishItem,
    AcceptQuest,
    BuyEgg,
    MergeEgg,
    BuyFromBlackMarket,
    CollectItem,
    QuestMax
}

public enum ResourceType
{
    HP,
    MP,
    Shield,
    EXP,
    SoulPoint,
    SummonLifeTime,
}

/// <summary>
/// A Flags set whose first 25 bits follow EquipmentType order: for Weapon_Sword through Ring the
/// bit index equals the EquipmentType value. For example, Helmet is 15 in both enums, and here it
/// is 1 &lt;&lt; 15 = 32768. Past Ring the two enums differ: this one has a single Potion bit at 25
/// and Egg at 26, where EquipmentType has BloodPotion at 25 and MagicPotion at 26. The highest bit
/// used is 26, well inside a 32-bit int.
/// </summary>
[Flags]
public enum RuleItemType
{
    None = 0,
    Weapon_Sword = 1 << 0,
    Weapon_GiantSword = 1 << 1,
    Weapon_Spear = 1 << 2,
    Weapon_Wand = 1 << 3,
    Weapon_Staff = 1 << 4,
    Weapon_Bow = 1 << 5,
    Weapon_Crossbow = 1 << 6,
    Weapon_Hammer = 1 << 7,
    Weapon_Stick = 1 << 8,
    Weapon_Dagger = 1 << 9,
    Weapon_GiantCrossbow = 1 << 10,
    Weapon_Flail = 1 << 11,
    Offhand_Shield = 1 << 12,
    Offhand_Magic = 1 << 13,
    Offhand_Quiver = 1 << 14,
    Helmet = 1 << 15,
    Chest = 1 << 16,
    Belt = 1 << 17,
    Legs = 1 << 18,
    Boots = 1 << 19,
    Gloves = 1 << 20,
    Cloak = 1 << 21,
    Necklace = 1 << 22,
    Trinket = 1 << 23,
    Ring = 1 << 24,
    Potion = 1 << 25,
    Egg = 1 << 26
}

public enum SacrificeNumType
{
    None,
    Random,
    All,
}

public enum SceneType
{
    StartScene,
    MainScene,
    BattleScene
}

public enum SecretRealmChallengeType
{
    None = -1,
    Survive,
    Challenge,
    Massacre,
    Hunt,
    Elite,
}

/// <summary>
/// Settings for a secret realm run. In a default instance the NegativeEffects list is null, and
/// copies of the struct share the same list.
/// </summary>
public struct SecretRealmModeInfo
{
    public SharedCurrencyType SecretRealmStoneType;
    public SecretRealmChallengeType ChallengeType;
    public List<SecretRealmNegative> NegativeEffects;
    public int HuntAmount;
    public int Round;
}

public enum SharedCurrencyType
{
    /// <summary>
    /// None is -1, so Gold is 0 and every currency keeps a 0-based index.
    /// </summary>
    None = -1,
    Gold,
    NormalBraveDust,
    NormalWisdomDust,
    NormalDexterityDust,
    NormalAlertDust,
    NormalDisciplineDust,
    NormalSelfControlDust,
    AdvancedBraveDust,
    AdvancedWisdomDust,
    AdvancedDexterityDust,
    AdvancedAlertDust,
    AdvancedDisciplineDust,
    AdvancedSelfControlDust,
    AbyssTicket,
    SecretRealmStone_1,
    SecretRealmStone_2,
    SecretRealmStone_3,
    SecretRealmStone_4,
    SecretRealmStone_5,
    Experience,
    SoulPoint,
    WereWolfTicket,
    GoblinKingZombieTicket,
    SkillStoneUpgradeMaterialLv1,
    SkillStoneUpgradeMaterialLv2,
    SkillStoneUpgradeMaterialLv3,
    CommonTalentPoints,
    MummyKingTicket,
    FireDragonTicket,
    BoneDragonTicket,
    FinalBossTicket,
    PetGrowthMaterialLow,
    PetGrowthMaterialMiddle,
    PetGrowthMaterialHigh,
    PetPropertyMaterialLow,
    PetPropertyMaterialMiddle,
    PetPropertyMaterialHigh,
    PetPassiveMaterialLow,
    PetPassiveMaterialMiddle,
    PetPassiveMaterialHigh,
    PetTrainingFruitLow,
    PetTrainingFruitMiddle,
    PetTrainingFruitHigh,
}

/// <summary>
/// Not a Flags enum and numbered 0, 1, 2 and so on, so tags cannot be OR-ed together: AreaOfEffect
/// (1) | Physical (2) gives 3, which is Projectile. Several tags on one skill therefore need a
/// collection rather than a combined value.
/// </summary>
public enum SkillTag
{
    None = 0,
    AreaOfEffect,
    Physical,
    Projectile,
    Summon,
    Buff,
    Debuff,
    Magical,
    Sweeping,
    Penetrate,
    Bleed,
    Ignite,
    Splash,
    Explode,
    Consistent,
    Heal,
    SingleTarget,
    MultiTarget,
    Stun,
    Click,
    ArmorBreak,
    Terrian,
    CreateTerrian,
    Thunder,
    Frost,
    Dark,
    Element,
    Fire,
    Chaos,
    Ice,
    Shock,
    Darkness,
    Charge,

    Passive,

    Poison,
    Disease,

    OrderPet
}


public enum SkillType
{
    None = -1,
    NormalAttack,              // 基础技能
    ActiveSkill,              // 释放技能
    SoulSkill,                // 灵魂技能
    ClickAttack,              // 点击技能
    BuffEffect,               // BUFF效果
    ExtraSkill,               // 附加技能

    TrinketSkill,           //饰品技能
}

/// <summary>
/// TrinketSkill is 5 here but 6 in SkillType, so converting between the two enums by integer does
/// not pair matching names.
/// </summary>
public enum SkillViewType
{
    BaseAttack,         // 普通攻击
    CastSeq,            // 连续施法
    SkillPanel,         // 面板技能
    PetSkill,           // 伙伴技能
    SoulAutoCastSkill,  // 灵魂自动触发
    TrinketSkill,           //饰品技能
}
