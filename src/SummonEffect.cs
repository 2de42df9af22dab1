/*
 * Spawns summoned units. For player-side casters, the count can grow through the AnotherBanner
 * effect on banner skills and through the CellDivisionSup support gem. The training dummy is only
 * summoned when no living one exists. The skill's soul point cost is split across the spawn
 * positions, and each spawn happens only if enough unused soul points remain. Enemy-side casters
 * summon the configured amount at random empty positions, at no cost, as enemy summons.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

[System.Serializable]
public class SummonEffect : SkillEffect
{
    public int SummonUnitID;
    public int SummonAmount = 1;
    public int SummonDuration; //仅作用于敌方召唤物，作为存续时间

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        // The caster's display side decides which branch runs.
        bool isPlayerUnit = caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        int amount = SummonAmount;

        if (isPlayerUnit)
        {
            //消耗灵魂之力
            int curCost = this.GetSystem<SkillSystem>().GetSkillCost(skillInstance, caster.UnitStats).SoulPointCost;

            //如果有旌旗，则召唤物+1
            if (this.GetSystem<InfoSystem>().GetPlayerStats().SpecialEffects.Contains(SpecialEffectType.AnotherBanner))
            {
                if (this.GetSystem<SkillSystem>().IsBannerSkill(skillInstance))
                {
                    amount += 1;
                }
            }

            //方块超频残料支持宝石效果
            if (skillInstance.ContainsSupportGem(SupportGemDB.CellDivisionSup))
            {
                amount += 1;
            }

            //如果是训练假人则进入特殊召唤流程
            BattleUnitType unitType = BattleUnitType.PlayerSummon;
            if (skillInstance.SkillID == SkillDB.TrainingDummy)
            {
                unitType = BattleUnitType.Dummy;

                //如果已经存在，则不召唤
                if (this.GetModel<BattleStatsModel>().DummyUnit != null && this.GetModel<BattleStatsModel>().DummyUnit.IsAlive)
                {
                    return;
                }
            }

            //我方召唤物无需选择位置
            int[] positions = unitType == BattleUnitType.Dummy ? new int[1] : battleManageSystem.NRandomEmptyPosition(amount, true);

            PlayerModel playerModel = this.GetModel<PlayerModel>();

            for (int i = 0; i < positions.Length; i++)
            {
                //计算召唤消耗
                int realCost = curCost / (positions.Length - i);

                if (SummonUnitID == UnitDB.Shadow)
                {
                    realCost = 0;   //影子值召唤不消耗灵魂力量
                }

                //如果剩余灵魂值充足，则可以继续召唤
                if (playerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - playerModel.UsedSoulPoint >= realCost)
                {
                    //消费掉灵魂之力
                    battleManageSystem.ModifyUsedSoulPoint(realCost);
                    curCost -= realCost;
                    //召唤出对应数量的单位
                    battleManageSystem.SpawnUnit(SummonUnitID, positions[i], unitType, skillInstance.RealLevel, SummonDuration, caster, realCost, skillInstance);
                }

            }
        }
        else
        {
            //敌方则召唤到随机位置
            int[] positions = battleManageSystem.NRandomEmptyPosition(amount, false);

            for (int i = 0; i < positions.Length; i++)
            {
                //召唤出对应数量的单位
                battleManageSystem.SpawnUnit(SummonUnitID, positions[i], BattleUnitType.EnemySummon, skillInstance.RealLevel, SummonDuration, caster, 0, skillInstance);
            }
        }
    }
}
