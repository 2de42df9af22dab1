// The start's scenes: talents, career trees, the star map, pets, fusion and expedition (shared/scenes/talents-pets.md).
using UnityEngine;

public static partial class Scenes
{
    static void PetsMain(MainSceneManager hub) { }

    static void PetsBattle(BattleManager battle) { }

    static void PetsPrefabs(ExtraPanelManager extra) { }
}
