/// <summary>
/// Enumerates the stat kinds the game tracks, from base HP and mana through attack, elemental,
/// projectile, pet, potion and reward values. No member sets a value, so each takes its number from
/// its position: MaxHP is 0 and each later member adds one. Inserting or reordering members shifts
/// the number of every member after that point, which matters wherever these values are stored or
/// used as indexes by number.
/// </summary>
public enum StatsType
{
    // Base Stats
    MaxHP,
    MaxMP,

    MaxShield,
    HPRegenPerSec_TenTimes,
    HpRegenPercentPerSec,
    MPRegenPerSec_TenTimes,
    MpRegenPercentPerSec,

    //Attack   
    AttackPower,
    /// <summary>
    /// Counting on from AttackPower at 7, this member is 8, Armor is 9 and DodgeValue is 10.
    /// </summary>
    MagicDmg_Percent,
    Armor,
    DodgeValue,
    BlockRate_Percent,
    PhysicalDmg_Percent,//物伤和魔伤只有武器和PA有，起速度作用，会给独立乘区的伤害数值相加
    CoolDownAccelerate_Percent,
    StunResist_Percent,
    ControlTimeReduction_Percent,

    BlockDmgReduction_Percent,

    //独立乘区
    PhysicalDmgReduction_Percent,
    MagicDmgReduction_Percent,


    //Combo Attack Stats
    AttackSpeed_Percent,
    CastSpeed_Percent,
    BaseAtkDmg_Percent,
    CastAtkDmg_Percent,

    Accuracy,

    CriticalRate_Percent,
    CriticalDmg_Percent,
    LifeSteal_Percent,
    ManaSteal_Percent,

    //元素属性
    ThunderDmg_Percent,
    /// <summary>
    /// Thunder, Fire, Ice and Dark each get four members in the same order, Dmg, Rate, Resist and
    /// DmgReduction, so Thunder spans 28 to 31, Fire 32 to 35, Ice 36 to 39 and Dark 40 to 43.
    /// </summary>
    ThunderRate_Percent,
    ThunderResist_Percent,
    ThunderDmgReduction_Percent,

    FireDmg_Percent,
    FireRate_Percent,
    FireResist_Percent,
    FireDmgReduction_Percent,

    IceDmg_Percent,
    IceRate_Percent,
    IceResist_Percent,
    IceDmgReduction_Percent,

    DarkDmg_Percent,
    DarkRate_Percent,
    DarkResist_Percent,
    DarkDmgReduction_Percent,

    /// <summary>
    /// Chaos has only a damage member and a damage reduction member, at 44 and 45, with no rate or
    /// resist member.
    /// </summary>
    ChaosDmg_Percent,
    ChaosDmgReduction_Percent,

    Thorns,//反伤基于总的防御力计算，所以不会跟之前一样只和护甲挂钩

    DamageTaken_Percent,//独立乘区 -- 企划比较后加进去的
    AllDamage_Percent,//独立乘区 -- 企划比较后加进去的

    /// <summary>
    /// Strength, Dexterity and Intelligence sit together at 49, 50 and 51.
    /// </summary>
    Strength,//力量吧敏捷和智力转化为属性分别加给HP/AP，DODGE/ATK SPEED/CRITRATE，MANA/MAGIC DMG
    Dexterity,
    Intelligence,

    //Projectile - 给所有友方抛射物用的
    ShieldRegenEnhance_Percent,
    ShieldRegenSpeedUp_Percent,
    ProjectilePenetrateCnt,
    ProjectileSpeed_Percent,
    ProjectileDuration_Percent,
    ProjectileRange_Percent,
    ProjectileCnt,

    ConsistentEnhance_Percent,
    ConsistentDuration_Percent,
    ConsistentFreq_Percent,

    StunRateEnhance_Percent,

    //Range
    RangeDmg_Percent,
    AreaEffectRange_Percent,

    ExplodeDmg_Percent,

    SplashDmg_Percent,
    SplashRange,

    SweepDmg_Percent,
    SweepCnt,
    
    BounceDmg_Percent,

    PenetrateDmg_Percent,
   
    //专属Buff
    HpRegenEnhance_Percent,
    MpRegenEnhance_Percent,

    /// <summary>
    /// The four EffectEnhance members keep the Thunder, Fire, Ice, Dark order of the elemental
    /// block above.
    /// </summary>
    ThunderEffectEnhance_Percent,
    FireEffectEnhance_Percent,
    IceEffectEnhance_Percent,
    DarkEffectEnhance_Percent,

    /// <summary>
    /// The Ignore group also follows the Thunder, Fire, Ice, Dark order and adds Chaos last.
    /// </summary>
    IgnoreThunderDmgReduction_Percent,
    IgnoreFireDmgReduction_Percent,
    IgnoreIceDmgReduction_Percent,
    IgnoreDarkDmgReduction_Percent,
    IgnoreChaosDmgReduction_Percent,

    //Reward
    GoldGain_Percent,
    ExpGain_Percent,
    SoulPoint,

    //Click
    ClickDmg_Percent,

    //Poison
    PoisonDuration_Percent,
    PoisonRate_Percent,
    PoisonFreq_Percent,
    PoisonDmg_Percent,

    //Summon
    SummonDuration_Percent,

    //Bleed
    BleedDuration_Percent,
    BleedRate_Percent,
    BleedFreq_Percent,
    BleedDmg_Percent,

    //Misc
    MagicSurgeDuration,
    MagicSurgeEnhance_Percent,
    RageEnhance_Percent,
    RageMaxLayer,
    RageLastTime_Percent,

    DoTDmgReduction_Percent,
    TrinketClickRateEnhance_Percent,
    TrinketAtkRateEnhance_Percent,
    TrinketSkillRateEnhance_Percent,
    TrinketEffectEnhance_Percent,

    PetRespawn_Percent,

    KeenEyeEnhance_Percent,

    BuffLastTime_Percent,

    ArmorBreakEnhance_Percent,
    ArmorBreakBuffDuration_Percent,

    CastGetMagicSurge_Percent,

    BlockRateFromShield_Percent,
    MaxShieldFromShield_Percent,
    ArmorFromShield_Percent,

    ArmorFromEquipment_Percent,
    DodgeValueFromShoes_Percent,
    DodgeValueFromEquipment_Percent,
    AccuracyFromEquipment_Percent,
    DodgeValueFromChest_Percent,
    ShieldFromEquipment_Percent,
    AtackSpeedFromWeapon_Percent,

    //Skill
    EquipmentStatsReq_Percent,
    TwoHandWeaponStatsReq_Percent,
    SkillStatsReq_Percent,

    EquipmentLevelReqReduction,

    /// <summary>
    /// Potion members come in threes for HP, MP and both. The regen, charge-regen and
    /// charge-enhance groups list HP, then MP, then the general one, while the duration group lists
    /// the general one first.
    /// </summary>
    HpPotionRegenEnhance_Percent,
    MpPotionRegenEnhance_Percent,
    PotionRegenEnhance_Percent,

    PotionDuration_Percent,
    HpPotionDuration_Percent,
    MpPotionDuration_Percent,

    HpPotionChargeRegenPerSec,
    MpPotionChargeRegenPerSec,
    PotionChargeRegenPerSec,

    HpPotionChargeEnhance_Percent,
    MpPotionChargeEnhance_Percent,
    PotionChargeEnhance_Percent,


    /// <summary>
    /// Element order here is Fire, Ice, Thunder, Dark, Chaos, unlike the Thunder-first order of the
    /// groups above, so one offset cannot map an element into both.
    /// </summary>
    ExtraMaxFireDmgReduction_Percent,
    ExtraMaxIceDmgReduction_Percent,
    ExtraMaxThunderDmgReduction_Percent,
    ExtraMaxDarkDmgReduction_Percent,
    ExtraMaxChaosDmgReduction_Percent,

    ItemDropAmount_Percent,
    ItemDropRarity_Percent,

    ExtraClickAtk,

    /// <summary>
    /// ProjectileSkillLevel, SummonSkillLevel, PhysicSkillLevel and MagicSkillLevel are contiguous,
    /// while AllSkillLevel, PetSkillLevel and TrinketSkillLevel sit far below them, so a range
    /// check over these four misses those.
    /// </summary>
    ProjectileSkillLevel,
    SummonSkillLevel,
    PhysicSkillLevel,
    MagicSkillLevel,
    ExtraNormalTargetCount,
    ExtraSkillTargetCount,
    MaxCharge_TenTimes,
    ResourceRecovery_Percent,

    ConsumeThreshold_TenTimes,
    ChargeRecovery_Percent,

    PrimaryStatsEnhance_Percent,

    StunRateFromWeapon_Percent,

    ExtraIgniteDmg,

    ChaosDmgMultOnShield_Percent,

    HpGenKill,
    MpGenKill,


    //补款
    ManaCostTransferToHP_Percent,
    ManaCost_Percent,
    BaseAtkBleedRate_Percent,
    ArmorFormHelmet_Percent,
    DeflectionRate_Percent,
    DeflectionDmg_Percent,
    DodgeToDeflect_Percent,
    ExtraFrozeTime_Percent,
    BaseAtkRageLayer,
    CastAtkRageLayer,
    HitRageLayer,
    ShieldFromOffHandGem_Percent,
    StatsFromQuiver_Percent,
    ClickFreq_Percent,
    BlockHpRegen,

    InjuredThresholdPercent,
    ExtraMaxBlockRate_Percent,

    APFromTHSword_Percent,

    ProjectileDmg_Percent,

    TerrainDmg_Percent,
    StatsFromShield_Percent,
    CompleteArmorBreakRate_Percent,
    ExtraTerrainCnt,
    ChestsonRate_Percent,

    PetPassiveRate_Percent,//宠物技能触发机制优化
    PetExtraPropRate_Percent,//提升宠物发掘的特殊词缀的概率
    PetInitLevel,//召唤宠物的时候，宠物初始等级是玩家的等级
    PetAtkGrowth_Percent,
    PetSpdGrowth_Percent,
    PetSpeAtkGrowth_Percent,
    PetLifeGrowth_Percent,
    PetCritGrowth_Percent,
    PetDefGrowth_Percent,

    ExtraEnemyLevel,

    SkillLevelReqReduction,
    ExtraFreezeLayer,
    ClickGoldCost,
    SummonSoulPointsCost_Percent,

    CritPoisonChance_Percent,
    ExplodeRange,

    //元素技能等级
    IceSkillLevel,
    /// <summary>
    /// Per-element skill levels use the order Ice, Fire, Thunder, Dark, Chaos, a third ordering
    /// distinct from the groups above.
    /// </summary>
    FireSkillLevel,
    ThunderSkillLevel,
    DarkSkillLevel,
    ChaosSkillLevel,

    ExtraPoisonLayer,

    PetInheritAtk_Percent,

    TrinketCost_Percent,

    ProjectileBounceCnt,

    ExtraPet,

    ThornsIgnoreArmor_Percent,

    KeenEyeMaxStack,
    PetSkillLevel,

    BlockShieldRegen,
    BlockMpRegen,

    IgniteDmgReduction_Percent,

    HpPotionRegenShield_Percent,
    HpPotionPetRegen_Percent,
    MpPotionPetRegen_Percent,
    BaseAtkShieldRegen,
    BaseAtkHpCost,

    //独奏
    SoloCntBuffer,

    ClickManaCost,

    DodgeRegenShield,
    PoisonRegenShield,

    RepeatCastCount,

    ShieldPenetrate_Percent,// 护盾穿透

    ExtraDiseaseCnt,// 额外瘟疫层数

    StoryEnemyCnt,

    PetTakeDmgInstead_Percent,

    TakeLessProjectDmg_Percent,//受到的抛射物伤害降低百分比
    IgnorePhyDmg_Percent,
    IgnoreMagDmg_Percent,

    AllSkillLevel,//全技能等级
    MpAddShield_Percent,

    SurroundThreshold,

    StatsFromRing_Percent,

    TrinketSkillLevel,


    //明朝机制
    BaseAtkMpCost_Percent,
    HpOccupy_Percent,

    /// <summary>
    /// As the last member, its value is the total number of stats before it; new stats belong above
    /// it to keep that count right.
    /// </summary>
    StatsMax
}
