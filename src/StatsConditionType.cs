/// <summary>
/// Enumerates the conditions a stat can depend on, such as health state, equipped weapon, shield,
/// potion use, enemy status and per-attribute scaling. None is zero, and the rest number upward in
/// declaration order.
/// </summary>
public enum StatsConditionType
 {
    None = 0,

    Healthy,
    Injured,

    NoWeapon,

    EquipHammer,
    EquipGiantSword,
    EquipShield,
    EquipSword,
    EquipSpear,
    EquipFlail,
    EquipBow,
    EquipWand,
    EquipStaff,
    EquipSingleHandWeapon,
    EquipTwoHandWeapon,
    EquipDagger,
    EquipStick,
    EquipCrossbow,
    DualWield,

    ShieldActive,
    ShieldInactive,

    WhenUsingHpPotion,
    WhenUsingMpPotion,
    WhenUsingPotion,

    HighMP,
    LowMP,

    WhenUsingBaseAtk,

    WhenUsingCastAtk,

    Projectile,

    Pet,

    Summon,

    BeControlled,

    RageActive,

    ThisEquipment,

    Surrounded,

    Solo,

    PetOnField,

    FullHealth,

    VsStunTarget,
    VsCArmorBreakTarget,
    VsFrozeTarget,
    VsIgniteTarget,
    VsPoisonTarget,
    VsBleedTarget,
    VsThunderTarget,

    TargetOnTerrain,

    NoPet,

    Terrain,

    IsIgnite,

    WhenUsingHpToCast,

    HasBuff,

    MagicSurgeActive,

    VsDarknessTarget,

    EquipOneSHWeapon,

    KeenEyeActive,
    NonFullHealth,

    EquipTHAndShield,

    VsEnhanceEnemy,

    PerEpic,

    BeFrozen,

    PerStr,
    PerDex,
    PerInt,

    /// <summary>
    /// As the last member, its value equals the count of members before it, so it can bound loops
    /// or size arrays; new conditions belong above it.
    /// </summary>
    StatsConditionTypeMax
    
}
