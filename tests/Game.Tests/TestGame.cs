using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        Make<SystemManager>();
        Player.Frame(0f);
    }

    /// <summary>
    /// One of the scene's behaviours: on an inactive object it gets its inspector references as the
    /// host fills them and then what wire sets, and wakes when the object is activated.
    /// </summary>
    public static T Make<T>(Action<T> wire = null) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T behaviour = go.AddComponent<T>();
        Placeholders.Fill(behaviour);
        wire?.Invoke(behaviour);
        go.SetActive(true);
        return behaviour;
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

    /// <summary>A new hero in the hub, then the inputs, on host/'s scenes; the player is left running.</summary>
    public static void PlayNewHero(params string[] inputs)
    {
        string save = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid().ToString("N"));
        // A new game's save, as a new process in an empty save folder has: the tests share one
        // GameCore, whose save other tests have changed (guild entries bought, gold).
        Core.GetModel<GameCoreModel>().GameSaveData = new GameSaveData();
        Program.Run(new[]
        {
            "--save", save, "--seed", "1",
            "SelectSaveController.OnClickCreateCareer", "SelectSaveController.PickCareer:0",
            "SelectSaveController.PlayerNameInput=Tester", "SelectSaveController.ConfirmCreate", "key:Escape", "--seconds", "2",
        }.Concat(inputs).ToArray(), quit: false);
    }

    /// <summary>Quits as the player does, then leaves a fresh player loop to the other tests.</summary>
    public static void QuitPlayer()
    {
        Player.Quit();
        Player.Reset();
    }

    /// <summary>What BattleManager.Start and its InitBattle do for the loaded hero; returns the hero's unit.</summary>
    public static BattleUnit StartBattle()
    {
        IArchitecture core = Core;
        core.SendCommand(new InitBattleStatsCommand());
        var bms = core.GetSystem<BattleManageSystem>();
        bms.InitPlayerUnits();
        bms.InitBattle();
        return bms.GetPlayerUnit();
    }
}

/// <summary>
/// A test's own traces, taken away when it ends: the event handlers it registered, the scene
/// behaviours it made and the game state it started in.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly GameStates _SavedState = GameCore.GameState.Value;
    readonly List<IUnRegister> _Handlers = new List<IUnRegister>();
    readonly List<GameObject> _Made = new List<GameObject>();

    /// <summary>Listens to a game event for the rest of the test.</summary>
    protected void On<T>(Action<T> handler) => _Handlers.Add(TestGame.Core.RegisterEvent(handler));

    /// <summary>A scene behaviour (TestGame.Make), destroyed when the test ends.</summary>
    protected T Make<T>(Action<T> wire = null) where T : MonoBehaviour
    {
        T behaviour = TestGame.Make(wire);
        _Made.Add(behaviour.gameObject);
        return behaviour;
    }

    public virtual void Dispose()
    {
        _Handlers.ForEach(h => h.UnRegister());
        for (int i = _Made.Count - 1; i >= 0; i--) UnityEngine.Object.DestroyImmediate(_Made[i]);
        GameCore.GameState.Value = _SavedState;
    }
}
