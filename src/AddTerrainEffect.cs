using System;
using QFramework;

/// <summary>
/// Creates the terrain skill TerrainSkillID at the hit unit's position.
/// </summary>
[Serializable]
public class AddTerrainEffect : SkillEffect
{
    public int TerrainSkillID;  //地形技能ID

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        SkillConfigSO terrainConfig = this.GetSystem<SkillSystem>().GetSkillConfig(TerrainSkillID);
        this.GetSystem<BattleManageSystem>().GenerateTerrainEffect(caster, targetDisplay.BattlePosition, terrainConfig, skillInstance);
    }
}
