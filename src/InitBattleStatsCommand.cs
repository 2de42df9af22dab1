/*
 * Resets BattleStatsModel for a new battle. It empties the unit slots and terrain effect lists
 * without resizing them, then rebuilds the battle stats from the player's stats; in limited-time
 * kill mode it also applies the ticket's prefix stats.
 */
using QFramework;
public class InitBattleStatsCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        //初始化战斗数据
        var battleModel = this.GetModel<BattleStatsModel>();
        //阵亡之后创建的血条不销毁，导致出错。故在初始化又把数组填补空位.
        for (int i = 0; i < battleModel.PlayerUnits.Length; i++)
        {
            battleModel.PlayerUnits[i] = null;
        }
        for (int i = 0; i < battleModel.EnemyUnits.Length; i++)
        {
            battleModel.EnemyUnits[i] = null;
        }
        for (int i = 0; i < battleModel.TerrainEffectInstances.Length; i++)
        {
            battleModel.TerrainEffectInstances[i].Clear();
        }
        // The prefix effects must be applied after this assignment, because it replaces
        // PlayerBattleStats with a new object built from the player's stats.
        battleModel.PlayerBattleStats = new PlayerStats(this.GetModel<PlayerModel>().PlayerStats);

        //限时击杀
        if (battleModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            for(int i = 0; i < battleModel.MassarceTicket.PrefixStats.Count;i++)
            {
                battleModel.PlayerBattleStats.ApplyEffect(battleModel.MassarceTicket.PrefixStats[i]);
            }
        }
    }
}
