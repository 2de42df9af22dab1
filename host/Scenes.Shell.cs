// The start's scenes: the hub's NPC panels for the bar and the quest board, quests, missions, guild, player info, the equipment guide, achievements, the debug panel (shared/scenes/shell-hub.md).
using System;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // Under SystemManager, kept across scenes: the Steam achievements.
    static void ShellStart(SystemManager system)
    {
        // The achievement component is added as a child of SystemManager.
        system.steamAchievement = Add<SteamAchievement>("SteamAchievement", system);
    }

    /// <summary>
    /// Labels the NPCs and the menu hints, then builds the bar, the quest board, the quest tracker,
    /// player info, currencies, the menu, the guide, two tutorial helpers and the debug panel for
    /// the main scene.
    /// </summary>
    static void ShellMain(MainSceneManager hub)
    {
        // Each NPC's name over it, and the intro arrow's hint, shown with the NPC.
        foreach (var npc in new[] { hub.Shop, hub.PetShop, hub.BlackMarket, hub.BlackSmith, hub.Bar, hub.QuestBoard })
        {
            // The label key is the NPC's FunctionType name followed by _Name. Every intro arrow
            // uses the same IntroArrow key.
            Label("Label", npc, npc.FunctionType + "_Name");
            Label("Label", npc.IntroArrow, "IntroArrow");
        }
        // The Skill, Talent and Pet buttons each get a NewHint label on their Hint.
        foreach (var btn in new[] { core.SkillBtn, core.TalentBtn, core.PetBtn }) Label("Label", btn.Hint, "NewHint");
        ShellBar(hub.Bar.NPCPanel);
        ShellQuestBoard(hub.QuestBoard.NPCPanel);
        // ShellBattle builds a tracker too, with this same method.
        ShellQuestTrack();
        ShellPlayerInfo();
        ShellSharedCurrency();
        ShellMenu();
        ShellGuide();
        ShellHelper(core.SkillPanel, TutorialType.SkillTutorial);
        ShellHelper(core.PetPanel, TutorialType.PetTutorial);

        // The debug panel: an item id and a count typed in, and a button per action.
        var test = Add<TestManager>("TestManager", canvas);
        test.inputField = Add<TMP_InputField>("inputField", test);
        test.CountInputField = Add<TMP_InputField>("CountInputField", test);
        // Each tuple pairs a button name with a method group converted to UnityAction. The null
        // label means ShellButton adds no Label child.
        foreach (var (name, click) in new (string, UnityAction)[] {
            ("GenerateItem", test.GenerateItem), ("AddExp", test.AddExp), ("UnlockAllFunction", test.UnlockAllFunction),
            ("UnlockedAllChallenges", test.UnlockedAllChallenges), ("UnLockSwitchCareerSpec", test.UnLockSwitchCareerSpec),
            ("UnlockSwitchCareerSpec_2", test.UnlockSwitchCareerSpec_2), ("ResetGameSaveData", test.ResetGameSaveData) })
            ShellButton(name, test, click, null);
    }

    /// <summary>
    /// The battle scene gets only the quest tracker and a battle tutorial helper on the canvas.
    /// </summary>
    static void ShellBattle(BattleManager battle)
    {
        ShellQuestTrack();
        ShellHelper(canvas, TutorialType.BattleTutorial);
    }

    static void ShellPrefabs(ExtraPanelManager extra)
    {
        // The tooltip prefab's DisplayText is a Text child named DisplayText.
        extra.HelperTooltip = Prefab<HelperTooltip>("HelperTooltip", t => t.DisplayText = Text("DisplayText", t));
    }

    // The bar: one guild entry per GuildEntryUnlockType, bought with gold after a confirm.
    static readonly int[] GuildPrices = { 1000, 5000, 10000, 2000 };

    /// <summary>
    /// Builds one GuildEntry per enum value, each with a title, an unlocked part, and a locked part
    /// holding the price and the unlock button.
    /// </summary>
    static void ShellBar(GameObject panel)
    {
        // Enum.GetValues returns the values sorted by their numeric value.
        foreach (GuildEntryUnlockType type in Enum.GetValues(typeof(GuildEntryUnlockType)))
        {
            var entry = Add<GuildEntry>("Guild" + type, panel.transform);
            entry.UnlockType = type;
            // The enum value indexes GuildPrices, so the values must lie from 0 to 3. For example,
            // value 1 costs 5000, and a value of 4 or more would throw IndexOutOfRangeException.
            entry.UnlockPrice = GuildPrices[(int)type];
            // The title key is the enum name followed by _Guild.
            Label("Label", entry, type + "_Guild");
            entry.UnlockInfo = Obj("UnlockInfo", entry);
            Label("Label", entry.UnlockInfo, "GuildUnlocked");
            entry.LockInfo = Obj("LockInfo", entry);
            entry.PriceText = Text("PriceText", entry.LockInfo);
            // The unlock button sits inside LockInfo and calls the entry's TryUnlockGuildEntry.
            ShellButton("UnlockButton", entry.LockInfo, entry.TryUnlockGuildEntry, "GuildUnlock");
        }
    }

    // The quest board: three offers, each with its rewards and accept button, and the rerolls.
    static void ShellQuestBoard(GameObject panel)
    {
        var board = Add<QuestDisplayView>("QuestDisplayView", panel.transform);
        // The array is made by hand and filled in the loop, so each entry gets its index as it is
        // created.
        board.QuestEntryViews = new QuestEntryView[3];
        for (int i = 0; i < 3; i++)
        {
            var entry = board.QuestEntryViews[i] = Add<QuestEntryView>("Quest" + i, board);
            // QuestIndex runs from 0 to 2, one per offer.
            entry.QuestIndex = i;
            entry.QuestImage = Add<Image>("QuestImage", entry);
            entry.QuestTitleText = Text("QuestTitleText", entry);
            entry.QuestContentText = Text("QuestContentText", entry);
            entry.QualityTypeText = Text("QualityTypeText", entry);
            // Each offer gets six reward views.
            entry.QuestRewardItemViews = ShellRewards<QuestRewardItemView>(6, entry);
            // Accepting an offer runs the entry's TrackQuest.
            entry.QuestAcceptButton = ShellButton("QuestAcceptButton", entry, entry.TrackQuest, "QuestAccept");
            entry.AcceptHintObject = Obj("AcceptHintObject", entry);
            Label("Label", entry.AcceptHintObject, "QuestAccepted");
        }
        // The plain refresh button is not stored, while the super and legend refresh buttons are
        // kept as GameObjects.
        ShellButton("RefreshButton", board, board.TryRefreshQuests, "RefreshQuest");
        board.SuperRefreshBtn = ShellButton("SuperRefreshBtn", board, board.SuperRefreshQuests, "SuperRefreshQuest").gameObject;
        board.LegendRefreshBtn = ShellButton("LegendRefreshBtn", board, board.LegendRefreshQuests, "LegendRefreshQuest").gameObject;
    }

    // The HUD's tracker: the story mission, then the three tracked bounties; its title folds it.
    static void ShellQuestTrack()
    {
        // A new tracker is created under canvas each time this runs.
        var track = Add<QuestTrackView>("QuestTrackView", canvas);
        track.TitleImage = Add<Image>("Title", track);
        // A Button added to the title image runs ModifyTrackView when clicked.
        UnityEventTools.AddPersistentListener(track.TitleImage.gameObject.AddComponent<Button>().onClick, track.ModifyTrackView);
        track.QuestSealObject = Obj("QuestSeal", track, false);
        track.QuestTrackExpandViewRoot = Obj("Expand", track);
        var root = track.QuestTrackExpandViewRoot.transform;

        // One mission entry, with three rewards, a complete button and a skip button.
        var mission = Add<MissionEntryView>("Mission", root);
        mission.EntryTextMeshProUGUI = Text("EntryText", mission);
        mission.QuestRewardItemViews = ShellRewards<MissionRewardItemView>(3, mission);
        mission.CompleteButton = ShellButton("CompleteButton", mission, mission.CompleteQuest, "QuestComplete");
        mission.CompletedIcon = Obj("CompletedIcon", mission);
        mission.SkipButton = ShellButton("SkipButton", mission, mission.SkipMission, "SkipMission");

        // Three tracked entries with QuestIndex 0 to 2, each with six rewards and a complete
        // button and an abandon button.
        track.QuestTrackEntryViews = new QuestTrackEntryView[3];
        for (int i = 0; i < 3; i++)
        {
            var entry = track.QuestTrackEntryViews[i] = Add<QuestTrackEntryView>("Track" + i, root);
            entry.QuestIndex = i;
            entry.EntryTextMeshProUGUI = Text("EntryText", entry);
            entry.QuestRewardItemViews = ShellRewards<QuestRewardItemView>(6, entry);
            entry.CompleteButton = ShellButton("CompleteButton", entry, entry.CompleteQuest, "QuestComplete");
            entry.AbandonButton = ShellButton("AbandonButton", entry, entry.TryAbandonQuest, "QuestAbandon");
            entry.CompletedIcon = Obj("CompletedIcon", entry);
        }
    }

    /// <summary>
    /// Creates count reward views of T named Reward, each with its 0-based index, an icon, an
    /// amount text and a gem level text. T must derive from QuestRewardItemView, as
    /// MissionRewardItemView does here.
    /// </summary>
    static T[] ShellRewards<T>(int count, Component parent) where T : QuestRewardItemView
    {
        var rewards = Many<T>(count, "Reward", parent);
        for (int i = 0; i < count; i++)
        {
            rewards[i].RewardItemIndex = i;
            rewards[i].RewardItemDisplay = Add<Image>("Icon", rewards[i]);
            rewards[i].RewardAmountText = Text("Amount", rewards[i]);
            rewards[i].GemLevelText = Text("GemLevel", rewards[i]);
        }
        return rewards;
    }

    // The player info panel (C): name, level and career, the main stats, the resource bars and the
    // five tabs of detailed stats (three of the hero's, pet, summon).
    static readonly StatsType[] MainStats = { StatsType.MaxHP, StatsType.MaxMP, StatsType.MaxShield, StatsType.AttackPower,
        StatsType.Armor, StatsType.DodgeValue, StatsType.BlockRate_Percent, StatsType.AttackSpeed_Percent,
        StatsType.CastSpeed_Percent, StatsType.Accuracy, StatsType.Strength, StatsType.Dexterity, StatsType.Intelligence };

    static void ShellPlayerInfo()
    {
        var info = Add<PlayerDetailInfoView>("PlayerDetailInfoView", core.PlayerInfoPanel.transform);
        info.LevelText = Text("LevelText", info);
        info.SpecText = Text("SpecText", info);
        info.NameText = Text("NameText", info);
        info.SpecIcon = Add<Image>("SpecIcon", info);
        // The rows follow MainStats: 13 rows named Stat0 to Stat12, each given the stat at its own
        // index.
        info.PlayerDetailInfoEntries = new StatsEntryView[MainStats.Length];
        for (int i = 0; i < MainStats.Length; i++)
        {
            var row = info.PlayerDetailInfoEntries[i] = Add<StatsEntryView>("Stat" + i, info);
            row.StatsType = MainStats[i];
            row.AttributeNameText = Text("AttributeNameText", row);
            row.AttributeValueText = Text("AttributeValueText", row);
        }
        // Five resource bars, each named after its type and given a Fill image.
        foreach (ResourceType type in new[] { ResourceType.HP, ResourceType.MP, ResourceType.Shield, ResourceType.EXP, ResourceType.SoulPoint })
        {
            var bar = Add<PlayerResourceView>(type.ToString(), info);
            bar.ResourceType = type;
            bar.ResourceImage = Add<Image>("Fill", bar);
            // The comparison uses the enum's underlying values. Only the types whose value does
            // not exceed Shield's get a text; the others keep just the fill.
            if (type <= ResourceType.Shield) bar.ResourceText = Text("ResourceText", bar);
        }
        // Five tabs in one ToggleGroup, labelled with the keys AttributeTab0 to AttributeTab4.
        info.AttributeDetailToggles = new ToggleEntry[5];
        var tabs = Add<ToggleGroup>("Tabs", info);
        for (int i = 0; i < 5; i++)
        {
            var tab = info.AttributeDetailToggles[i] = Add<ToggleEntry>("Tab" + i, tabs);
            tab.ToggleIdx = i;
            tab.Toggle = tab.gameObject.AddComponent<Toggle>();
            // SetIsOnWithoutNotify turns tab 0 on without invoking onValueChanged, so
            // SwitchOnToggle does not fire while the panel is being built.
            tab.Toggle.SetIsOnWithoutNotify(i == 0);
            // The group is assigned after the state is set, when tab 0 is already the one that is
            // on.
            tab.Toggle.group = tabs;
            // onValueChanged passes the toggle's new on state, so SwitchOnToggle receives a bool.
            UnityEventTools.AddPersistentListener(tab.Toggle.onValueChanged, tab.SwitchOnToggle);
            Label("Label", tab, "AttributeTab" + i);
        }
        info.ScrollRect = Add<ScrollRect>("Attributes", info);
        // The new Content object serves both as the scroll's content and as AttributeRoot.
        info.AttributeRoot = info.ScrollRect.content = (RectTransform)Obj("Content", info.ScrollRect).AddComponent<RectTransform>();
        // A prefab for the detailed stat rows, with a name text and a value text.
        info.AttributeInfoEntryPrefab = Prefab<StatsEntryView>("AttributeInfoEntry", row =>
        {
            row.AttributeNameText = Text("AttributeNameText", row);
            row.AttributeValueText = Text("AttributeValueText", row);
        });
    }

    // The shared currencies panel: one row per currency.
    static void ShellSharedCurrency()
    {
        // The rows go under the scroll's content, which is created on the next lines.
        var view = Add<SharedCurrencyView>("SharedCurrencyView", core.SharedCurrencyPanel.transform);
        view.SharedCurrencyScroll = Add<ScrollRect>("Scroll", view);
        view.SharedCurrencyScroll.content = (RectTransform)Obj("Content", view.SharedCurrencyScroll).AddComponent<RectTransform>();
        foreach (SharedCurrencyType type in Enum.GetValues(typeof(SharedCurrencyType)))
        {
            // None is skipped, so it gets no row.
            if (type == SharedCurrencyType.None) continue;
            // Each row is named after its type, labelled with that same name as its key, and holds
            // an amount text.
            var row = Add<SharedCurrencyEntryView>(type.ToString(), view.SharedCurrencyScroll.content);
            row.SharedCurrencyType = type;
            Label("Label", row, type.ToString());
            row.CurrencyAmountText = Text("CurrencyAmountText", row);
        }
    }

    // The HUD menu: the system manager's settings, encyclopedia, back to start and quit.
    static void ShellMenu()
    {
        var menu = core.MenuPanel;
        // Each lambda reads SystemManager.instance when the button is clicked, not when the button
        // is built.
        ShellButton("Settings", menu, () => SystemManager.instance.ShowSettingPanel(), "Settings");
        ShellButton("Encyclopedia", menu, () => SystemManager.instance.ShowEncyclopedia(), "Encyclopedia");
        ShellButton("BackToStart", menu, () => SystemManager.instance.BackToStart(), "BackToStart");
        ShellButton("QuitGame", menu, () => SystemManager.instance.QuitGame(), "QuitGame");
    }

    // The equipment guide (G): a cover with a button per list, the lists (the legendary ones 12 on),
    // each slot opening the shared item info.
    static readonly EquipmentType[][] GuideLists =
    {
        new[] { EquipmentType.Weapon_Sword, EquipmentType.Weapon_GiantSword, EquipmentType.Weapon_Dagger, EquipmentType.Weapon_Flail },
        new[] { EquipmentType.Weapon_Wand, EquipmentType.Weapon_Staff },
        new[] { EquipmentType.Weapon_Bow, EquipmentType.Weapon_Crossbow },
        new[] { EquipmentType.Offhand_Shield, EquipmentType.Offhand_Magic, EquipmentType.Offhand_Quiver },
        new[] { EquipmentType.Helmet }, new[] { EquipmentType.Chest }, new[] { EquipmentType.Belt }, new[] { EquipmentType.Legs },
        new[] { EquipmentType.Boots }, new[] { EquipmentType.Gloves }, new[] { EquipmentType.Necklace, EquipmentType.Trinket },
        new[] { EquipmentType.Ring },
    };

    static void ShellGuide()
    {
        // Builds the guide under equipmentGuidePanel: a cover of list buttons, an item info view,
        // and a display view that holds every list.
        var guide = Add<GuideItemView>("GuideItemView", equipmentGuidePanel);
        guide.GuideCover = Obj("GuideCover", guide);
        for (int i = 0; i < GuideLists.Length; i++)
        {
            // A copy made on each pass, so button List3 opens list 3 and not GuideLists.Length.
            int list = i;
            // The buttons are named List0 to List11, with the label keys GuideList0 to
            // GuideList11.
            ShellButton("List" + i, guide.GuideCover, () => guide.SetAndShowGuideItemDisplayView(list), "GuideList" + i);
        }

        var info = Add<GuideItemInfoView>("GuideItemInfoView", guide);
        // guide.GuideItem holds the info view's GameObject.
        guide.GuideItem = info.gameObject;
        info.DisplayImage = Add<Image>("DisplayImage", info);
        info.NameText = Text("NameText", info);
        info.BaseAttributeText = Text("BaseAttributeText", info);
        info.BaseEquipmentItemEntry = Obj("BaseEquipmentItemEntry", info);
        // The base equipment text is a child of its entry object.
        info.BaseEquipmentItemText = Text("BaseEquipmentItemText", info.BaseEquipmentItemEntry);
        // The sections' headers, which the code hides and shows; the rows' lists beside them, since
        // a row is read (GetComponentInChildren) before it moves to its list.
        info.PrefixContentRoot = Obj("PrefixContentRoot", info);
        Label("Label", info.PrefixContentRoot, "GuideAffixes");
        info.FixedfixContentRoot = Obj("FixedfixContentRoot", info);
        Label("Label", info.FixedfixContentRoot, "GuideFixedAffixes");
        // Each of these fields holds the ScrollRect's GameObject, not its Content child.
        info.PrefixContent = ShellScroll("PrefixContent", info);
        info.SuffixContent = ShellScroll("SuffixContent", info);
        info.FixedfixContent = ShellScroll("FixedfixContent", info);
        // The stats entry prefab is a root with a single Text child.
        info.StatsEntryPrefab = Prefab("GuideStatsEntry", root => Text("Text", root));

        var display = guide.GuideItemDisplayView = Add<GuideItemDisplayView>("GuideItemDisplayView", guide);
        display.GuideScrollRect = Add<ScrollRect>("Scroll", display);
        var legendary = Add<Toggle>("LegendToggle", display);
        // SwitchEquipmentQuality receives the toggle's new on state.
        UnityEventTools.AddPersistentListener(legendary.onValueChanged, display.SwitchEquipmentQuality);
        var items = GameCore.Interface.GetModel<GameDBModel>();
        // Wait blocks until the item database has loaded, because the loop below reads ItemDB. A
        // failed load throws here, as an AggregateException.
        items.LoadDBTask.Wait();
        // There are two lists for each entry of GuideLists: 12 entries give 24 objects, with 0 to
        // 11 normal and 12 to 23 legendary.
        display.GuideItemDisplayObjects = new GameObject[GuideLists.Length * 2];
        for (int i = 0; i < display.GuideItemDisplayObjects.Length; i++)
        {
            // Because % binds before +, i % 12 picks both the name and the equipment group. For
            // example, i = 14 gives LegendList2, the bow and crossbow list.
            var list = display.GuideItemDisplayObjects[i] = Obj((i < 12 ? "List" : "LegendList") + i % 12, display.GuideScrollRect, false);
            list.AddComponent<RectTransform>();
            foreach (var config in items.ItemDB.Items)
                if (config is EquipmentConfigSO e && e.IsLegendary == i >= 12 && Array.IndexOf(GuideLists[i % 12], e.EquipmentType) >= 0)
                {
                    // A config goes into list i when its legendary flag matches i >= 12 and its
                    // EquipmentType is in group i % 12; a legendary dagger, for example, goes into
                    // list 12. Each slot is named after the item and points at the one shared info
                    // view.
                    var slot = Add<GuideItemSlotView>(e.ItemName, list.transform);
                    slot.GuideItemId = e.ItemID;
                    slot.DisplayImage = Add<Image>("DisplayImage", slot);
                    slot.GuideItemNameText = Text("GuideItemNameText", slot);
                    slot.GuideItemInfoView = info;
                }
        }
    }

    /// <summary>
    /// Returns the ScrollRect's GameObject, which has a Content child set as its content.
    /// </summary>
    static GameObject ShellScroll(string name, Component parent)
    {
        var scroll = Add<ScrollRect>(name, parent);
        scroll.content = (RectTransform)Obj("Content", scroll).AddComponent<RectTransform>();
        return scroll.gameObject;
    }

    // A help button that starts its tutorial.
    static void ShellHelper(Component parent, TutorialType type)
    {
        // The helper button's click calls ShouTut, which the helper runs with the tutorial type it
        // has been given.
        var helper = Add<HelperBtn>("HelperBtn", parent);
        helper.TutorialType = type;
        UnityEventTools.AddPersistentListener(helper.gameObject.AddComponent<Button>().onClick, helper.ShouTut);
    }

    /// <summary>
    /// This overload accepts a GameObject parent and forwards its transform.
    /// </summary>
    static void ShellHelper(GameObject parent, TutorialType type) => ShellHelper(parent.transform, type);

    // ---- small builders of this part's views ----

    // A button whose click calls the handler, with its label under it.
    static Button ShellButton(string name, object parent, UnityAction click, string label)
    {
        // The label is skipped when it is null, and every debug panel button passes null.
        var button = BoundButton(name, parent, click);
        if (label != null) Label("Label", button, label);
        return button;
    }
}
