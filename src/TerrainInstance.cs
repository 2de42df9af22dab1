/*
 * Tracks a ground effect's lifetime for a skill: each UpdateDuration call advances the timers and
 * reports whether the terrain should fire its periodic effect and whether its duration has run
 * out, while EndTerrain forces the next update to report the end.
 */
using QFramework;
using UnityEngine;

public class TerrainInstance
{
    public BattlePosition TerrainPosition;
    public SkillConfigSO TerrianConfig;
    public bool IsEndTriggerEffect;//是否是结束触发效果
    public SkillInstance Skillinstance;
    public float LifeTimer;//存活时间计时器
    private float _Duration;//持续时间
    public bool IsIntervalTriggerTerrain;//是否是间隔触发清理（如每秒触发毒圈）
    public float TriggerThrehold;//触发阈值（单位为秒）
    private float _TriggerTimer;//触发阈值计时器

    public TerrainInstance(BattlePosition position, SkillConfigSO terrainConfig,TerrainView terrainView,SkillInstance skillInstance)
    {
        TerrainPosition = position;
        TerrianConfig = terrainConfig;
        _Duration = terrainView.TerrainDuration;
        LifeTimer = 0;
        IsEndTriggerEffect = terrainView.IsEndTriggerEffect;
        Skillinstance = skillInstance;
        IsIntervalTriggerTerrain = terrainView.IsIntervalTriggerTerrain;
        TriggerThrehold = terrainView.TriggerThrehold;
    }

    /// <summary>
    /// 更新持续时间，并返回是否触发和是否结束
    /// </summary>
    /// <param name="deltaTime"></param>
    /// <param name="isTrigger">是否触发</param>
    /// <param name="isEnd">是否结束</param>
    public void UpdateDuration(float deltaTime, out bool isTrigger,out bool isEnd)
    {
        LifeTimer += deltaTime;
        isEnd = LifeTimer >= _Duration;
        isTrigger = false;
        if (IsIntervalTriggerTerrain)
        {
            // With threshold 1 and deltaTime 0.4, the third call reaches 1.2 and triggers; the
            // timer then resets to 0, dropping the extra 0.2.
            _TriggerTimer += deltaTime;
            if (_TriggerTimer >= TriggerThrehold)
            {
                isTrigger = true;
                _TriggerTimer = 0;
            }
        }
    }
    /// <summary>
    /// 强制结束地形，立即结束
    /// </summary>
    public void EndTerrain()
    {
        // Adding a full duration to a non-negative timer makes the next UpdateDuration report
        // isEnd.
        LifeTimer += _Duration;
    }
}
