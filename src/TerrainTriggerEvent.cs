/*
 * Defines the trigger and end events for placed terrain and the view that reacts to them.
 * InitTerrain binds a TerrainView to a battle position and a terrain instance, builds its own
 * skill instance and may scale the effect. Start then listens for both events and acts only on
 * those matching that position and instance. A trigger casts the skill again; an end optionally
 * spawns an end effect and finishes this view.
 */
using System;
using QFramework;
using UnityEngine;

public struct TerrainTriggerEvent
{
    public BattlePosition Position;
    public TerrainInstance TerrainIns;
    public TerrainTriggerEvent(BattlePosition position, TerrainInstance terrainIns)
    {
        Position = position;
        TerrainIns = terrainIns;
    }
}
public struct TerrainEndEvent
{
    public BattlePosition Position;
    public TerrainInstance TerrainIns;

    public TerrainEndEvent(BattlePosition position, TerrainInstance terrainIns)
    {
        Position = position;
        TerrainIns = terrainIns;
    }
}

public class TerrainView : SkillEffectView
{
    public BattlePosition TerrainPosition;
    public TerrainInstance TerrainIns;
    public GameObject TerrainEndEffect;
    public float TerrainDuration;
    public bool IsEndTriggerEffect;
    public bool IsIntervalTriggerTerrain;
    [ConditionalField("IsIntervalTriggerTerrain", true)]
    public float TriggerThrehold;

    /// <summary>
    /// Sets TerrainPosition and TerrainIns, which the event handlers registered in Start use for
    /// matching.
    /// </summary>
    public void InitTerrain(BattleUnitDisplay targetDisplay, TerrainInstance terrainIns)
    {

        _TargetDisplay = targetDisplay;
        TerrainPosition = targetDisplay.BattlePosition;
        TerrainIns = terrainIns;
        // The terrain gets a fresh ActiveSkill instance of its configured skill at the source
        // skill's RealLevel, keeping the source's auto-release flag and support gems.
        SkillInstance = new SkillInstance(terrainIns.TerrianConfig.SkillID, terrainIns.Skillinstance.RealLevel, SkillType.ActiveSkill, terrainIns.Skillinstance.IsAutoRelease);
        SkillInstance.CopySupportGems(terrainIns.Skillinstance);
        if (this.GetSystem<SkillSystem>().GetSkillConfig(SkillInstance.SkillID).Tags.Contains(SkillTag.AreaOfEffect))
        {
            // The area scale is the player's area range percent, times 1.5 for ExpandSup and 0.6
            // for FocusSup. For example, 120% with both gems gives 1.2*1.5*0.6 = 1.08.
            float multi = this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.AreaEffectRange_Percent) / 100f;
            if (SkillInstance.ContainsSupportGem(SupportGemDB.ExpandSup))
            {
                multi *= 1.5f;
            }

            if (SkillInstance.ContainsSupportGem(SupportGemDB.FocusSup))
            {
                multi *= 0.6f;
            }
            EffectTransform.localScale *= multi;
        }
    }

    void Start()
    {


        base.Start();
        this.RegisterEvent<TerrainTriggerEvent>(e =>
        {
            if (e.Position == TerrainPosition && e.TerrainIns == TerrainIns)
            {
                CastSkill();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<TerrainEndEvent>(e =>
        {

            if (e.Position == TerrainPosition && e.TerrainIns == TerrainIns)
            {
                if (TerrainEndEffect != null)
                {
                    // The end effect spawns at this view's position. If it has a SkillEffectView,
                    // it is initialized with the same caster, target and skill instance. This view
                    // finishes in both branches.
                    var endEffect = Instantiate(TerrainEndEffect, transform.position, Quaternion.identity);

                    var skiView = endEffect.GetComponent<SkillEffectView>();
                    if (skiView != null)
                    {
                        skiView.Init(_Caster, _TargetDisplay, SkillInstance);
                    }

                    EffectFinished();

                }
                else
                {
                    EffectFinished();
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
}
