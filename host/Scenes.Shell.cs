// The start's scenes: the hub's NPC panels for the bar and the quest board, quests, missions, guild, player info, the equipment guide, achievements, the debug panel (shared/scenes/shell-hub.md).
using UnityEngine;

public static partial class Scenes
{
    static void ShellStart(SystemManager system) { }

    static void ShellMain(MainSceneManager hub) { }

    static void ShellBattle(BattleManager battle) { }

    static void ShellPrefabs(ExtraPanelManager extra) { }
}
