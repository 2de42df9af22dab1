using System;
using System.Collections.Generic;
using System.IO;
using QFramework;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// GameCore is one architecture for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots GameCore as the program joins it, with the save folder in a temp folder and the databases
/// read from src/Data, and makes a new hero the way the start screen's confirm does.
/// </summary>
public static class TestGame
{
    static TestGame()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
    }

    public static IArchitecture Core
    {
        get
        {
            IArchitecture core = GameCore.Interface;
            core.GetModel<GameDBModel>().LoadDBTask.Wait();
            return core;
        }
    }

    /// <summary>
    /// The start scene's SystemManager (modal window, Steam achievements, level-up handler), started
    /// with its inspector references as the host fills them; a later scene load keeps it.
    /// </summary>
    static void StartSystemManager()
    {
        if (SystemManager.instance != null) return;
        if (Player.HasQuit) Player.Reset();
        var go = new GameObject("SystemManager");
        go.SetActive(false);
        Placeholders.Fill(go.AddComponent<SystemManager>());
        go.SetActive(true);
        Player.Frame(0f);
    }

    /// <summary>Clears the save slots, then creates and loads a hero as SelectSaveController.ConfirmCreate does.</summary>
    public static HeroSaveData NewHero(int careerIdx = 0)
    {
        StartSystemManager();
        IArchitecture core = Core;
        Array.Clear(core.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas);
        var parts = new Dictionary<PlayerPartType, int> { { PlayerPartType.Hair, 0 }, { PlayerPartType.Eye, 0 }, { PlayerPartType.HairColor, 0 } };
        core.GetSystem<SelectSaveSystem>().CreateNewSave((PlayerSpec)(careerIdx * 7), "Tester", false, parts);
        core.GetSystem<ItemManageSystem>().InitPotions();
        core.GetSystem<QuestSystem>().GenerateMission(MissionEnum.StoryStage11);
        core.SendCommand(new InitCharacterCommand());
        core.GetSystem<QuestSystem>().RefreshQuests(QuestRefreshType.Normal);
        return core.SendQuery(new HeroSaveQuery());
    }
}
