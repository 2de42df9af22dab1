/*
 * Declares the payload structs raised for battle occurrences: enemy spawn timer and countdown
 * progress, terrain and projectile creation, item drops, kills, battle progress, and battle end.
 * Each constructor sets every field of its struct, and four structs have no fields, so their type
 * alone is the signal. Being structs, they are copied by value, but reference fields such as the
 * kill's element set still point to one shared object across copies.
 */
#nullable enable

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敌人刷新计时进度改变事件
/// </summary>
public struct EnemySpawnTimerBarProgressModifyEvent
{
    public float Progress;
    public float TimeLeft;
    /// <summary>
    /// Progress and TimeLeft are stored as given, with no clamping and no check that they agree.
    /// </summary>
    public EnemySpawnTimerBarProgressModifyEvent(float progress, float timeLeft)
    {
        Progress = progress;
        TimeLeft = timeLeft;
    }
}

/// <summary>
/// 地形生成事件
/// </summary>
public struct GenerateTerrainEffectEvent
{
    public BattleUnit Caster;
    public BattlePosition TerrainPosition;
    public TerrainInstance TerrainInstance;
    public GenerateTerrainEffectEvent(BattleUnit caster, BattlePosition position, TerrainInstance terrainIns)
    {
        Caster = caster;
        TerrainPosition = position;
        TerrainInstance = terrainIns;
    }
}

/// <summary>
/// 掉落物生成事件
/// </summary>
public struct DropItemEvent
{
    /// <summary>
    /// Holds a world-space Vector3 rather than a BattlePosition, unlike the terrain and projectile
    /// events.
    /// </summary>
    public Vector3 BattleUnitPosition;
    public Item DropItem;
    public DropItemEvent(Vector3 battleUnitPosition, Item dropItem)
    {
        BattleUnitPosition = battleUnitPosition;
        DropItem = dropItem;
    }
}

/// <summary>
/// 战斗结束事件
/// </summary>
public struct BattleFinishedEvent
{
    public bool IsSuccess;
    /// <summary>
    /// The argument named isComplete is stored as IsSuccess, so both names mean the one flag.
    /// </summary>
    public BattleFinishedEvent(bool isComplete)
    {
        IsSuccess = isComplete;
    }
}

/// <summary>
/// 倒计时改变事件
/// </summary>
public struct CountDownModifyEvent
{
    public float Progress;
    public float TimeLeft;
    public CountDownModifyEvent(float progress, float timeLeft)
    {
        Progress = progress;
        TimeLeft = timeLeft;
    }
}

/// <summary>
/// 投射物目标改变事件
/// </summary>
public struct ProjectileTargetModifyEvent
{
    public ProjectileView ProjectileView;
    public BattleUnit TargetBattleUnit;
    public ProjectileTargetModifyEvent(ProjectileView projectileView, BattleUnit targetBattleUnit)
    {
        ProjectileView = projectileView;
        TargetBattleUnit = targetBattleUnit;
    }
}

/// <summary>
/// 击杀事件
/// </summary>
public struct KillEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    public SuperNumber OverKillDamage;
    /// <summary>
    /// The set is stored by reference, not copied, so later changes to it show through every copy
    /// of the event.
    /// </summary>
    public HashSet<ElementDamageType> ElementDamageTypes;
    public SkillInstance KillSkill;

    /// <summary>
    /// A KillEvent made with new KillEvent() instead of this constructor has null units, skill and
    /// set.
    /// </summary>
    public KillEvent(BattleUnit caster, BattleUnit target, SuperNumber overKillDamage, HashSet<ElementDamageType> elemnetDamageTyps, SkillInstance killSkill)
    {
        Caster = caster;
        Target = target;
        OverKillDamage = overKillDamage;
        ElementDamageTypes = elemnetDamageTyps;
        KillSkill = killSkill;
    }
}


/// <summary>
/// 投射物生成事件
/// </summary>
public struct GenerateProjectileEvent
{
    /// <summary>
    /// Carries both the skill instance and its config asset side by side.
    /// </summary>
    public BattlePosition CasterPosition;
    public BattlePosition TargetPosition;
    public SkillInstance SkillInstance;
    public SkillConfigSO SkillConfig;
    public GenerateProjectileEvent(BattlePosition caster, BattlePosition target, SkillInstance skillInstance, SkillConfigSO skillConfig)
    {
        CasterPosition = caster;
        TargetPosition = target;
        SkillInstance = skillInstance;
        SkillConfig = skillConfig;
    }
}

/// <summary>
/// 战斗进度改变事件
/// </summary>
public struct BattleProgressModifyEvent
{
    /// <summary>
    /// This progress is an int, unlike the float progress in the timer events.
    /// </summary>
    public int Progress;
    public BattleProgressModifyEvent(int progress)
    {
        Progress = progress;
    }
}

/// <summary>
/// 战斗进度已满事件
/// </summary>
public struct BattleProgressFullEvent
{
}

/// <summary>
/// 敌人刷新计时结束事件
/// </summary>
public struct SpawnTimerBarFinishEvent
{
}

/// <summary>
/// 伤害统计新场次开始事件
/// </summary>
public struct StartSessionEvent
{
}

/// <summary>
/// 战斗重置事件
/// </summary>
public struct ResetBattleEvent
{
}
