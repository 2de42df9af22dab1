// The start's scenes: the blacksmith, cloak, trinket, transmog and the skill book (shared/scenes/craft-skills.md).
using UnityEngine;

public static partial class Scenes
{
    static void CraftMain(MainSceneManager hub) { }

    static void CraftBattle(BattleManager battle) { }

    static void CraftPrefabs(ExtraPanelManager extra) { }
}
