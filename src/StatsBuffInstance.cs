/*
 * Runtime stat buff that turns each config of its StatBuffSO into a StatsModifier at the
 * instance's level and layer. UnitBuffs pushes these into the owner's stats.
 */
using System.Collections.Generic;

public class StatsBuffInstance : BuffInstance
{
    public List<StatsModifier> StatsModifiers;

    public StatsBuffInstance(BattleUnit caster, StatBuffSO buffSO, SkillInstance addBuffSkill = null,
        float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.StatsBuff;
        StatsModifiers = new List<StatsModifier>();
        // Keeps the asset's config order, which RefreshBuff relies on when it pairs modifiers by
        // index.
        foreach (var config in buffSO.StatModifierConfigs)
        {
            StatsModifiers.Add(new StatsModifier(config, BuffLevel, layer));
        }
    }
}
