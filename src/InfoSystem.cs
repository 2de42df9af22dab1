/*
 * Picks the player stats that apply to the current game state, and sends parameterless events
 * announcing visual-effect and tier-hide changes.
 */
using UnityEngine;
using QFramework;

public class InfoSystem : AbstractSystem
{
    protected override void OnInit()
    {
    }

    public PlayerStats GetPlayerStats()
    {
        // Battle and BattleEnd read the battle model's stats; any other state reads the persistent
        // player model.
        if (GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.BattleEnd)
        {
            return this.GetModel<BattleStatsModel>().PlayerBattleStats;
        }
        else
        {
            return this.GetModel<PlayerModel>().PlayerStats;
        }
    }

    public void SetVFX()
    {
        this.SendEvent<VFXChangeEvent>();
    }

    public void SetHideTier()
    {
        this.SendEvent<TierHideEvent>();
    }
}
