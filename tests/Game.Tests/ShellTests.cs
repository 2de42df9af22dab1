/*
 * Tests for the hub and its shell that build the game's views with Make, drive them through Core's
 * systems, commands and Player.Frame, and then check both the views and the hero's save. Each test
 * starts with NewHeroInMainScreen, which creates a hero and puts the static GameCore.GameState
 * into MainScreen. Core and GameState are shared by every test, so each test sets the state it
 * needs and does not rely on what an earlier test left behind. Some values, such as gold, are read
 * before an action so that the assertion measures only that action's effect.
 */
using System;
using System.Linq;
using QFramework;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The hub and its shell through the game's own views as GameCore joins them: an NPC shown when
/// its mission is claimed, a kill bounty tracked to its target, the player info, the debug panel's
/// exp and items, an achievement, and the equipment guide's item info.
/// </summary>
public class ShellTests : GameTest
{
    /// <summary>
    /// Read from TestGame.Core on every access, so the views built by Make and the test itself
    /// reach the same architecture.
    /// </summary>
    static IArchitecture Core => TestGame.Core;

    /// <summary>
    /// Returns the hero so tests can check its save data directly, such as its quests, level and
    /// inventory.
    /// </summary>
    static HeroSaveData NewHeroInMainScreen()
    {
        HeroSaveData hero = TestGame.NewHero();
        GameCore.GameState.Value = GameStates.MainScreen;
        return hero;
    }

    /// <summary>A hub NPC as the main scene holds it: hidden until its function is unlocked.</summary>
    NPCView Npc(FunctionType type)
    {
        // The intro arrow starts inactive under the NPC, so a later activeSelf check proves the
        // unlock switched it on.
        var npc = Make<NPCView>(n => { n.FunctionType = type; n.IntroArrow = new GameObject("IntroArrow"); n.IntroArrow.transform.SetParent(n.transform); n.IntroArrow.SetActive(false); });
        // Starting hidden means a later activeSelf check on the NPC shows that the claimed mission
        // revealed it.
        npc.gameObject.SetActive(false);
        return npc;
    }

    [Fact]
    public void ClaimedMissionShowsTheNpcItUnlocksWithItsIntroArrowAndPays()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var hub = Make<MainSceneManager>(m =>
        {
            // Each NPC field is looked up by the enum's name, so a FunctionType with no public
            // field of that name makes GetField return null and SetValue throw.
            foreach (var type in new[] { FunctionType.Shop, FunctionType.PetShop, FunctionType.BlackMarket, FunctionType.BlackSmith, FunctionType.Bar, FunctionType.QuestBoard })
                typeof(MainSceneManager).GetField(type.ToString()).SetValue(m, Npc(type));
            m.FuncUnlockEffect = new GameObject("FuncUnlockEffect");
        });
        // One zero-length frame runs the manager's start-up; Shop must still be hidden because no
        // mission has been claimed yet.
        Player.Frame(0f);
        Assert.False(hub.Shop.gameObject.activeSelf);

        // Story stage 0 plus TryCompleteMission(CompleteStory) meets the mission's condition; the
        // CompleteMissionCommand below then claims it.
        Core.GetModel<BattleStatsModel>().StoryModeInfo.CurrentStoryStage = 0;
        Core.GetSystem<QuestSystem>().TryCompleteMission(QuestType.CompleteStory);
        // Gold is read before the claim, so the +100 checked below is only the mission's reward.
        int gold = Core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold);
        Core.SendCommand(new CompleteMissionCommand());

        Assert.True(hub.Shop.gameObject.activeSelf);
        Assert.True(hub.Shop.IntroArrow.activeSelf);
        // Bar stays hidden, so the claim revealed only the NPC that this mission unlocks.
        Assert.False(hub.Bar.gameObject.activeSelf);
        Assert.Equal(gold + 100, Core.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold));
        // The first click opens its panel and puts the arrow away.
        hub.Shop.ShowPanel();
        Assert.True(hub.Shop.NPCPanel.activeSelf);
        Assert.False(hub.Shop.IntroArrow.activeSelf);
    }

    [Fact]
    public void TrackedKillBountyCountsEachKillTowardTheTargetItDrew()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var quests = Core.GetSystem<QuestSystem>();
        // RefreshQuests draws quests at random, so the loop redraws up to 200 times for a
        // normal-quality kill quest; if none appears, q stays -1 and the next indexing throws.
        int q = -1;
        for (int tries = 0; q < 0 && tries < 200; tries++)
        {
            quests.RefreshQuests(QuestRefreshType.Normal);
            q = Array.FindIndex(hero.AvailableQuests, x => x.QuestType == QuestType.KillMonster && x.QualityType == QualityType.Normal);
        }
        Quest quest = hero.AvailableQuests[q];
        Assert.Equal(100, quest.QuestTargetNumber);

        var offer = Make<QuestEntryView>(v => v.QuestIndex = q);
        offer.TrackQuest();
        // The tracker view is addressed by the quest's index in TrackQuests, which can differ from
        // its index among the offers.
        int t = Array.IndexOf(hero.TrackQuests, quest);
        var tracker = Make<QuestTrackEntryView>(v => v.QuestIndex = t);
        for (int k = 0; k < 2; k++)
            Core.SendCommand(new KillEnemyCalculateCommand(new BattleUnit(2, BattleUnitType.Enemy, 0, new UnitStats(), 1, PickTargetType.FrontFirst)));
        // The entry's text is refreshed only here, so this call must come after the kills and
        // before the text is read.
        tracker.UpdateEntryView();

        // 2 kills against a target of 100 give "(2/100)", so the quest is not complete and its
        // complete button stays hidden.
        Assert.EndsWith("(2/100)", tracker.EntryTextMeshProUGUI.text);
        Assert.False(quests.CheckQuestComplete(t));
        Assert.False(tracker.CompleteButton.gameObject.activeSelf);
    }

    [Fact]
    public void PlayerInfoShowsNameLevelAndEveryMainStatAfterTheDebugPanelsExp()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        // One AddExp from the debug panel takes a new hero to level 7.
        Make<TestManager>().AddExp();
        Assert.Equal(7, hero.HeroLevel.CurLevel);

        var row = new GameObject("Row");
        row.SetActive(false);
        // The row prefab is kept inactive, and Placeholders fills its references so the view can
        // build entries from it.
        Placeholders.Fill(row.AddComponent<StatsEntryView>());
        var info = Make<PlayerDetailInfoView>(v =>
        {
            v.AttributeInfoEntryPrefab = row;
            v.PlayerDetailInfoEntries = new[] { StatsType.MaxHP, StatsType.Armor }
                .Select(s => Make<StatsEntryView>(e => e.StatsType = s)).ToArray();
        });
        // One frame lets the view write its name, level and stat texts.
        Player.Frame(0f);

        Assert.Equal("Lv.7", info.LevelText.text);
        Assert.Equal("Tester", info.NameText.text);
        // The expected value goes through the same InfoSystem stat, clamped to int, so the test
        // follows the stat formula instead of a fixed number.
        Assert.Equal(Core.GetSystem<InfoSystem>().GetPlayerStats().GetResourceStatsValue(StatsType.MaxHP).ToIntClamped().ToString(), info.PlayerDetailInfoEntries[0].AttributeValueText.text);
        // A stat of 0 shows 0, not a blank.
        Assert.Equal("0", info.PlayerDetailInfoEntries[1].AttributeValueText.text);
    }

    [Fact]
    public void DebugPanelsLegendaryItemUnlocksItsAchievementAndGuideEntry()
    {
        NewHeroInMainScreen();
        // Clearing all stats first makes the achievement read below come from this item alone.
        SteamUserStats.ResetAllStats(true);
        var test = Make<TestManager>();
        test.inputField.text = ItemDB.SmithRing.ToString();
        // The debug panel reads the item ID as text from its input field and generates that item.
        test.GenerateItem();

        SteamUserStats.GetAchievement(nameof(Achievement.ACHIEVEMENT_GAIN_1_LEGENDARY_ITEM), out bool achieved);
        Assert.True(achieved);
        var items = Core.GetSystem<ItemManageSystem>();
        // The cast requires the config to be an EquipmentConfigSO; any other config type throws.
        Assert.True(items.IsLegendGuideItemUnlock((EquipmentConfigSO)items.GetItemConfig(ItemDB.SmithRing)));
    }

    [Fact]
    public void GuideItemInfoShowsOnlyTheLastItemsRows()
    {
        NewHeroInMainScreen();
        GameObject Scroll(string name)
        {
            // Builds a ScrollRect with a Content child, and rows are placed under that child.
            var scroll = new GameObject(name).AddComponent<ScrollRect>();
            scroll.content = (RectTransform)new GameObject("Content").AddComponent<RectTransform>();
            scroll.content.SetParent(scroll.transform, false);
            return scroll.gameObject;
        }
        var row = new GameObject("Row");
        new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(row.transform, false);
        var info = Make<GuideItemInfoView>(v =>
        {
            v.PrefixContent = Scroll("Prefix");
            v.SuffixContent = Scroll("Suffix");
            v.FixedfixContent = Scroll("Fixed");
            v.StatsEntryPrefab = row;
        });
        var items = Core.GetSystem<ItemManageSystem>();
        var sword = (EquipmentConfigSO)items.GetItemConfig(ItemDB.IronSword);

        // The staff is shown before the sword, so rows left over from the staff can still be
        // children of the lists.
        info.ShowGuideItemInfoView((EquipmentConfigSO)items.GetItemConfig(ItemDB.BaseStaff));
        info.ShowGuideItemInfoView(sword);

        int Shown(GameObject list)
        {
            var content = list.GetComponent<ScrollRect>().content;
            // Only active children are counted, so leftover rows pass the check only if they are
            // hidden.
            return Enumerable.Range(0, content.childCount).Count(i => content.GetChild(i).gameObject.activeSelf);
        }
        Assert.Equal(sword.PrefixStatsModifierID.Count, Shown(info.PrefixContent));
        Assert.Equal(sword.SuffixStatsModifierID.Count, Shown(info.SuffixContent));
    }

    [Fact]
    public void PlayerInfoClosedByItsPanelSwitchesItsButtonOff()
    {
        NewHeroInMainScreen();
        var panel = Make<PlayerCorePanel>(c =>
        {
            c.PlayerInfoPanel = new GameObject("PlayerInfoPanel");
            c.PlayerInfoPanel.SetActive(false);
            c.PlayerInfoPanel.transform.SetParent(c.transform);
            c.PlayerInfoPanel.AddComponent<UIFunctionPanel>().PanelType = UIPanelType.PlayerInfo;
        });
        // One frame runs the panel's start-up before its PlayerInfoBtn is used.
        Player.Frame(0f);
        panel.PlayerInfoBtn.Switch();
        Assert.True(panel.PlayerInfoPanel.activeSelf);

        // Escape (UIFunctionPanel.Update) hides the panel, which reports it inactive.
        panel.PlayerInfoPanel.SetActive(false);
        // Hiding the panel directly must also turn the button off; otherwise the next Switch would
        // close the panel instead of opening it.
        Assert.False(panel.PlayerInfoBtn.IsOn);
        panel.PlayerInfoBtn.Switch();
        Assert.True(panel.PlayerInfoPanel.activeSelf);
    }
}
