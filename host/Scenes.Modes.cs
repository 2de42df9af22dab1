// The start's scenes: difficulty and the raid panel's modes, with their parts of the battle (shared/scenes/modes-battle.md 7, 8).
using UnityEngine;

public static partial class Scenes
{
    static void ModesMain(MainSceneManager hub, RaidEnterController raid) { }

    static void ModesBattle(BattleManager battle) { }

    static void ModesPrefabs(ExtraPanelManager extra) { }
}
