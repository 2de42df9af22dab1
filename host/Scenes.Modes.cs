// The start's scenes: difficulty, the raid panel's modes, the battle screen: click attack, potions, buffs, pets in battle, DPS, idle options, cooldowns, soul skills (shared/scenes/modes-battle.md).
using UnityEngine;

public static partial class Scenes
{
    static void ModesMain(MainSceneManager hub, RaidEnterController raid) { }

    static void ModesBattle(BattleManager battle) { }

    static void ModesPrefabs(ExtraPanelManager extra) { }
}
