// The start's scenes: the bag, selling, filters, tooltips and shops (shared/scenes/items.md).
using UnityEngine;

public static partial class Scenes
{
    static void ItemsMain(MainSceneManager hub) { }

    static void ItemsBattle(BattleManager battle) { }

    static void ItemsPrefabs(ExtraPanelManager extra) { }
}
