/*
 * Runs the mode pickers and the save round trip through the architecture returned by
 * TestGame.Core, and every test loads a fresh hero with TestGame.NewHero, some after Player.Reset.
 * Where a picker raises an event, the test registers a listener and removes it in a finally block,
 * so a failed assertion leaves no listener to record events from later tests. State that outlives
 * a test, such as story unlock info, GameCore.GameState and the UNITY_APP_VERSION variable, is
 * saved and put back around the code that changes it. The save tests write with SaveGameCommand,
 * read with SaveUtils.LoadGame and compare field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The mode pickers (difficulty, story stage, massacre ticket, secret realm) driven through the
/// views and commands the game calls, and the save written by SaveGameCommand and read back by
/// SaveUtils.
/// </summary>
public class ModeSaveTests
{
    /// <summary>
    /// A new GameObject is active, so each activeSelf assertion on these objects reads the last
    /// SetActive call made by the view.
    /// </summary>
    static GameObject Shown() => new GameObject();
    /// <summary>
    /// Gives view fields typed as a component, such as an Image, a real object whose gameObject the
    /// assertions can read.
    /// </summary>
    static TC With<TC>() where TC : Component => new GameObject().AddComponent<TC>();

    /// <summary>
    /// A new hero has Easy and Normal open and Hard locked. A click only moves the highlight, while
    /// confirming writes the hero and player models, raises one event and hides the panel.
    /// </summary>
    [Fact]
    public void DifficultyPanelPicksOnlyUnlockedLevels()
    {
        Player.Reset();
        IArchitecture core = TestGame.Core;
        HeroSaveData hero = TestGame.NewHero();
        // The assertions read entries[0], [1] and [2] for Easy, Normal and Hard, so the five
        // entries must sit in the same order as the Difficulty values passed to PickDifficulty.
        var entries = Enumerable.Range(0, 5).Select(_ => TestGame.Make<DifficultEntry>(e => { e.PickedImage = Shown(); e.LockImg = Shown(); })).ToArray();
        var panel = TestGame.Make<DifficultManageView>(v => v.DifficultEntries = entries);
        // Start is called by hand here. It must run before the lock and highlight assertions,
        // because it sets the lock images and marks Easy as the current pick.
        panel.Start();
        Assert.False(entries[1].LockImg.activeSelf);
        Assert.True(entries[2].LockImg.activeSelf);
        Assert.True(entries[0].PickedImage.activeSelf);

        var picked = new List<Difficulty>();
        IUnRegister listener = core.RegisterEvent<PickDifficultyEvent>(e => picked.Add(e.SelectDifficulty));
        try
        {
            // Hard is still locked on a new hero: the click is ignored.
            panel.PickDifficulty((int)Difficulty.Hard);
            Assert.Equal(Difficulty.Easy, panel.SelectDifficulty);
            Assert.False(entries[2].PickedImage.activeSelf);

            panel.PickDifficulty((int)Difficulty.Normal);
            Assert.True(entries[1].PickedImage.activeSelf);
            Assert.False(entries[0].PickedImage.activeSelf);
            // The hero still holds Easy after the Normal click, because only ConfirmPickDifficulty
            // writes the choice.
            Assert.Equal(Difficulty.Easy, hero.SelectedDifficulty);
            panel.ConfirmPickDifficulty();
        }
        finally
        {
            listener.UnRegister();
        }

        var player = core.GetModel<PlayerModel>();
        Assert.Equal(Difficulty.Normal, hero.SelectedDifficulty);
        Assert.Equal(Difficulty.Normal, player.WorldDifficulty);
        // The list holds a single Normal: neither the ignored Hard click nor the highlight change
        // raised an event.
        Assert.Equal(new[] { Difficulty.Normal }, picked);
        Assert.False(panel.gameObject.activeSelf);
        // The difficulty's stats entry (modifier 638 + level) is applied to the player at once.
        StatsEntry entry = player.PlayerStats.DifficultyStatsEntry;
        Assert.NotNull(entry);
        Assert.Equal(639, entry.StatsID);
    }

    [Fact]
    public void StoryStagesPickedWithinTheUnlockedChapters()
    {
        Player.Reset();
        IArchitecture core = TestGame.Core;
        // The unlock info belongs to the game save and outlives this test, so both fields are
        // stored and restored in finally. They are set to chapter 0, stage 2 because the helper's
        // assertions expect that state.
        var unlock = core.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo;
        (int chapter, int stage) = (unlock.UnlockedStoryChapter, unlock.UnlockedStoryStage);
        (unlock.UnlockedStoryChapter, unlock.UnlockedStoryStage) = (0, 2);
        try
        {
            PickStoryStages(core, unlock);
        }
        finally
        {
            (unlock.UnlockedStoryChapter, unlock.UnlockedStoryStage) = (chapter, stage);
        }
    }

    /// <summary>
    /// Starts with only chapter 0 open, up to stage 2, and raises the unlocked chapter to 1 partway
    /// through. The caller's finally puts both values back.
    /// </summary>
    static void PickStoryStages(IArchitecture core, GameUnlockInfo unlock)
    {
        TestGame.NewHero();
        var story = core.GetModel<BattleStatsModel>();
        // Loading the hero puts it on the furthest unlocked stage.
        Assert.Equal(0, story.StoryModeInfo.CurrentStoryChapter);
        Assert.Equal(2, story.StoryModeInfo.CurrentStoryStage);

        // LockedImage is an Image, so its visibility is read through its gameObject, while
        // SelectedImage is a plain GameObject.
        var stages = Enumerable.Range(0, 5).Select(_ => TestGame.Make<StageOptionView>(s =>
        {
            s.LockedImage = With<Image>();
            s.SelectedImage = Shown();
        })).ToArray();
        var view = TestGame.Make<StoryModeView>(v =>
        {
            v.StageOptionViews = stages;
            // The scene binds the dropdown to SetChapter.
            v.ChapterDropDown.onValueChanged.AddListener(v.SetChapter);
        });
        // Advancing one frame lets the view set itself up before the dropdown, locks, arrows and
        // hint text are read.
        Player.Frame(0.02f);
        // With only chapter 0 open, the dropdown holds a single option.
        Assert.Single(view.ChapterDropDown.options);
        // Stages past the unlocked one are locked in the furthest chapter.
        Assert.Equal(new[] { false, false, false, true, true }, stages.Select(s => s.LockedImage.gameObject.activeSelf));
        Assert.True(stages[2].SelectedImage.activeSelf);
        Assert.False(view.NextChapterButton.interactable);
        // The hint key is one above the stage index: stage 2 shows EnemyLevelHint3, and after
        // picking stage 1 the text becomes EnemyLevelHint2.
        Assert.Equal("EnemyLevelHint3", view.EnemyLevelInfoText.text);

        // SetStage is what a stage button calls. It writes the stage into StoryModeInfo and moves
        // the highlight from stage 2 to stage 1.
        stages[1].SetStage();
        Assert.Equal(1, story.StoryModeInfo.CurrentStoryStage);
        Assert.True(stages[1].SelectedImage.activeSelf);
        Assert.False(stages[2].SelectedImage.activeSelf);
        Assert.Equal("EnemyLevelHint2", view.EnemyLevelInfoText.text);

        // The next-chapter arrow cannot go past the last unlocked chapter.
        view.ModifyChapter(1);
        Assert.Equal(0, story.StoryModeInfo.CurrentStoryChapter);
        Assert.Equal(1, story.StoryModeInfo.CurrentStoryStage);

        // Once a later chapter is open every stage of this one is; choosing a chapter starts it at stage 1.
        unlock.UnlockedStoryChapter = 1;
        // Calling SetChapter does what the dropdown listener bound above would do on a change.
        view.SetChapter(0);
        Assert.Equal(0, story.StoryModeInfo.CurrentStoryStage);
        Assert.All(stages, s => Assert.False(s.LockedImage.gameObject.activeSelf));
        Assert.True(view.NextChapterButton.interactable);
        // Chapter 0 is the first chapter, so the previous arrow stays off, while the next arrow
        // turns on once chapter 1 is open.
        Assert.False(view.PreiousChapterButton.interactable);
    }

    [Fact]
    public void MassacreTicketPickedAndReleased()
    {
        IArchitecture core = TestGame.Core;
        TestGame.NewHero();
        var player = core.GetModel<PlayerModel>();
        var items = core.GetSystem<ItemManageSystem>();
        // A loaded hero has no ticket chosen, so a massacre cannot start without picking one.
        Assert.Equal(-1, player.MassarceModeInfo.SelectedTicketIndex);

        // Both tickets are made with different last arguments, so the selected one can be told
        // apart by its fields.
        var first = (MassarceTicket)items.GenerateItem(ItemDB.MassarceTicket, 1, 20);
        var second = (MassarceTicket)items.GenerateItem(ItemDB.MassarceTicket, 1, 40);
        items.AddItem(first, 1);
        items.AddItem(second, 1);
        InventorySlot[] slots = items.GetInventory(InventoryType.Inventory).Slots;
        // SetMassarceTicketCommand takes an inventory slot index, not an item, so the slots
        // holding each ticket are found first.
        int a = Array.FindIndex(slots, s => s.Item == first);
        int b = Array.FindIndex(slots, s => s.Item == second);
        Assert.True(a >= 0 && b >= 0);

        var shown = new List<MassarceTicket>();
        IUnRegister listener = core.RegisterEvent<MassarceTicketModifyEvent>(e => shown.Add(e.MassarceTicket));
        try
        {
            // Choosing a ticket locks the slot that holds it.
            core.SendCommand(new SetMassarceTicketCommand(a));
            Assert.True(slots[a].IsLocked);
            // Picking the same ticket again keeps its slot locked.
            core.SendCommand(new SetMassarceTicketCommand(a));
            Assert.True(slots[a].IsLocked);

            // Switching tickets unlocks slot a and locks slot b, so the two are never locked
            // together here.
            core.SendCommand(new SetMassarceTicketCommand(b));
            Assert.False(slots[a].IsLocked);
            Assert.True(slots[b].IsLocked);
            Assert.Equal(b, player.MassarceModeInfo.SelectedTicketIndex);
            // The chosen ticket is checked field by field against the second ticket.
            Assert.Equal(second.EnemyLevel, player.MassarceModeInfo.MassarceTicket.EnemyLevel);
            Assert.Equal(second.MonsterType, player.MassarceModeInfo.MassarceTicket.MonsterType);

            // Dragging the ticket off the slot, or leaving the raid panel, releases it.
            core.SendCommand(new SetMassarceTicketCommand(-1));
        }
        finally
        {
            listener.UnRegister();
        }
        Assert.False(slots[b].IsLocked);
        Assert.Equal(-1, player.MassarceModeInfo.SelectedTicketIndex);
        Assert.Null(player.MassarceModeInfo.MassarceTicket);
        // Each command raised one event: two for a, including the repeat, one for b, and a null
        // for the release with -1.
        Assert.Equal(new[] { first, first, second, null }, shown);
        // Releasing clears only the lock and the selection, and the ticket stays in its slot.
        Assert.Same(second, slots[b].Item);
    }

    [Fact]
    public void SecretRealmStoneAndChallengePicked()
    {
        Player.Reset();
        IArchitecture core = TestGame.Core;
        TestGame.NewHero();
        var battle = core.GetModel<BattleStatsModel>();
        // Only stone 2 is owned, one of it. Stone 1 has none, so its view shows the mask and
        // ignores the click below.
        core.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.SecretRealmStone_2, 1);

        SecretRealmStonesPickSlotView Stone(SharedCurrencyType type) => TestGame.Make<SecretRealmStonesPickSlotView>(v =>
        {
            v.SecretRealmStoneType = type;
            v.MaskImage = Shown();
        });
        var none = Stone(SharedCurrencyType.SecretRealmStone_1);
        var owned = Stone(SharedCurrencyType.SecretRealmStone_2);
        Assert.True(none.MaskImage.activeSelf);
        Assert.False(owned.MaskImage.activeSelf);

        // A null event is enough here. A click on an unowned stone leaves the selection at None.
        none.OnPointerClick(null);
        Assert.Equal(SharedCurrencyType.None, battle.SecretRealmModeInfo.SecretRealmStoneType);
        owned.OnPointerClick(null);
        Assert.Equal(SharedCurrencyType.SecretRealmStone_2, battle.SecretRealmModeInfo.SecretRealmStoneType);
        // Picking spends nothing; the stone is paid when the run's rewards are concluded.
        Assert.Equal(1, core.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.SecretRealmStone_2)));

        var choice = TestGame.Make<SecretRealmSelectionView>();
        choice.SetSecretRealmSelectionTexts(SecretRealmChallengeType.Massacre, new SecretRealmNegative(true, SkillDB.SecretRealmWeak));
        Assert.Equal("SecretRealm_Massacre", choice.SecretRealmChallengeTypeText.text);

        int selected = 0;
        // GameCore.GameState is reached through the type, so it lasts beyond this test. Its value
        // is kept and restored in finally.
        GameStates state = GameCore.GameState.Value;
        IUnRegister listener = core.RegisterEvent<SecretRealmSelectedEvent>(e => selected++);
        try
        {
            // A choice only counts while the battle is being prepared.
            GameCore.GameState.Value = GameStates.Battle;
            // During Battle the choice is dropped: no event is raised and ChallengeType stays
            // None.
            choice.OnSelectSecretRealm();
            Assert.Equal(SecretRealmChallengeType.None, battle.SecretRealmModeInfo.ChallengeType);
            GameCore.GameState.Value = GameStates.PrepareBattle;
            choice.OnSelectSecretRealm();
        }
        finally
        {
            listener.UnRegister();
            GameCore.GameState.Value = state;
        }
        // The single event came from the PrepareBattle call only.
        Assert.Equal(1, selected);
        Assert.Equal(SecretRealmChallengeType.Massacre, battle.SecretRealmModeInfo.ChallengeType);
        // Drawbacks compare by value, which is how the next round's offers leave out the active ones.
        Assert.Contains(new SecretRealmNegative(true, SkillDB.SecretRealmWeak), battle.SecretRealmModeInfo.NegativeEffects);
        // The same skill with a different first flag is not found, so equality depends on both
        // fields.
        Assert.DoesNotContain(new SecretRealmNegative(false, SkillDB.SecretRealmWeak), battle.SecretRealmModeInfo.NegativeEffects);
    }

    [Fact]
    public void SaveWrittenAndLoadedBack()
    {
        IArchitecture core = TestGame.Core;
        HeroSaveData hero = TestGame.NewHero(1);
        var game = core.GetModel<GameCoreModel>();
        var items = core.GetSystem<ItemManageSystem>();
        var battle = core.GetModel<BattleStatsModel>();
        int idx = core.GetModel<PlayerModel>().SelectSaveIdx;

        var sword = (Equipment)items.GenerateItem(72, 1, 30);
        var ticket = (MassarceTicket)items.GenerateItem(ItemDB.MassarceTicket, 1, 25);
        items.AddItem(sword, 1);
        items.AddItem(ticket, 1);
        items.ModifySharedCurrency(SharedCurrencyType.SecretRealmStone_1, 3);
        items.ModifySharedCurrency(SharedCurrencyType.Experience, 5000);
        core.SendCommand(new PickDifficultyCommand(Difficulty.Normal));
        // The battle-end toggles as IdleBattleView sends them, per mode.
        var battleSystem = core.GetSystem<BattleManageSystem>();
        // Both toggles act on the mode in battle.ChallengeType, so it is set before each call.
        // Abyss gets AutoChallenge, Adventure gets AutoRepeat, and the boss option, never set,
        // must load as None.
        battle.ChallengeType = ChallengeType.Abyss;
        battleSystem.ModifyAutoNextStage(true);
        battle.ChallengeType = ChallengeType.Adventure;
        battleSystem.ModifyAutoRepeatStage(true);
        // The settings panel writes straight into the save.
        game.GameSaveData.Settings.MusicVolume = 42;
        game.GameSaveData.Settings.IsCameraShakeDisabled = true;
        game.GameSaveData.Settings.SuperNumberShowType = SuperNumberShowType.Scientific;
        // The level is read before saving and must come back equal, and it is checked to be above
        // 1 so the round trip is tested on a value other than the start.
        int level = hero.HeroLevel.CurLevel;
        Assert.True(level > 1);

        core.SendCommand(new SaveGameCommand());
        GameSaveData loaded = core.GetUtility<SaveUtils>().LoadGame();

        // NotSame shows the values checked below come from the loaded data, not from the live save
        // object.
        Assert.NotSame(game.GameSaveData, loaded);
        HeroSaveData back = loaded.HeroSaveDatas[idx];
        Assert.NotNull(back);
        Assert.Equal("Tester", back.PlayerName);
        Assert.Equal(hero.Career, back.Career);
        Assert.Equal(level, back.HeroLevel.CurLevel);
        Assert.Equal(Difficulty.Normal, back.SelectedDifficulty);
        Assert.Equal(BattleEndOperation.AutoChallenge, back.IdleOptionInfo.AbyssBattleEndOperation);
        Assert.Equal(BattleEndOperation.AutoRepeat, back.IdleOptionInfo.BattleEndOperation);
        Assert.Equal(BattleEndOperation.None, back.IdleOptionInfo.BossBattleEndOperation);
        Assert.Equal(3, loaded.GetSharedCurrency(SharedCurrencyType.SecretRealmStone_1));

        InventorySlot[] bag = back.Inventory.Slots;
        // Single fails if the load drops or duplicates the equipment, and likewise for the ticket
        // below.
        var swordBack = bag.Select(s => s.Item).OfType<Equipment>().Single();
        Assert.Equal(sword.ItemID, swordBack.ItemID);
        Assert.Equal(sword.GetTier(), swordBack.GetTier());
        Assert.Equal(sword.GetQuality(), swordBack.GetQuality());
        var ticketBack = bag.Select(s => s.Item).OfType<MassarceTicket>().Single();
        Assert.Equal(ticket.EnemyLevel, ticketBack.EnemyLevel);
        Assert.Equal(ticket.MonsterType, ticketBack.MonsterType);
        // The stored ItemCount has to agree with the number of filled slots after loading.
        Assert.Equal(back.Inventory.ItemCount, bag.Count(s => s.Item != null));

        Assert.Equal(42, loaded.Settings.MusicVolume);
        Assert.True(loaded.Settings.IsCameraShakeDisabled);
        Assert.Equal(SuperNumberShowType.Scientific, loaded.Settings.SuperNumberShowType);

        // Entering the loaded hero brings its difficulty back into play.
        game.GameSaveData = loaded;
        // InitCharacterCommand reads the swapped-in save, so WorldDifficulty coming back as Normal
        // shows the loaded field was used.
        core.SendCommand(new InitCharacterCommand());
        Assert.Equal(Difficulty.Normal, core.GetModel<PlayerModel>().WorldDifficulty);
    }

    [Fact]
    public void LoadFallsBackToBackupAndMigratesOldVersions()
    {
        IArchitecture core = TestGame.Core;
        HeroSaveData hero = TestGame.NewHero();
        int idx = core.GetModel<PlayerModel>().SelectSaveIdx;
        var saves = core.GetUtility<SaveUtils>();
        // This path is the main save file. It is overwritten near the end to make loading fall
        // back.
        string main = Path.Combine(Application.persistentDataPath, "gamesave.dat");
        // A floor of 7 tells a field kept as saved apart from the migrated value of 1 checked
        // below.
        hero.UnlockedDemonAbyssFloor = 7;

        // A save of the current version keeps its fields as they are.
        core.SendCommand(new SaveGameCommand());
        Assert.Equal(7, saves.LoadGame().HeroSaveDatas[idx].UnlockedDemonAbyssFloor);

        // A save written by 1.1.10, before the demon abyss existed, gets its floors set up.
        Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "1.1.10");
        try
        {
            core.SendCommand(new SaveGameCommand());
        }
        finally
        {
            // The variable is cleared in finally so later saves in any test are written with the
            // current version again.
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
        }
        GameSaveData migrated = saves.LoadGame();
        Assert.Equal(Application.version, migrated.version);
        Assert.Equal(1, migrated.HeroSaveDatas[idx].UnlockedDemonAbyssFloor);
        Assert.Equal("Tester", migrated.HeroSaveDatas[idx].PlayerName);

        // A damaged save file is passed over for the newest backup.
        hero.PlayerName = "Backed";
        // The renamed hero is saved before the main file is replaced by three bytes, so reading
        // Backed shows the load used a copy made by this save and not an older one.
        core.SendCommand(new SaveGameCommand());
        File.WriteAllBytes(main, new byte[] { 1, 2, 3 });
        Assert.Equal("Backed", saves.LoadGame().HeroSaveDatas[idx].PlayerName);
    }
}
