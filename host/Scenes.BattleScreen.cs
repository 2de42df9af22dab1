// The start's scenes: the battle screen: click attack, potions, buffs, pets and summons in battle,
// the DPS meter, the idle panel, cooldowns, the return portal (shared/scenes/modes-battle.md 10, 12).
using UnityEngine;

public static partial class Scenes
{
    static void BattleScreenMain(MainSceneManager hub) { }

    static void BattleScreenBattle(BattleManager battle) { }

    static void BattleScreenPrefabs(ExtraPanelManager extra) { }
}
