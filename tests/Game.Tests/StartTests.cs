/*
 * Boots the whole game through Program.Run with a scripted list of UI actions and time steps, from
 * creating a career to loading a story battle, then checks the battle model through
 * GameCore.Interface.
 */
using System;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The start: host/ boots the game from StartScene as the Unity player does.</summary>
public class StartTests
{
    [Fact]
    public void ANewHeroEntersTheFirstStoryStageAndMeetsItsFirstWave()
    {
        // A fresh folder in the temp directory keeps this run's save apart from any other run's.
        string save = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
        // GameState is static, so the test saves it here and restores it in finally for the other
        // tests.
        GameStates state = GameCore.GameState.Value;
        try
        {
            Program.Run(new[]
            {
                "--save", save, "--seed", "1",
                "SelectSaveController.OnClickCreateCareer", "SelectSaveController.PickCareer:0",
                "SelectSaveController.PlayerNameInput=Tester", "SelectSaveController.ConfirmCreate", "key:Escape",
                "--seconds", "2", "PortalView.OnPointerClick", "StageOptionView#0.SetStage", "MainSceneManager.LoadBattleScene",
                "--seconds", "5",
            }, quit: false);

            IArchitecture core = GameCore.Interface;
            var battle = core.GetModel<BattleStatsModel>();
            Assert.Equal(ChallengeType.Story, battle.ChallengeType);
            Assert.Equal("Tester", core.SendQuery(new HeroSaveQuery()).PlayerName);
            // Entries in PlayerUnits may be null, so each entry is checked for null before it is
            // read.
            Assert.Contains(battle.PlayerUnits, u => u != null && u.UnitType == BattleUnitType.Player && u.IsAlive);
            Assert.Contains(battle.EnemyUnits, u => u != null && u.UnitType == BattleUnitType.Enemy);
        }
        finally
        {
            // Quits as the player does, then leaves a fresh player loop to the other tests.
            Player.Quit();
            Player.Reset();
            GameCore.GameState.Value = state;
        }
    }
}
