using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The appearance panel (a look picked and kept on confirm), the cloak panel (stat picks, quality
/// steps and devouring legendary gear) and the battle damage statistics the DPS panel reads.
/// </summary>
public class TransmogCloakDpsTests : GameTest
{
    readonly IArchitecture _Core;
    readonly ItemManageSystem _Items;
    readonly PlayerModel _Player;
    readonly HeroSaveData _Hero;
    // Items the code names only by number (ItemDB).
    const int Helmet = 83, Chest = 84, IronSword = 72, Dagger = 78, CloakId = 89, LegendSword = 100, LegendRing = 101;

    public TransmogCloakDpsTests()
    {
        _Hero = TestGame.NewHero(0);
        _Core = TestGame.Core;
        _Items = _Core.GetSystem<ItemManageSystem>();
        _Player = _Core.GetModel<PlayerModel>();
        // The main scene's manager sets this; gear can only be changed there.
        GameCore.GameState.Value = GameStates.MainScreen;
        UnityEngine.Random.InitState(11);
    }

    public override void Dispose()
    {
        base.Dispose();
        CloakView.Instance = null;
    }

    Inventory Bag => _Items.GetInventory(InventoryType.Inventory);
    InventorySlot EquipSlot(EquipmentSlotType type) => _Items.GetInventory(InventoryType.Equipment).Slots[(int)type];

    /// <summary>Adds the item to the bag as a pickup does; returns its slot.</summary>
    InventorySlot Give(Item item)
    {
        _Items.AddItem(item, 1);
        return Bag.Slots.First(s => s.Item == item);
    }

    InventorySlot Give(int itemId) => Give(_Items.GenerateItem(itemId));

    Sprite IconOf(int itemId) => _Items.GetItemConfig(itemId).ItemIcon;

    static EquipTransmogInfo Look(int itemId, bool enhanced = false) => new EquipTransmogInfo { ItemID = itemId, IsEnhance = enhanced };

    // ---- Appearance ------------------------------------------------------------------------

    /// <summary>The list's slot prefab as AppearanceView reads it: a button, the icon as child 1, the selection mark as child 2.</summary>
    static GameObject AppearanceSlotPrefab() => Player.Asset(() =>
    {
        var slot = new GameObject("AppearanceSlot");
        slot.AddComponent<Button>();
        new GameObject("Frame").transform.SetParent(slot.transform, false);
        new GameObject("Icon").AddComponent<Image>().transform.SetParent(slot.transform, false);
        new GameObject("Selected").transform.SetParent(slot.transform, false);
        return slot;
    });

    /// <summary>The main scene's hero outfit and the appearance panel with its eight slot tabs, started.</summary>
    AppearanceView OpenAppearance()
    {
        PlayerOutfit outfit = Make<PlayerOutfit>();
        AppearanceView view = Make<AppearanceView>(v =>
        {
            v.AppearanceSlot = AppearanceSlotPrefab();
            v.PlayerOutfit = outfit;
            v.EmptyAppearanceSprite = Placeholders.Array<Sprite>(8, "EmptyAppearance", v);
            v.EquipSlotTypeEntries = Enumerable.Range(0, 8).Select(i => Make<ToggleEntry>(t => t.ToggleIdx = i)).ToList();
        });
        Player.Frame(0f);
        return view;
    }

    static List<GameObject> Shown(AppearanceView view) =>
        Enumerable.Range(0, view.AppearanceRoot.childCount).Select(i => view.AppearanceRoot.GetChild(i).gameObject).Where(g => g.activeSelf).ToList();

    static Sprite Icon(GameObject slot) => slot.transform.GetChild(1).GetComponent<Image>().sprite;
    static bool Marked(GameObject slot) => slot.transform.GetChild(2).gameObject.activeSelf;
    static void Click(GameObject slot) => slot.GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void APickedLookAndHairAreSavedOnConfirm()
    {
        Give(Helmet);
        AppearanceView view = OpenAppearance();
        int outfitSets = 0, appearanceSets = 0;
        On<PlayerOutfitSetEvent>(e => outfitSets++);
        On<PlayerAppearanceSetEvent>(e => appearanceSets++);

        // The helmet tab lists no look, the plain look and the look of the helmet picked up; the
        // saved no-look is marked.
        List<GameObject> looks = Shown(view);
        Assert.Equal(new[] { view.NoneAppearanceSprite, view.EmptyAppearanceSprite[0], IconOf(Helmet) }, looks.Select(Icon));
        Assert.Equal(new[] { true, false, false }, looks.Select(Marked));
        Click(looks[2]);
        view.SetPlayerHairPart(2);
        Assert.Equal(new[] { false, false, true }, looks.Select(Marked));
        Assert.Equal(Look(-1), _Hero.EquipTransmogDict[EquipmentSlotType.Helmet]);
        Assert.Equal(0, _Hero.PlayerPartDict[PlayerPartType.Hair]);

        view.OnClickConfirm();

        Assert.Equal(Look(Helmet), _Hero.EquipTransmogDict[EquipmentSlotType.Helmet]);
        Assert.Equal(2, _Hero.PlayerPartDict[PlayerPartType.Hair]);
        Assert.Equal((1, 1), (outfitSets, appearanceSets));
        // The save keeps copies: the panel's later edits stay out of it until the next confirm.
        view.SetPlayerHairPart(1);
        Assert.Equal("Hair 3", view.HairPartText.text);
        Assert.Equal(2, _Hero.PlayerPartDict[PlayerPartType.Hair]);
    }

    [Fact]
    public void ALookLeftUnconfirmedIsDroppedOnCloseAndClearingTakesEverySlotBackToNoLook()
    {
        Give(Helmet);
        Give(Chest);
        AppearanceView view = OpenAppearance();
        Click(Shown(view)[2]);
        view.SetPlayerHairPart(3);

        view.gameObject.SetActive(false);
        view.gameObject.SetActive(true);

        // Reopened, the panel shows the saved look and hair again.
        Assert.Equal(Look(-1), _Hero.EquipTransmogDict[EquipmentSlotType.Helmet]);
        Assert.Equal(new[] { true, false, false }, Shown(view).Select(Marked));
        Assert.Equal("Hair 0", view.HairPartText.text);
        view.OnClickConfirm();
        Assert.Equal(0, _Hero.PlayerPartDict[PlayerPartType.Hair]);

        // Looks confirmed on two slots (the chest on the second tab), then cleared.
        Click(Shown(view)[2]);
        view.EquipSlotTypeEntries[1].SwitchOnToggle(true);
        Assert.Equal(IconOf(Chest), Icon(Shown(view)[2]));
        Click(Shown(view)[2]);
        view.OnClickConfirm();
        Assert.Equal(Look(Chest), _Hero.EquipTransmogDict[EquipmentSlotType.Chest]);
        int outfitSets = 0, appearanceSets = 0;
        On<PlayerOutfitSetEvent>(e => outfitSets++);
        On<PlayerAppearanceSetEvent>(e => appearanceSets++);

        view.ClearTransmog();

        Assert.Equal(12, _Hero.EquipTransmogDict.Count);
        Assert.All(_Hero.EquipTransmogDict.Values, look => Assert.Equal(Look(-1), look));
        Assert.Equal((1, 0), (outfitSets, appearanceSets));
        Assert.Equal(new[] { true, false, false }, Shown(view).Select(Marked));
    }

    [Fact]
    public void ATypesLooksAreThoseOfItsItemsWithAnIconAndNoLegendaryIsEnhanced()
    {
        var transmog = _Core.GetSystem<TransmogSystem>();
        Dictionary<EquipmentType, HashSet<EquipTransmogInfo>> unlocked = _Core.GetModel<GameCoreModel>().GameSaveData.UnlockedTransmogDict;
        unlocked[EquipmentType.Chest].Add(Look(Helmet));
        unlocked[EquipmentType.Helmet].Add(Look(9999));
        unlocked[EquipmentType.Weapon_Sword].Add(Look(IronSword, true));
        unlocked[EquipmentType.Weapon_Sword].Add(Look(LegendSword, true));
        unlocked[EquipmentType.Weapon_Sword].Add(Look(LegendSword));

        // A look filed under another type is moved under its item's; an unknown item is left out;
        // the slots from Helmet on also have the plain look (-2).
        List<EquipTransmogInfo> helmets = transmog.GetUnlockedTransmogs(EquipmentType.Helmet);
        Assert.Equal(new[] { Look(-1), Look(-2) }, helmets.Take(2));
        Assert.Contains(Look(Helmet), helmets);
        Assert.DoesNotContain(Look(9999), helmets);
        Assert.DoesNotContain(Look(Helmet), transmog.GetUnlockedTransmogs(EquipmentType.Chest));
        Assert.DoesNotContain(Look(Helmet), unlocked[EquipmentType.Chest]);
        // An enhanced look needs the item's enhanced icon, and a legendary item never has one.
        List<EquipTransmogInfo> swords = transmog.GetUnlockedTransmogs(EquipmentType.Weapon_Sword);
        Assert.Contains(Look(LegendSword), swords);
        Assert.DoesNotContain(Look(LegendSword, true), swords);
        Assert.DoesNotContain(Look(IronSword, true), swords);
        Assert.DoesNotContain(Look(-2), swords);
    }

    [Fact]
    public void TheWeaponTabFollowsTheWeaponWornAndMarksNoLookWhenTheSavedLookIsOfAnotherType()
    {
        var transmog = _Core.GetSystem<TransmogSystem>();
        InventorySlot weapon = EquipSlot(EquipmentSlotType.Weapon);
        if (weapon.Item != null) _Items.SwitchEquipItem(weapon, Bag.Slots.First(s => s.Item == null));
        Assert.Equal(EquipmentType.Weapon_None, transmog.GetTransmogEquipmentType(EquipmentSlotType.Weapon));
        Assert.Equal(EquipmentType.Cloak, transmog.GetTransmogEquipmentType(EquipmentSlotType.Cloak));
        Give(LegendSword);
        AppearanceView view = OpenAppearance();
        view.EquipSlotTypeEntries[6].SwitchOnToggle(true);
        Assert.Equal(new[] { view.NoneAppearanceSprite }, Shown(view).Select(Icon));

        // Wearing a sword refreshes the open tab with the sword looks.
        _Items.SwitchEquipItem(Give(IronSword), weapon);
        Assert.Equal(EquipmentType.Weapon_Sword, transmog.GetTransmogEquipmentType(EquipmentSlotType.Weapon));
        List<GameObject> looks = Shown(view);
        Assert.Equal(view.NoneAppearanceSprite, Icon(looks[0]));
        Assert.Equal(new HashSet<Sprite> { IconOf(IronSword), IconOf(LegendSword) }, looks.Skip(1).Select(Icon).ToHashSet());
        Click(looks.First(l => Icon(l) == IconOf(LegendSword)));
        view.OnClickConfirm();
        Assert.Equal(Look(LegendSword), _Hero.EquipTransmogDict[EquipmentSlotType.Weapon]);

        // With a dagger worn the sword look cannot show, so the tab marks no look.
        _Items.SwitchEquipItem(Give(Dagger), weapon);
        looks = Shown(view);
        Assert.Equal(new[] { view.NoneAppearanceSprite, IconOf(Dagger) }, looks.Select(Icon));
        Assert.Equal(new[] { true, false }, looks.Select(Marked));
    }

    // ---- Cloak ----------------------------------------------------------------------------

    StatsEntry Stat(int statsId) => new StatsEntry(_Items.GetStatsModifierConfig(statsId), 0);

    /// <summary>A cloak that has taken its five picks (level 6, Epic) and holds the exp of its next level.</summary>
    Cloak CloakAtLevelSix()
    {
        var cloak = (Cloak)_Items.GenerateItem(CloakId);
        cloak.Level = 6;
        cloak.ItemID = CloakId + 2;
        cloak.ItemName = "CloakEpic";
        cloak.SetQuality(QualityType.Epic);
        cloak.Exp = 40_000_000;
        cloak.PrefixStats.AddRange(new[] { 21, 26 }.Select(Stat));
        cloak.SuffixStats.AddRange(new[] { 30, 31, 32 }.Select(Stat));
        return cloak;
    }

    /// <summary>count elements made by make, each on its own frame object under home (the views show and hide the frames).</summary>
    static T[] Framed<T>(Component home, int count, Func<GameObject, T> make) => Enumerable.Range(0, count).Select(i =>
    {
        var frame = new GameObject("Frame" + i);
        frame.transform.SetParent(home.transform, false);
        var element = new GameObject("Element" + i);
        element.transform.SetParent(frame.transform, false);
        return make(element);
    }).ToArray();

    /// <summary>The cloak panel, opened on the bag slot as a shift-right-click does, and started.</summary>
    CloakView OpenCloak(InventorySlot cloakSlot)
    {
        CloakView view = Make<CloakView>(v =>
        {
            v.Quality = Placeholders.Array<Sprite>(4, "Quality", v);
            v.PrefixStats = Placeholders.Array<TextMeshProUGUI>(2, "Prefix", v);
            v.SuffixStats = Placeholders.Array<TextMeshProUGUI>(5, "Suffix", v);
            v.StatsToSelectTexts = Framed(v, 3, go => go.AddComponent<TextMeshProUGUI>());
            v.DevourEquipBtns = Framed(v, 2, go => go);
            // A serialized struct of scene references, which the placeholders leave blank.
            TextMeshProUGUI[] texts = Placeholders.Array<TextMeshProUGUI>(3, "CloakInfoText", v);
            v.CloakInfo = new EquipmentInformation
            {
                EquipmentBaseInfoText = texts[0], EquipmentBaseAttributeText = texts[1], EquipmentRequireHint = texts[2],
                PotionFill = Placeholders.Array<Image>(1, "PotionFill", v)[0], TrinketHint = new GameObject("TrinketHint"),
            };
        });
        CloakView.ShowCloakInfo(InventoryType.Inventory, Array.IndexOf(Bag.Slots, cloakSlot));
        Player.Frame(0f);
        return view;
    }

    [Fact]
    public void ALegendaryRingDevouredByALevelSixCloakGivesItASuffixAndTheLegendStep()
    {
        Cloak cloak = CloakAtLevelSix();
        InventorySlot cloakSlot = Give(cloak);
        InventorySlot ringSlot = Give(LegendRing);
        var ring = (Equipment)ringSlot.Item;
        CloakView view = OpenCloak(cloakSlot);
        CloakDevourSlotView devourSlot = Make<CloakDevourSlotView>(d => d.EquipDisplay.gameObject.SetActive(false));
        Player.Frame(0f);
        int devoured = 0;
        On<DevourEquipmentEvent>(e => devoured++);
        Assert.True(cloakSlot.IsLocked);

        // Its picks done and its exp full, the stats button opens the first devour slot.
        Assert.True(view.SelectNewStatsBtn.activeSelf);
        view.InitBaseStatsChoices();
        Assert.True(view.DevourEquipmentRoot.activeSelf);
        Assert.Equal(0, _Player.CloakInfo.DevourEquipIndex);
        // The ring dropped on the devour slot, as the bag slot's drop does, shows there.
        devourSlot.OnPointerEnter(null);
        Assert.True(_Items.CanDevourEquipment(ring));
        _Items.SetDevouredEquipment(ringSlot);
        Assert.True(devourSlot.EquipDisplay.gameObject.activeSelf);
        Assert.True(ringSlot.IsLocked);

        view.DevourEquipment();

        Assert.Null(ringSlot.Item);
        Assert.False(ringSlot.IsLocked);
        Assert.Equal(new[] { 30, 31, 32 }, cloak.SuffixStats.Take(3).Select(s => s.StatsID));
        Assert.Equal(4, cloak.SuffixStats.Count);
        Assert.Contains(cloak.SuffixStats[3].StatsID, ring.SuffixStats.Select(s => s.StatsID));
        // The legend step: level 7 as the next config (the legend cloak), level 6's exp spent.
        Assert.Equal((7, QualityType.Legend, CloakId + 3, "CloakLegend", 0), (cloak.Level, cloak.GetQuality(), cloak.ItemID, cloak.ItemName, cloak.Exp));
        Assert.Contains(Look(CloakId + 3), _Core.GetModel<GameCoreModel>().GameSaveData.UnlockedTransmogDict[EquipmentType.Cloak]);
        Assert.Equal(1, devoured);
        Assert.False(devourSlot.EquipDisplay.gameObject.activeSelf);
        Assert.Null(_Player.CloakInfo.ConsumeEquipmentSlot);
        // Without the exp of another devour the panel closes; the devoured suffix shows.
        Assert.False(view.DevourEquipmentRoot.activeSelf);
        Assert.Equal(-1, _Player.CloakInfo.DevourEquipIndex);
        Assert.Equal("max", view.CloakLevelText.text);
        Assert.True(view.SuffixStats[3].gameObject.activeSelf);
        Assert.True(view.DevourEquipBtns[0].transform.parent.gameObject.activeSelf);
        Assert.False(view.DevourEquipBtns[0].activeSelf);
    }

    [Fact]
    public void EachLevelsPickAddsTwoPrefixesThenSuffixesAndLevelsThreeAndSixStepUpTheQuality()
    {
        var cloak = (Cloak)_Items.GenerateItem(CloakId);
        InventorySlot slot = Give(cloak);
        // Abyss kills give a fifth of their exp, up to what levels 1 to 5 cost in all.
        cloak.AddExp(250_000_000, ChallengeType.Abyss);
        Assert.Equal(43_000_000, cloak.Exp);
        CloakView view = OpenCloak(slot);
        var steps = new List<(int, QualityType, int)>();

        for (int level = 1; level < 6; level++)
        {
            Assert.True(view.SelectNewStatsBtn.activeSelf);
            view.InitBaseStatsChoices();
            // Up to three distinct choices from the config's prefix pool (then suffix pool), none already taken.
            var config = (EquipmentConfigSO)_Items.GetItemConfig(cloak.ItemID);
            List<StatsEntry> taken = level <= 2 ? cloak.PrefixStats : cloak.SuffixStats;
            List<int> pool = (level <= 2 ? config.PrefixStatsModifierID : config.SuffixStatsModifierID).ToList();
            int[] offered = cloak.StatsToSelect.Select(s => s.StatsID).ToArray();
            Assert.Equal(Math.Min(3, pool.Count - taken.Count), offered.Length);
            Assert.Equal(offered.Length, offered.Distinct().Count());
            Assert.All(offered, id => Assert.Contains(id, pool));
            Assert.DoesNotContain(offered, id => taken.Any(s => s.StatsID == id));
            Assert.True(view.StatsToSelectRoot.activeSelf);

            view.SelectStats(1);

            Assert.Equal(offered[1], taken.Last().StatsID);
            Assert.Empty(cloak.StatsToSelect);
            Assert.False(view.StatsToSelectRoot.activeSelf);
            steps.Add((cloak.Level, cloak.GetQuality(), cloak.ItemID));
        }

        Assert.Equal(new[]
        {
            (2, QualityType.Normal, CloakId), (3, QualityType.Rare, CloakId + 1), (4, QualityType.Rare, CloakId + 1),
            (5, QualityType.Rare, CloakId + 1), (6, QualityType.Epic, CloakId + 2),
        }, steps);
        Assert.Equal((2, 3, 0, "CloakEpic"), (cloak.PrefixStats.Count, cloak.SuffixStats.Count, cloak.Exp, cloak.ItemName));
        Assert.False(view.SelectNewStatsBtn.activeSelf);
        // A full set of picks takes no more.
        cloak.StatsToSelect.Add(Stat(22));
        cloak.Exp = 40_000_000;
        view.SelectStats(0);
        Assert.Equal((6, 2, 3), (cloak.Level, cloak.PrefixStats.Count, cloak.SuffixStats.Count));
    }

    [Fact]
    public void CloakExpIsCappedByTheBattlesModeAndTheLevelItMayReach()
    {
        Cloak Fed(int level, ChallengeType mode, int exp)
        {
            var cloak = (Cloak)_Items.GenerateItem(CloakId);
            cloak.Level = level;
            cloak.AddExp(exp, mode);
            return cloak;
        }
        // Story and other modes: up to level 3, i.e. what levels 1 and 2 cost.
        Assert.Equal(2_000_000, Fed(1, ChallengeType.Story, 50_000_000).Exp);
        Assert.Equal(200_000, Fed(2, ChallengeType.Story, 1_000_000).Exp);
        Assert.Equal(0, Fed(3, ChallengeType.Story, 1_000_000).Exp);
        // Abyss: up to level 6.
        Assert.Equal(25_000_000, Fed(5, ChallengeType.Abyss, 500_000_000).Exp);
        Assert.Equal(0, Fed(6, ChallengeType.Abyss, 1_000_000).Exp);
        // Demonic Abyss: through level 7, and 800000000 beyond.
        Cloak top = Fed(7, ChallengeType.DemonicAbyss, 2_000_000_000);
        top.AddExp(2_000_000_000, ChallengeType.DemonicAbyss);
        top.AddExp(2_000_000_000, ChallengeType.DemonicAbyss);
        Assert.Equal(880_000_000, top.Exp);
        Cloak fed = Fed(6, ChallengeType.DemonicAbyss, 1_000_000);
        Assert.Equal(200_000, fed.Exp);
        Assert.Equal("FromDemonAbyss", fed.GetExpSource());
        Assert.Equal("FromAnyMode", Fed(2, ChallengeType.Story, 1_000_000).GetExpSource());
    }

    [Fact]
    public void OnlyLegendaryGearOtherThanACloakIsDevouredAndAtLevelSevenADevourReplacesTheSlotForTheLevelsExp()
    {
        Cloak cloak = CloakAtLevelSix();
        CloakView view = OpenCloak(Give(cloak));
        InventorySlot ringSlot = Give(LegendRing);
        var ring = (Equipment)ringSlot.Item;
        var helmet = (Equipment)Give(Helmet).Item;
        helmet.SetQuality(QualityType.Epic);
        var otherCloak = (Cloak)Give(CloakId).Item;
        otherCloak.SetQuality(QualityType.Legend);

        // Nothing before a devour slot is chosen.
        Assert.False(_Items.CanDevourEquipment(ring));
        view.ShowDevourEquipPanel(1);
        Assert.False(view.DevourEquipmentRoot.activeSelf);
        view.ShowDevourEquipPanel(0);
        Assert.True(_Items.CanDevourEquipment(ring));
        Assert.False(_Items.CanDevourEquipment(helmet));
        Assert.False(_Items.CanDevourEquipment(otherCloak));
        ring.IsLocked = true;
        Assert.False(_Items.CanDevourEquipment(ring));
        ring.IsLocked = false;
        _Items.SetDevouredEquipment(ringSlot);
        view.DevourEquipment();
        Assert.Equal(7, cloak.Level);

        // At level 7 another devour waits for that level's 80000000 exp (Demonic Abyss only).
        InventorySlot swordSlot = Give(LegendSword);
        var sword = (Equipment)swordSlot.Item;
        view.ShowDevourEquipPanel(0);
        Assert.False(view.DevourEquipmentRoot.activeSelf);
        Assert.False(_Items.CanDevourEquipment(sword));
        cloak.AddExp(500_000_000, ChallengeType.DemonicAbyss);
        Assert.Equal(100_000_000, cloak.Exp);
        view.ShowDevourEquipPanel(0);
        _Items.SetDevouredEquipment(swordSlot);
        view.DevourEquipment();

        // It replaces the devoured suffix and stays a level 7 legend cloak.
        Assert.Null(swordSlot.Item);
        Assert.Equal(4, cloak.SuffixStats.Count);
        Assert.Contains(cloak.SuffixStats[3].StatsID, sword.SuffixStats.Select(s => s.StatsID));
        Assert.Equal((7, QualityType.Legend, CloakId + 3, 20_000_000), (cloak.Level, cloak.GetQuality(), cloak.ItemID, cloak.Exp));
    }

    // ---- DPS statistics ---------------------------------------------------------------------

    DPSStatisticsManager Dps => _Player.DPSStatisticsManager;
    BattleManageSystem Bms => _Core.GetSystem<BattleManageSystem>();

    /// <summary>The first story stage, started as BattleManager starts it.</summary>
    BattleUnit StartStoryBattle(int seed)
    {
        UnityEngine.Random.InitState(seed);
        _Core.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.Story;
        _Core.SendCommand(new SetStoryChapterCommand(0));
        return TestGame.StartBattle();
    }

    /// <summary>A row of the DPS list as its prefab holds it.</summary>
    static GameObject DpsRowPrefab() => Player.Asset(() =>
    {
        var row = new GameObject("DpsEntry");
        Placeholders.Fill(row.AddComponent<DpsEntry>());
        return row;
    });

    static List<DpsEntry> Rows(DPSController panel) =>
        Enumerable.Range(0, panel.skillListContent.childCount).Select(i => panel.skillListContent.GetChild(i))
            .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<DpsEntry>()).ToList();

    readonly Dictionary<BattleUnit, BattleUnitDisplay> _Displays = new Dictionary<BattleUnit, BattleUnitDisplay>();

    /// <summary>The slot display a hit is aimed at, set up for its unit as BattleManager does on SpawnUnitEvent.</summary>
    BattleUnitDisplay DisplayOf(BattleUnit unit)
    {
        if (_Displays.TryGetValue(unit, out BattleUnitDisplay display)) return display;
        display = Make<BattleUnitDisplay>(d =>
        {
            d.BattlePosition = unit.BattlePosition;
            d.UnitDisplay.gameObject.AddComponent<EventTrigger>();
            d.ResourceBorders = new Sprite[3];
        });
        display.Init();
        display.UnitAnimCtr.Parent = display;
        return _Displays[unit] = display;
    }

    /// <summary>
    /// As BattleTests does: a cast sent by the frame loop that is not dodged goes to its skill's
    /// damage effect. Returns the hits as TakeDamageEvent sends them, with the skill cast.
    /// </summary>
    List<(BattleUnit Caster, BattleUnit Target, int SkillId, double Value, bool Crit)> LandHits()
    {
        var hits = new List<(BattleUnit, BattleUnit, int, double, bool)>();
        SkillInstance casting = null;
        On<TakeDamageEvent>(e => hits.Add((e.Attacker, e.Target, casting?.SkillID ?? -1, e.Damage.DamageValue.ToDouble(), e.Damage.IsCritical)));
        On<UnitCastSequenceEvent>(e =>
        {
            BattleUnit target = Bms.GetUnitBaseOnBattlePosition(e.Target);
            DealDmgEffect effect = _Core.GetSystem<SkillSystem>().GetSkillConfig(e.SkillInstance.SkillID).EffectPrefab
                .GetComponent<SkillEffectView>().Effects.OfType<DealDmgEffect>().FirstOrDefault();
            if (target == null || effect == null || Bms.IsDodge(e.Caster, target, e.SkillInstance)) return;
            casting = e.SkillInstance;
            effect.CastSkill(e.Caster, DisplayOf(target), e.SkillInstance);
            casting = null;
        });
        return hits;
    }

    void RunFrames(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Bms.UpdateGameStatusPerFrame(0.1f);
            Player.Frame(0.1f);
        }
    }

    [Fact]
    public void ABattlesHitsAreCountedPerSkillAndItsDPSIsTheTotalOverTheBattleTime()
    {
        DPSController panel = Make<DPSController>(c => c.skillItemPrefab = DpsRowPrefab());
        Player.Frame(0f);
        var hits = LandHits();
        BattleUnit player = StartStoryBattle(21);
        player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 50);
        Assert.True(Dps.IsSessionActive);

        RunFrames(100);

        // The panel's frames advance the battle time.
        Assert.Equal(10f, Dps.BattleTimer, 0.01f);
        var dealt = hits.Where(h => h.Caster == player).ToList();
        var taken = hits.Where(h => h.Target == player).ToList();
        Assert.NotEmpty(dealt);
        Assert.NotEmpty(taken);
        void AssertRecords(Dictionary<int, BattleRecord> records, List<(BattleUnit Caster, BattleUnit Target, int SkillId, double Value, bool Crit)> tally)
        {
            Assert.Equal(tally.Select(h => h.SkillId).Distinct().OrderBy(id => id), records.Keys.OrderBy(id => id));
            foreach (var bySkill in tally.GroupBy(h => h.SkillId))
            {
                BattleRecord record = records[bySkill.Key];
                Assert.Equal(bySkill.Count(), record.HitCnt);
                Assert.Equal(bySkill.Count(h => h.Crit), record.CrtCnt);
                Assert.Equal(bySkill.Sum(h => h.Value), record.SkillDamage.ToDouble(), 1e-6 * bySkill.Sum(h => h.Value));
            }
        }
        AssertRecords(Dps.GetCurrentSkillDamage(), dealt);
        AssertRecords(Dps.GetTakeSkillDamage(), taken);
        int attack = player.BaseAttackSkills[0].SkillID;
        Assert.InRange(Dps.GetCurrentSkillDamage()[attack].CrtCnt, 1, dealt.Count - 1);
        Assert.Contains(DamageType.Physical, Dps.GetCurrentSkillDamage()[attack].DamageTypes);
        double total = dealt.Sum(h => h.Value);
        Assert.Equal(total, Dps.GetCurTotalDamageDealt().ToDouble(), 1e-6 * total);
        Assert.Equal(total / Dps.BattleTimer, Dps.GetPlayerDealtDPS().ToDouble(), 1e-4 * total);
        Assert.Equal(Dps.GetSkillTotalDamage(attack).ToDouble() / Dps.BattleTimer, Dps.GetSkillDps(attack).ToDouble(), 1e-4 * total);
        Assert.Equal(taken.Sum(h => h.Value), Dps.GetCurTotalDamageTaken().ToDouble(), 1e-6 * taken.Sum(h => h.Value));

        // The panel lists a Total row first, then a row per skill with its share of the total.
        panel.OnLogTypeToggleChanged(0);
        List<DpsEntry> rows = Rows(panel);
        Assert.Equal(1 + Dps.GetCurrentSkillDamage().Count, rows.Count);
        Assert.Equal(GameInfoTableNames.DpsRecordTotal, rows[0].skillNameText.text);
        Assert.Equal(1f, rows[0].barFillImage.fillAmount, 0.001f);
        string attackName = _Core.GetSystem<SkillSystem>().GetSkillConfig(attack).SkillName + "_Name";
        DpsEntry attackRow = rows.Single(r => r.skillNameText.text == attackName);
        Assert.Equal((float)(Dps.GetSkillTotalDamage(attack).ToDouble() / total), attackRow.barFillImage.fillAmount, 0.001f);
        attackRow.clickButton.onClick.Invoke();
        Assert.StartsWith(attackName, panel.detailText.text);
        Assert.Contains(GameInfoTableNames.DpsRecordHit + ": " + Dps.GetCurrentSkillDamage()[attack].HitCnt, panel.detailText.text);
    }

    [Fact]
    public void OnlyTheHerosHitsAndHitsOnItCountAndOnlyWhileItsBattleLasts()
    {
        DPSController panel = Make<DPSController>(c => c.skillItemPrefab = DpsRowPrefab());
        Player.Frame(0f);
        BattleUnit player = StartStoryBattle(22);
        BattleUnit[] enemies = _Core.GetModel<BattleStatsModel>().EnemyUnits.Where(u => u != null).ToArray();
        SkillInstance attack = player.BaseAttackSkills[0];
        SkillInstance enemyAttack = enemies[0].BaseAttackSkills[0];
        foreach (BattleUnit enemy in enemies)
        {
            enemy.UnitStats.SetStatsValue(StatsType.MaxHP, (SuperNumber)1e12);
            enemy.CurHp = enemy.UnitStats.MaxHP;
        }
        Damage Hit(double value, bool crit, DamageType type, params ElementDamageType[] elements) =>
            new Damage(new HashSet<ElementDamageType>(elements), new[] { type }, value, crit, false, false);
        // No time has passed yet: no DPS.
        Assert.Equal(SuperNumber.Zero, Dps.GetPlayerDealtDPS());

        Bms.SettleUnitDamage(player, enemies[0], attack, Hit(100, false, DamageType.Physical));
        Bms.SettleUnitDamage(player, enemies[0], attack, Hit(300, true, DamageType.Magical, ElementDamageType.Fire));
        Bms.SettleUnitDamage(player, enemies[1], attack, Hit(200, true, DamageType.Physical, ElementDamageType.Fire));
        Bms.SettleUnitDamage(enemies[0], player, enemyAttack, Hit(40, false, DamageType.Physical));
        Bms.SettleUnitDamage(enemies[0], enemies[1], enemyAttack, Hit(50, false, DamageType.Physical));
        RunFrames(4);

        BattleRecord record = Dps.GetCurrentSkillDamage()[attack.SkillID];
        Assert.Equal((3, 2, 600.0), (record.HitCnt, record.CrtCnt, record.SkillDamage.ToDouble()));
        Assert.Equal(new[] { DamageType.Physical, DamageType.Magical }, record.DamageTypes);
        Assert.Equal(new[] { ElementDamageType.Fire }, record.ElementTypes);
        Assert.Equal(new[] { enemyAttack.SkillID }, Dps.GetTakeSkillDamage().Keys);
        Assert.Equal(40.0, Dps.GetSkillTakeDamage(enemyAttack.SkillID).ToDouble());
        Assert.Equal(40.0 / Dps.BattleTimer, Dps.GetPlayerReceivedDPS().ToDouble(), 1e-3);
        Assert.Equal(SuperNumber.Zero, Dps.GetSkillTotalDamage(enemyAttack.SkillID));
        // The taken view lists its own rows.
        panel.OnLogTypeToggleChanged(1);
        Assert.Equal(2, Rows(panel).Count);
        Assert.Equal("40", Rows(panel)[1].dpsValueText.text.Trim());

        // Once the battle is over nothing more is counted and its time stands still.
        Bms.ConcludeBattle();
        float time = Dps.BattleTimer;
        Bms.SettleUnitDamage(player, enemies[0], attack, Hit(100, false, DamageType.Physical));
        Player.Frame(0.1f);
        Assert.False(Dps.IsSessionActive);
        Assert.Equal(time, Dps.BattleTimer);
        Assert.Equal(600.0, Dps.GetCurTotalDamageDealt().ToDouble());

        // The next battle starts from nothing and the panel drops the last battle's rows.
        player = StartStoryBattle(23);
        Assert.Empty(Dps.GetCurrentSkillDamage());
        Assert.Empty(Dps.GetTakeSkillDamage());
        Assert.Equal(0f, Dps.BattleTimer);
        Assert.Empty(Rows(panel));
    }
}
