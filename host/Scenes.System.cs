// The start's scenes: the system menu, settings, the encyclopedia, the modal window, tutorials
// and guidance (shared/scenes/shell-hub.md (4), (5)).
using UnityEngine;

public static partial class Scenes
{
    static void SystemStart(SystemManager system) { }

    static void SystemMain(MainSceneManager hub) { }

    static void SystemBattle(BattleManager battle) { }

    static void SystemPrefabs(ExtraPanelManager extra) { }

    // After every part has built its views (Main and Battle scenes): what points at them.
    static void SystemLate() { }
}
