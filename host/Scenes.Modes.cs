// The start's scenes: difficulty and the raid panel's modes, with their parts of the battle (shared/scenes/modes-battle.md 7, 8).
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The hub gets the statue's difficulty panel, a world difficulty display under canvas, and
    /// then every raid mode panel, bound to the raid panel's toggles.
    /// </summary>
    static void ModesMain(MainSceneManager hub, RaidEnterController raid)
    {
        DifficultyPanel(hub.StatueView);
        var world = Add<WorldDifficulty>("WorldDifficulty", canvas);
        world.DifficultyText = Text("DifficultyText", world);
        // The five colours are left at the default Color, which is all zero and therefore
        // transparent black.
        world.DifficultyColors = new Color[5];

        // The raid panel: one toggle per mode, each showing its own panel (a ToggleGroup: turning
        // one on turns the others off), and the enter button.
        var panel = raid.transform.parent;
        // The story view is looked up, including inactive children, rather than created here.
        var story = panel.GetComponentInChildren<StoryModeView>(true);
        // Entry i of contents is paired with toggle i and named after ChallengeType i, so this
        // order must follow ChallengeType's values.
        GameObject[] contents =
        {
            story.gameObject, Adventure(raid), SecretRealm(panel), Ticket(panel), Boss(panel),
            Abyss("AbyssModeView", panel, false), Abyss("DemonicAbyssModeView", panel, true),
        };
        for (int i = 0; i < raid.ModeToggles.Length; i++)
        {
            var mode = raid.ModeToggles[i];
            mode.ToggleText = ((ChallengeType)i).ToString();
            mode.ToggleContent = contents[i];
            // Only the first mode's panel starts active.
            mode.ToggleContent.SetActive(i == 0);
            mode.LockImage = Obj("Lock", mode, false);
            mode.Hint = Obj("Hint", mode, false);
        }
        ToggleGroup(raid.ModeToggles, 0);
        Story(story);
        // The enter button calls the hub's LoadBattleScene.
        BoundButton("EnterButton", panel, hub.LoadBattleScene);
    }

    // The statue's panel: five entries, each picking its level, and the confirm button.
    static void DifficultyPanel(NPCView statue)
    {
        // The statue is activated here, and a GuidanceTarget child is added under it.
        statue.gameObject.SetActive(true);
        Obj("GuidanceTarget", statue);
        var manage = statue.NPCPanel.AddComponent<DifficultManageView>();
        built.Add(manage);
        manage.DifficultEntries = Many<DifficultEntry>(5, "Difficulty", manage);
        for (int i = 0; i < manage.DifficultEntries.Length; i++)
        {
            var entry = manage.DifficultEntries[i];
            // The loop variable is copied because a for loop's variable is shared by every lambda.
            // Without the copy, each button would pick the final value of i, which is 5.
            int level = i;
            UnityEventTools.AddPersistentListener(entry.gameObject.AddComponent<Button>().onClick, () => manage.PickDifficulty(level));
            // The label text is the Difficulty enum name plus "_Name".
            Text("Name", entry).text = (Difficulty)i + "_Name";
            entry.PickedImage = Obj("Picked", entry, false);
            entry.LockImg = Obj("Lock", entry, false);
        }
        BoundButton("ConfirmButton", manage, manage.ConfirmPickDifficulty);
    }

    // A toggle on each entry whose change switches the entry, all in one toggle group.
    static void ToggleGroup(ToggleEntry[] entries, int on)
    {
        // The group is placed on the first entry's parent, so all entries are expected to share
        // that parent. The entry at index on starts switched on.
        var group = entries[0].transform.parent.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
        for (int i = 0; i < entries.Length; i++) Entry(entries[i], i, group, i == on);
    }

    // Story: the chapter list and the buttons beside it, and a button on each stage.
    static void Story(StoryModeView story)
    {
        story.ChapterDropDown = Add<TMP_Dropdown>("ChapterDropDown", story);
        UnityEventTools.AddPersistentListener(story.ChapterDropDown.onValueChanged, story.SetChapter);
        // Both buttons call ModifyChapter, with -1 for previous and +1 for next.
        story.PreiousChapterButton = BoundButton("PreviousChapter", story, () => story.ModifyChapter(-1));
        story.NextChapterButton = BoundButton("NextChapter", story, () => story.ModifyChapter(1));
        // The stage views already exist, and each gets a Button bound persistently to its
        // SetStage.
        foreach (var stage in story.StageOptionViews)
            UnityEventTools.AddPersistentListener(stage.gameObject.AddComponent<Button>().onClick, stage.SetStage);
    }

    // Adventure: RaidEnterController's own sliders, text and toggle.
    static GameObject Adventure(RaidEnterController raid)
    {
        var root = Obj("AdventurePanel", raid.transform.parent);
        Slider Slide(string name, float max, UnityAction<float> changed)
        {
            var slider = Obj(name, root.transform).AddComponent<Slider>();
            slider.maxValue = max;
            UnityEventTools.AddPersistentListener(slider.onValueChanged, changed);
            return slider;
        }
        // The slider maxima are the int value of AdventureMonsterAmountType.Many, 30 for the wave
        // interval, and the int value of AdventureMonsterLevelType.Lowest.
        raid.AdventureMonsterAmountSlider = Slide("MonsterAmount", (int)AdventureMonsterAmountType.Many, raid.OnAdventureMonsterAmountSliderChanged);
        raid.AdventureWaveIntervalSlider = Slide("WaveInterval", 30, raid.OnAdventureWaveIntervalSliderChanged);
        raid.AdventureMonsterLevelSlider = Slide("MonsterLevel", (int)AdventureMonsterLevelType.Lowest, raid.OnAdventurMonsterLevelSliderChanged);
        raid.AdventureWaveIntervalText = Text("WaveIntervalText", root.transform);
        raid.SpawnEnemyImmediateToggle = Obj("SpawnImmediate", root.transform).AddComponent<Toggle>();
        UnityEventTools.AddPersistentListener(raid.SpawnEnemyImmediateToggle.onValueChanged, raid.SpawnEnemyImmediate);
        return root;
    }

    // Secret realm: the stone slot with its picker (one slot per stone, in stone order) and the
    // reward preview (two talent-point slots, then four items).
    static GameObject SecretRealm(Transform panel)
    {
        var root = Obj("SecretRealmPanel", panel);
        var slot = Add<SecretRealmStoneSlotView>("SecretRealmStoneSlotView", root.transform);
        // These sprites are created in code and given only a name.
        slot.NormalSlotSprite = new Sprite { name = "NormalSlot" };
        slot.SecretRealmStonesPickView = Obj("StonesPickView", slot, false);
        slot.SecretRealmStonesPickSlotViews = Many<SecretRealmStonesPickSlotView>(5, "Stone", slot.SecretRealmStonesPickView.transform);
        for (int i = 0; i < 5; i++)
        {
            var stone = slot.SecretRealmStonesPickSlotViews[i];
            // Entry i takes stone type SecretRealmStone_1 + i and sprite "Stone" + (i + 1). Entry
            // 2, for example, is SecretRealmStone_3 with "Stone3".
            stone.SecretRealmStoneType = SharedCurrencyType.SecretRealmStone_1 + i;
            stone.StoneSprite = new Sprite { name = "Stone" + (i + 1) };
            stone.SecretRealmStoneCountText = Text("Count", stone);
            stone.MaskImage = Obj("Mask", stone, false);
        }
        var rewards = Add<RogueModeView>("RogueModeView", root.transform);
        rewards.Rewards = Enumerable.Range(0, 6).Select(i => Obj("Reward" + i, rewards, false)).ToArray();
        rewards.RewardDisplays = rewards.Rewards.Select(r => r.AddComponent<Image>()).ToArray();
        rewards.RewardCountTexts = rewards.Rewards.Select(r => Text("Count", r.transform)).ToArray();
        // Skip(2) gives config helpers only to the four item slots, Reward2 to Reward5.
        rewards.RewardConfigHelpers = rewards.Rewards.Skip(2).Select(r => r.AddComponent<ItemConfigHelper>()).ToArray();
        return root;
    }

    // Massacre (time-limit kill): the ticket slot a ticket is dragged or double-clicked into.
    static GameObject Ticket(Transform panel)
    {
        var root = Obj("TicketPanel", panel);
        var slot = Add<TicketSlotView>("TicketSlotView", root.transform);
        slot.TicketDisplayImage = Obj("Ticket", slot, false).AddComponent<Image>();
        slot.MonsterTypeText = Text("MonsterTypeText", slot);
        slot.MonsterLevelText = Text("MonsterLevelText", slot);
        slot.DifficultyHint = Obj("DifficultyHint", slot, false);
        return root;
    }

    // Boss mode: a head per boss (a toggle group picking it), the difficulty buttons and the drops.
    static GameObject Boss(Transform panel)
    {
        var root = Obj("BossPanel", panel);
        var boss = Add<BossModeView>("BossModeView", root.transform);
        // There are six boss heads, and the first starts on.
        boss.BossHeads = Many<ToggleEntry>(6, "Head", boss);
        ToggleGroup(boss.BossHeads, 0);
        // There are four drop images, and each gets an ItemConfigHelper on the same object.
        boss.BossDropRewardImages = Enumerable.Range(0, 4).Select(i => Obj("Drop" + i, boss).AddComponent<Image>()).ToArray();
        boss.BossDropRewardConfigHelpers = boss.BossDropRewardImages.Select(d => d.gameObject.AddComponent<ItemConfigHelper>()).ToArray();
        BoundButton("PreviousDifficulty", boss, boss.SwitchPreviousDifficulty);
        BoundButton("NextDifficulty", boss, boss.SwitchNextDifficulty);
        return root;
    }

    // Abyss and demonic abyss: the floor field with its buttons, and the ticket count.
    static GameObject Abyss(string name, Transform panel, bool demonic)
    {
        // The panel name is derived from the view name, so "AbyssModeView" becomes "AbyssPanel".
        var root = Obj(name.Replace("ModeView", "Panel"), panel);
        var abyss = Add<AbyssModeView>(name, root.transform);
        abyss.IsDemonAbyss = demonic;
        abyss.AbyssLayerInputField = Add<TMP_InputField>("AbyssLayerInputField", abyss);
        abyss.PreFloorBtn = BoundButton("PreFloor", abyss, () => abyss.ModifyAbyssFloor(-1));
        abyss.NextFloorBtn = BoundButton("NextFloor", abyss, () => abyss.ModifyAbyssFloor(1));
        // The max-floor button passes 0 to ModifyAbyssFloor, while the previous and next buttons
        // pass -1 and +1.
        abyss.CurrentMaxFloorButton = BoundButton("MaxFloor", abyss, () => abyss.ModifyAbyssFloor(0));
        abyss.AbyssTicketAmountText = Text("AbyssTicketAmountText", abyss);
        return root;
    }

    static void ModesBattle(BattleManager battle)
    {
        // The battle scene gets its own WorldDifficulty under the battle object, with IsBattle set
        // to true.
        var world = Add<WorldDifficulty>("WorldDifficulty", battle);
        world.IsBattle = true;
        world.DifficultyText = Text("DifficultyText", world);
        world.DifficultyColors = new Color[5];

        var map = Add<MapView>("Map", battle);
        map.MapSpriteRenderer = map.gameObject.AddComponent<SpriteRenderer>();
        // Each terrain gets a single named sprite.
        map.ForestSprites = new[] { new Sprite { name = "Forest" } };
        map.SandSprites = new[] { new Sprite { name = "Sand" } };
        map.CaveSprites = new[] { new Sprite { name = "Cave" } };
        map.IceSprites = new[] { new Sprite { name = "Ice" } };
        map.VolcanoSprites = new[] { new Sprite { name = "Volcano" } };

        // The chests (massacre's three, by kills, and the secret realm's), each opened by a click.
        for (int i = 0; i < battle.TreasureChests.Length; i++) Treasure(battle.TreasureChests[i], i);
        battle.SecretRealmTreasure = Obj("SecretRealmTreasure", battle, false);
        Treasure(battle.SecretRealmTreasure, 0);

        // Each abyss effect slot shows its own effect; the demonic abyss has its one.
        for (int i = 0; i < battle.AbyssEffectSlots.Length; i++) battle.AbyssEffectSlots[i].AbyssEffectType = (AbyssEffectType)i;
        // The demonic abyss effect is a separate slot, created hidden and flagged with
        // IsDemonAbyssEffect.
        var demon = Add<AbyssEffectSlotView>("DemonAbyssEffect", battle, false);
        demon.IsDemonAbyssEffect = true;
        battle.DemonAbyssEffect = demon.gameObject;

        foreach (var selection in battle.SecretRealmSelectionViews)
        {
            selection.SecretRealmChallengeTypeText = Text("SecretRealmChallengeTypeText", selection);
            selection.NegativeEffectText = Text("NegativeEffectText", selection);
            // Each selection gets a Button bound persistently to its OnSelectSecretRealm.
            UnityEventTools.AddPersistentListener(selection.gameObject.AddComponent<Button>().onClick, selection.OnSelectSecretRealm);
        }
    }

    static void Treasure(GameObject chest, int index)
    {
        // The view goes on the chest itself and is registered in built. The chest's own transform
        // is the drop point, and a new Animator on the chest is its animator.
        var treasure = chest.AddComponent<TreasureView>();
        built.Add(treasure);
        treasure.TreasureIndex = index;
        treasure.DropTransform = chest.transform;
        treasure.TressureAnimator = chest.AddComponent<Animator>();
    }

}
