using System;
using System.Collections.Generic;
using System.Reflection;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Missions, unlocks, guild entries, guidance lessons and the legacy tutorials through the game's
/// own commands, systems and views as GameCore joins them: the first story mission claimed and the
/// shop it names unlocked, a guild feature bought, a guidance lesson offered on its panel and opened
/// from the help button, and the old step-by-step tutorial window.
/// </summary>
public class GuidanceTests : GameTest
{
    static IArchitecture Core => TestGame.Core;
    /// <summary>A new hero in the main screen, with no window left open by an earlier test.</summary>
    static HeroSaveData NewHeroInMainScreen()
    {
        HeroSaveData hero = TestGame.NewHero();
        GameCore.GameState.Value = GameStates.MainScreen;
        Modal.ClosePanel();
        return hero;
    }

    static ModalWindowPanel Modal => SystemManager.instance.ModalWindow;

    /// <summary>A text of the modal window, as the player reads it.</summary>
    static string ModalText(string field) =>
        ((TMP_Text)typeof(ModalWindowPanel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Modal)).text;

    /// <summary>Events of type T sent while act runs.</summary>
    static List<T> Sent<T>(Action act)
    {
        var sent = new List<T>();
        var unregister = Core.RegisterEvent<T>(e => sent.Add(e));
        try { act(); } finally { unregister.UnRegister(); }
        return sent;
    }

    /// <summary>A story stage won, as BattleManager reports it to the quest system.</summary>
    static void WinStoryStage(int chapter, int stage)
    {
        var battle = Core.GetModel<BattleStatsModel>();
        battle.StoryModeInfo.CurrentStoryChapter = chapter;
        battle.StoryModeInfo.CurrentStoryStage = stage;
        Core.GetSystem<QuestSystem>().TryCompleteMission(QuestType.CompleteStory);
    }

    // ---- missions and the unlocks they name ----

    [Fact]
    public void FirstStoryMissionIsClaimedForItsRewardsAndUnlocksTheShop()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;
        Assert.Equal(MissionEnum.StoryStage11, hero.CurrentMission.MissionEnum);
        Assert.False(hero.UnlockedFunctionTypes[(int)FunctionType.Shop]);
        var entry = Make<MissionEntryView>();
        Player.Frame(0f);
        Assert.False(entry.CompleteButton.gameObject.activeSelf);

        // Claiming before the stage is won gives nothing.
        int gold = saveData.GetSharedCurrency(SharedCurrencyType.Gold);
        entry.CompleteQuest();
        Assert.Equal(MissionEnum.StoryStage11, hero.CurrentMission.MissionEnum);
        Assert.Equal(gold, saveData.GetSharedCurrency(SharedCurrencyType.Gold));

        // Winning the first stage achieves it and shows the claim button.
        WinStoryStage(0, 0);
        Assert.True(hero.CurrentMission.IsMissionComplete);
        Assert.True(entry.CompleteButton.gameObject.activeSelf);

        // The claim pays 100 gold and 100 exp, unlocks the shop with its event, and gives the next mission.
        var unlocked = Sent<UnlockFunctionEvent>(entry.CompleteQuest);
        Assert.Equal(new[] { FunctionType.Shop }, unlocked.ConvertAll(e => e.UnlockedFunctionType));
        Assert.True(hero.UnlockedFunctionTypes[(int)FunctionType.Shop]);
        Assert.Equal(gold + 100, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.Equal(2, hero.HeroLevel.CurLevel);
        Assert.Equal(MissionEnum.LearnTalent, hero.CurrentMission.MissionEnum);
        Assert.False(hero.CurrentMission.IsMissionComplete);
        Assert.False(entry.CompleteButton.gameObject.activeSelf);
    }

    [Fact]
    public void MissionIsAchievedOnlyByItsOwnTargetAndDifficulty()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var quests = Core.GetSystem<QuestSystem>();
        var items = Core.GetSystem<ItemManageSystem>();

        // Story targets count chapter * 5 + stage: stage 2-1 is index 5; other quest types don't count.
        quests.GenerateMission(MissionEnum.StoryStage21);
        WinStoryStage(0, 4);
        quests.TryCompleteMission(QuestType.CompleteAdventure);
        Assert.False(hero.CurrentMission.IsMissionComplete);
        WinStoryStage(1, 0);
        Assert.True(hero.CurrentMission.IsMissionComplete);

        // A mission of a harder world needs that world difficulty.
        quests.GenerateMission(MissionEnum.HardStoryStage35);
        WinStoryStage(2, 4);
        Assert.False(hero.CurrentMission.IsMissionComplete);
        items.ModifyWorldDifficulty(Difficulty.Hard);
        WinStoryStage(2, 4);
        Assert.True(hero.CurrentMission.IsMissionComplete);
        items.ModifyWorldDifficulty(Difficulty.Easy);

        // An abyss mission takes its floor or any deeper one; a boss mission only its own boss.
        quests.GenerateMission(MissionEnum.CompleteAbyss10);
        quests.TryCompleteMission(QuestType.CompleteAbyss, 9);
        Assert.False(hero.CurrentMission.IsMissionComplete);
        quests.TryCompleteMission(QuestType.CompleteAbyss, 12);
        Assert.True(hero.CurrentMission.IsMissionComplete);
        quests.GenerateMission(MissionEnum.CompleteGoblinBoss);
        Core.SendCommand(new KillEnemyCalculateCommand(new BattleUnit(UnitDB.FinalBoss_Body, BattleUnitType.Boss, 0, new UnitStats(), 1, PickTargetType.FrontFirst)));
        Assert.False(hero.CurrentMission.IsMissionComplete);
        Core.SendCommand(new KillEnemyCalculateCommand(new BattleUnit(UnitDB.GoblinKingZombie, BattleUnitType.Boss, 0, new UnitStats(), 1, PickTargetType.FrontFirst)));
        Assert.True(hero.CurrentMission.IsMissionComplete);
    }

    [Fact]
    public void MissionChainUnlocksChallengesOnceAndEndsAfterTheLastMission()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var quests = Core.GetSystem<QuestSystem>();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;

        // Stage 1-5 opens Adventure with its event; the next mission is to play it.
        quests.GenerateMission(MissionEnum.StoryStage15);
        WinStoryStage(0, 4);
        var opened = Sent<UnlockChallengeEvent>(() => Core.SendCommand(new CompleteMissionCommand()));
        Assert.Equal(new[] { ChallengeType.Adventure }, opened.ConvertAll(e => e.UnlockedChallengeType));
        Assert.True(hero.UnlockedChallengeTypes[(int)ChallengeType.Adventure]);
        Assert.Equal(MissionEnum.CompleteAdventure, hero.CurrentMission.MissionEnum);

        // An unlock the hero already has is not sent again.
        quests.GenerateMission(MissionEnum.StoryStage15);
        WinStoryStage(0, 4);
        Assert.Empty(Sent<UnlockChallengeEvent>(() => Core.SendCommand(new CompleteMissionCommand())));

        // The last mission marks the whole chain done and leaves nothing more to claim; skipping
        // (MissionEntryView's skip button) concludes every mission with all the unlocks they name.
        saveData.MissionCompleted = false;
        quests.GenerateMission(MissionEnum.CompleteAbyss60);
        quests.TryCompleteMission(QuestType.CompleteAbyss, 60);
        Core.SendCommand(new CompleteMissionCommand());
        Assert.True(saveData.MissionCompleted);
        Assert.Equal(MissionEnum.MaxMission, hero.CurrentMission.MissionEnum);
        Core.SendCommand(new CompleteMissionCommand());
        Assert.Equal(MissionEnum.MaxMission, hero.CurrentMission.MissionEnum);

        HeroSaveData skipper = NewHeroInMainScreen();
        quests.SkipAllMission();
        Assert.Equal(MissionEnum.MaxMission, skipper.CurrentMission.MissionEnum);
        Assert.All(skipper.UnlockedFunctionTypes, Assert.True);
        foreach (var type in new[] { ChallengeType.Adventure, ChallengeType.SecretRealm, ChallengeType.LimitTimeKill, ChallengeType.BossChanllenge })
            Assert.True(skipper.UnlockedChallengeTypes[(int)type]);
    }

    // ---- guild entries ----

    [Fact]
    public void GuildEntryIsBoughtWithGoldAfterItsConfirm()
    {
        NewHeroInMainScreen();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;
        var items = Core.GetSystem<ItemManageSystem>();
        // A save that has bought no guild feature yet.
        var unlock = saveData.GameUnlockInfo;
        unlock.UnlockItemFilter = unlock.UnlockPetExpedition = unlock.UnlockStarMap = unlock.UnlockAutoUsePotions = false;
        var entry = Make<GuildEntry>(g => { g.UnlockType = GuildEntryUnlockType.PetExpedition; g.UnlockPrice = 500; });
        Player.Frame(0f);
        Assert.True(entry.LockInfo.activeSelf);
        Assert.False(entry.UnlockInfo.activeSelf);
        Assert.Equal("500", entry.PriceText.text);

        // With 499 gold the confirmed purchase is refused with the gold-not-enough window.
        items.ModifySharedCurrency(SharedCurrencyType.Gold, -saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        items.ModifySharedCurrency(SharedCurrencyType.Gold, 499);
        Assert.Equal(499, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        entry.TryUnlockGuildEntry();
        Assert.True(Modal.gameObject.activeSelf);
        Modal.Confirm();
        Assert.Equal("GoldNotEnough", ModalText("_ContentText"));
        Modal.Confirm();
        Assert.False(Modal.gameObject.activeSelf);
        Assert.False(entry.GetUnlockStatus());
        Assert.Equal(499, saveData.GetSharedCurrency(SharedCurrencyType.Gold));

        // With enough gold, the confirm buys it: the price is paid and the flag set with its event.
        items.ModifySharedCurrency(SharedCurrencyType.Gold, 1);
        entry.TryUnlockGuildEntry();
        var sent = Sent<GuildEntryUnlockEvent>(Modal.Confirm);
        Assert.Equal(new[] { GuildEntryUnlockType.PetExpedition }, sent.ConvertAll(e => e.GuildEntryUnlockType));
        Assert.False(Modal.gameObject.activeSelf);
        Assert.Equal(0, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.True(unlock.UnlockPetExpedition && entry.GetUnlockStatus());
        Assert.True(entry.UnlockInfo.activeSelf);
        Assert.False(entry.LockInfo.activeSelf);
        Assert.False(unlock.UnlockItemFilter || unlock.UnlockStarMap || unlock.UnlockAutoUsePotions);
    }

    [Fact]
    public void EachGuildUnlockSetsTheFlagItsEntryReads()
    {
        NewHeroInMainScreen();
        var unlock = Core.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo;
        var types = new[] { GuildEntryUnlockType.ItemFilter, GuildEntryUnlockType.AutoUsePotion };
        unlock.UnlockItemFilter = unlock.UnlockAutoUsePotions = false;
        var entries = Array.ConvertAll(types, t => Make<GuildEntry>(g => g.UnlockType = t));
        Player.Frame(0f);
        for (int i = 0; i < types.Length; i++)
        {
            Core.SendCommand(new GuildEntryUnlockCommand(types[i]));
            for (int j = 0; j < types.Length; j++) Assert.Equal(j <= i, entries[j].GetUnlockStatus());
        }
    }

    // ---- guidance lessons ----

    /// <summary>The raid panel with its enter button, closed until the portal opens it.</summary>
    UIFunctionPanel ClosedRaidEnterPanel()
    {
        var panel = Make<UIFunctionPanel>(p =>
        {
            p.PanelType = UIPanelType.RaidEnter;
            new GameObject("EnterButton", typeof(RectTransform)).transform.SetParent(p.transform);
        });
        panel.gameObject.SetActive(false);
        return panel;
    }

    /// <summary>The guidance card as the main scene holds it (a UI object), drawing its own highlight.</summary>
    GuidanceView BuildGuidanceView() => Make<GuidanceView>(v =>
    {
        v.gameObject.AddComponent<RectTransform>();
        v.Pointer = null;
    });

    static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f) Player.Frame(0.1f);
    }

    [Fact]
    public void GuidanceLessonIsOfferedOnItsPanelShownOnceAndEndsWhenThePanelCloses()
    {
        NewHeroInMainScreen();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;
        saveData.Guidance = null;
        GuidanceLesson lesson = GuidanceSettings.Current.Find(GuidanceTopic.Story);
        Assert.NotNull(lesson);
        UIFunctionPanel panel = ClosedRaidEnterPanel();
        GuidanceView view = BuildGuidanceView();
        Frames(1f);
        Assert.False(view.Card.activeSelf);

        // The story lesson of the first mission is offered once its panel is open: its one step
        // points at the enter button, the Go button is hidden, and the lesson counts as shown.
        panel.gameObject.SetActive(true);
        Frames(0.5f);
        Assert.True(view.Card.activeSelf);
        Assert.Equal((lesson.TitleKey, lesson.StepKeys[0], "1 / 1"), (view.TitleText.text, view.BodyText.text, view.StepText.text));
        Assert.False(view.GoButton.gameObject.activeSelf);
        Assert.True(view.Highlight.gameObject.activeSelf);
        Assert.Equal(new[] { GuidanceTopic.Story }, saveData.Guidance.Shown);
        Assert.False(GuidanceProgressStore.Get().ShouldOffer(GuidanceTopic.Story));

        // Closing the panel ends the lesson; reopening it does not offer it again.
        panel.gameObject.SetActive(false);
        Frames(0.5f);
        Assert.False(view.Card.activeSelf);
        panel.gameObject.SetActive(true);
        Frames(10f);
        Assert.False(view.Card.activeSelf);
    }

    [Fact]
    public void HelpButtonOpensTheLessonWithItsPanelWithoutPausingAndCloseDismissesIt()
    {
        NewHeroInMainScreen();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;
        saveData.Guidance = null;
        UIFunctionPanel panel = ClosedRaidEnterPanel();
        GuidanceView view = BuildGuidanceView();
        var help = Make<HelperBtn>(h => h.TutorialType = TutorialType.StoryTutorial);
        Frames(0.5f);

        // The help button asks the tutorial manager, which hands the topic to the guidance card:
        // the lesson opens its panel, and the game keeps running with no tutorial window.
        help.ShouTut();
        Assert.True(panel.gameObject.activeSelf);
        Assert.True(view.Card.activeSelf);
        Assert.Equal(GuidanceSettings.Current.Find(GuidanceTopic.Story).TitleKey, view.TitleText.text);
        Assert.Equal(GameStates.MainScreen, GameCore.GameState.Value);
        Assert.False(Modal.gameObject.activeSelf);

        // Close dismisses the lesson for good.
        view.CloseButton.onClick.Invoke();
        Assert.False(view.Card.activeSelf);
        Assert.Contains(GuidanceTopic.Story, saveData.Guidance.Dismissed);
        Frames(31f);
        Assert.False(view.Card.activeSelf);
    }

    [Fact]
    public void LegacyTutorialStepsThroughItsWindowWhilePaused()
    {
        NewHeroInMainScreen();
        Assert.Null(GuidanceView.Instance);
        TutorialView tutorials = SystemManager.instance.TutotialManager;
        var images = new[] { new Sprite(), new Sprite() };
        tutorials.PetTutorialImages = images;
        var contentImage = (UnityEngine.UI.Image)typeof(ModalWindowPanel).GetField("_ContentImg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Modal);

        // With no guidance card in the scene, the help button shows the old tutorial window and pauses.
        Make<HelperBtn>(h => h.TutorialType = TutorialType.PetTutorial).ShouTut();
        Assert.True(Modal.gameObject.activeSelf);
        Assert.Equal(GameStates.Pause, GameCore.GameState.Value);
        Assert.Equal(("EquipPet_Tutorial", "Next"), (ModalText("_ContentText"), ModalText("_CancelText")));
        Assert.Same(images[0], contentImage.sprite);

        // Next and Previous step through it; Complete on the last step closes it and resumes.
        Modal.Cancel();
        Assert.Equal(("BattlePosition_Tutorial", "Previous", "Complete"), (ModalText("_ContentText"), ModalText("_ConfirmText"), ModalText("_CancelText")));
        Assert.Same(images[1], contentImage.sprite);
        Modal.Confirm();
        Assert.Equal("EquipPet_Tutorial", ModalText("_ContentText"));
        Modal.Cancel();
        Modal.Cancel();
        Assert.False(Modal.gameObject.activeSelf);
        Assert.Equal(GameStates.MainScreen, GameCore.GameState.Value);
        Assert.Equal(1f, Time.timeScale);
        tutorials.CloseTutorial();
        Assert.Equal(GameStates.MainScreen, GameCore.GameState.Value);
    }

    // ---- the rules lessons rest on ----

    [Fact]
    public void LessonsFollowTheMissionChainAndTheHerosUnlocks()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var quests = Core.GetSystem<QuestSystem>();

        // A gated topic opens at its mission and stays open after it; it is current only on it.
        Assert.False(GuidanceRules.MissionAllows(GuidanceTopic.EggHatch, MissionEnum.StoryStage21));
        Assert.True(GuidanceRules.MissionAllows(GuidanceTopic.EggHatch, MissionEnum.StoryStage22));
        Assert.True(GuidanceRules.MissionAllows(GuidanceTopic.EggHatch, MissionEnum.CompleteAbyss60));
        Assert.False(GuidanceRules.MissionAllows(GuidanceTopic.EggHatch, null));
        Assert.True(GuidanceRules.IsCurrentMission(GuidanceTopic.EggHatch, MissionEnum.StoryStage22));
        Assert.False(GuidanceRules.IsCurrentMission(GuidanceTopic.EggHatch, MissionEnum.AcceptQuest));
        // An ungated topic waits for the end of the chain, unless it is a discovery.
        Assert.False(GuidanceRules.MissionAllows(GuidanceTopic.SecretRealm, MissionEnum.CompleteAbyss60));
        Assert.True(GuidanceRules.MissionAllows(GuidanceTopic.SecretRealm, MissionEnum.MaxMission));
        Assert.True(GuidanceRules.MissionAllows(GuidanceTopic.PetInspect, MissionEnum.StoryStage11));

        // Each challenge type and its legacy tutorial lead to one mode topic of their own.
        var modes = new HashSet<GuidanceTopic>();
        for (var type = ChallengeType.Story; type <= ChallengeType.DemonicAbyss; type++)
            Assert.True(GuidanceRules.IsMode(GuidanceRules.FromChallenge(type)) && modes.Add(GuidanceRules.FromChallenge(type)));
        Assert.Equal(GuidanceRules.FromChallenge(ChallengeType.BossChanllenge), GuidanceRules.FromLegacy(TutorialType.BossFightTutorial));
        Assert.Equal(GuidanceRules.FromChallenge(ChallengeType.LimitTimeKill), GuidanceRules.FromLegacy(TutorialType.MassacreTutorial));

        // Topics behind a function or a challenge open with the hero's unlock of it.
        Assert.True(GuidanceRules.Unlocked(GuidanceTopic.Story));
        Assert.False(GuidanceRules.Unlocked(GuidanceTopic.SkillEquip) || GuidanceRules.Unlocked(GuidanceTopic.Adventure));
        quests.UnlockFunction(FunctionType.SkillBook);
        quests.UnlockChallenge(ChallengeType.Adventure);
        Assert.True(GuidanceRules.Unlocked(GuidanceTopic.SkillEquip) && GuidanceRules.Unlocked(GuidanceTopic.Adventure));

        // A mode lesson is eligible in the main screen only; the battle lesson in battle only.
        quests.GenerateMission(MissionEnum.MaxMission);
        Assert.True(GuidanceRules.Eligible(GuidanceTopic.Story));
        Assert.False(GuidanceRules.Eligible(GuidanceTopic.BattleClick));
        GameCore.GameState.Value = GameStates.Battle;
        Assert.False(GuidanceRules.Eligible(GuidanceTopic.Story));
        Assert.True(GuidanceRules.Eligible(GuidanceTopic.BattleClick));

        // A lesson opens its own panel only when the panel is on screen or it is a first step; the
        // gem lesson from the bag only during its mission; an already offered panel only during it.
        Assert.True(GuidanceRules.AutoPanelAllows(GuidanceTopic.ItemLock, null, false, false, false));
        Assert.False(GuidanceRules.AutoPanelAllows(GuidanceTopic.PetFusion, MissionEnum.MergeEgg, false, false, false));
        Assert.True(GuidanceRules.AutoPanelAllows(GuidanceTopic.PetFusion, MissionEnum.MergeEgg, true, false, false));
        Assert.False(GuidanceRules.AutoPanelAllows(GuidanceTopic.SkillEquip, MissionEnum.StoryStage13, false, true, false));
        Assert.True(GuidanceRules.AutoPanelAllows(GuidanceTopic.SkillEquip, MissionEnum.EquipSkillStone, false, true, false));
        Assert.True(GuidanceRules.AutoPanelAllows(GuidanceTopic.SoulSkill, MissionEnum.StoryStage13, false, true, false));
        Assert.False(GuidanceRules.AutoPanelAllows(GuidanceTopic.PetFusion, MissionEnum.BuyEgg, true, false, true));
    }

    [Fact]
    public void GuidanceProgressOffersEachTopicOnceAndReportsWhatACraftChanged()
    {
        NewHeroInMainScreen();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;

        // A save from before guidance gets an empty record; shown, completed or dismissed each stop
        // a topic, and marking twice keeps one entry.
        saveData.Guidance = null;
        GuidanceProgress progress = GuidanceProgressStore.Get();
        Assert.Same(saveData.Guidance, progress);
        progress.MarkShown(GuidanceTopic.PetEquip);
        progress.MarkShown(GuidanceTopic.PetEquip);
        progress.Dismiss(GuidanceTopic.PetFusion);
        var done = Sent<GuidanceCompletedEvent>(() => GuidanceProgressStore.Complete(GuidanceTopic.SkillEquip, "x"));
        Assert.Equal((GuidanceTopic.SkillEquip, "x"), (done[0].Topic, done[0].Detail));
        Assert.Equal(new[] { GuidanceTopic.PetEquip }, progress.Shown);
        Assert.False(progress.ShouldOffer(GuidanceTopic.PetEquip) || progress.ShouldOffer(GuidanceTopic.PetFusion) || progress.ShouldOffer(GuidanceTopic.SkillEquip));
        Assert.True(progress.ShouldOffer(GuidanceTopic.SoulSkill));

        // A crafted potion reports its affixes before and after; an equipment craft reports nothing.
        var items = Core.GetSystem<ItemManageSystem>();
        Item potion = items.GetInventory(InventoryType.Potion).Slots[0].Item;
        Assert.IsType<Potion>(potion);
        string now = GuidanceProgressStore.Describe(potion);
        var same = Sent<GuidanceCompletedEvent>(() => GuidanceProgressStore.Crafted(potion, now));
        Assert.Equal((GuidanceTopic.PotionCraft, "Guide_CraftResult\nGuide_NoAffixChange"), (same[0].Topic, same[0].Detail));
        string before = string.Join("\u001F", new[] { " Old one ", "Old two" }) + (now.Length > 0 ? "\u001F" + now : "");
        var changed = Sent<GuidanceCompletedEvent>(() => GuidanceProgressStore.Crafted(potion, before));
        Assert.Equal("Guide_CraftResult\nGuide_Before: Old one\nGuide_After: —\nGuide_MoreChanges", changed[0].Detail);
        Item weapon = items.GenerateItem(ItemDB.IronSword);
        Assert.Empty(Sent<GuidanceCompletedEvent>(() => GuidanceProgressStore.Crafted(weapon, "")));
    }
}
