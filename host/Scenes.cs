// The scenes, as the Unity player would load them: which of the project's MonoBehaviours each
// scene holds, the inspector bindings the flow needs, and the array lengths the code indexes. Every
// other inspector reference gets a blank placeholder (Placeholders.Fill).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;

public static partial class Scenes
{
    // How long a fade to or from black plays.
    const double FadeSeconds = 0.5;
    static readonly List<Component> built = new List<Component>();

    /// <summary>Player.SceneBuilder: builds the named scene's objects.</summary>
    public static void Build(string scene)
    {
        built.Clear();
        Add<EventSystem>("EventSystem");
        if (scene == "StartScene") StartScene();
        else if (scene == "MainScene") MainScene();
        else if (scene == "BattleScene") BattleScene();
        else throw new ArgumentException("no scene " + scene);
        foreach (var c in built.ToArray()) Placeholders.Fill(c);
    }

    static GameObject Obj(string name, Component parent = null, bool active = true)
    {
        // Under the canvas, as every UI object in Unity, it has a RectTransform.
        var go = parent != null && parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Component parent = null, bool active = true) where T : Component
    {
        var c = Obj(name, parent, active).AddComponent<T>();
        built.Add(c);
        return c;
    }

    static T[] Many<T>(int count, string name, Component parent, bool active = true) where T : Component
    {
        var all = new T[count];
        for (int i = 0; i < count; i++) all[i] = Add<T>(name + i, parent, active);
        return all;
    }

    // ---- the widgets every part's views use ----

    /// <summary>parent as a component: a GameObject's transform, or the component itself.</summary>
    static Component Parent(object parent) => parent is GameObject go ? go.transform : (Component)parent;

    static TextMeshProUGUI Text(string name, object parent) => Add<TextMeshProUGUI>(name, Parent(parent));

    /// <summary>A text that shows its localized key.</summary>
    static TextMeshProUGUI Label(string name, object parent, string key)
    {
        var text = Add<TextMeshProUGUI>(name, Parent(parent), false);
        text.gameObject.AddComponent<LocalizedTmpText>().EntryKey = key;
        text.gameObject.SetActive(true);
        return text;
    }

    /// <summary>A Button whose click calls click (a persistent listener, as the inspector binds it).</summary>
    static UnityEngine.UI.Button BoundButton(string name, object parent, UnityAction click = null, bool active = true)
    {
        var button = Add<UnityEngine.UI.Button>(name, Parent(parent), active);
        if (click != null) UnityEventTools.AddPersistentListener(button.onClick, click);
        return button;
    }

    /// <summary>A toggle entry with its Toggle, whose change switches the entry as the inspector binds
    /// it: its index, in group, on or off.</summary>
    static ToggleEntry Entry(ToggleEntry entry, int idx, UnityEngine.UI.ToggleGroup group = null, bool on = false)
    {
        entry.ToggleIdx = idx;
        entry.Toggle = entry.gameObject.AddComponent<UnityEngine.UI.Toggle>();
        entry.Toggle.SetIsOnWithoutNotify(on);
        entry.Toggle.group = group;
        UnityEventTools.AddPersistentListener(entry.Toggle.onValueChanged, entry.SwitchOnToggle);
        return entry;
    }

    // The fades: each timeline's finish calls its signal, which ScreenSwitchManager's handlers
    // take; the fade to black then loads the scene it names, the fade from black calls fadedIn.
    static void Fades(UnityAction fadedIn)
    {
        var fades = Add<ScreenSwitchManager>("ScreenSwitchManager");
        fades.IsNeedDBLoad = true;
        fades.fadeFromBlackTimeline = Timeline("FadeFromBlack", fades, fades.FadeFromBlackFinished);
        fades.fadeToBlackTimeline = Timeline("FadeToBlack", fades, fades.FadeToBlackFinished);
        fades.fadeToBlackFinishedEvent = new UnityEvent<SceneType>();
        UnityEventTools.AddPersistentListener(fades.fadeToBlackFinishedEvent, fades.LoadGameScene);
        fades.fadeFromBlackFinishedEvent = new UnityEvent();
        if (fadedIn != null) UnityEventTools.AddPersistentListener(fades.fadeFromBlackFinishedEvent, fadedIn);
    }

    static CutSceneTimeLine Timeline(string name, Component parent, UnityAction finished)
    {
        var timeline = Add<CutSceneTimeLine>(name, parent);
        timeline.cutsceneTimeline = timeline.gameObject.AddComponent<PlayableDirector>();
        timeline.cutsceneTimeline.playableAsset = new TimelineAsset { fixedDuration = FadeSeconds };
        timeline.cutsceneTimeline.stopped += director => timeline.TimelineFinished();
        timeline.cutsceneTimelineFinished = new UnityEvent();
        UnityEventTools.AddPersistentListener(timeline.cutsceneTimelineFinished, finished);
        return timeline;
    }

    // ---- StartScene: the managers that live across scenes, the title and the save slots ----
    static void StartScene()
    {
        var system = Add<SystemManager>("SystemManager");
        var sound = Add<SoundManager>("SoundManager");
        sound.SfxSources = Placeholders.Array<AudioSource>(4, "SfxSource", sound);
        sound.BGMList = new[] { new AudioClip { name = "BGM" } };
        sound.BattleList = new[] { new AudioClip { name = "Battle" } };
        sound.BossFightList = new[] { new AudioClip { name = "BossFight" } };
        Fades(null);
        Add<StartGameManager>("StartGameManager");

        var select = Add<SelectSaveController>("SelectSaveController");
        select.SelectPanel = Obj("SelectPanel", select);
        select.SaveSlots = Many<SelectSaveSlot>(50, "SaveSlot", select.SelectPanel.transform, false);
        for (int i = 0; i < select.SaveSlots.Length; i++)
        {
            select.SaveSlots[i].slotIdx = i;
            select.SaveSlots[i].Camera = Add<Camera>("Camera", select.SaveSlots[i]);
            select.SaveSlots[i].Camera.targetTexture = new RenderTexture();
        }
        select.CreatePanel = Obj("CreatePanel", select, false);
        select.PlayerNameInput = Add<TMPro.TMP_InputField>("PlayerNameInput", select.CreatePanel.transform);
        select.PlayerOutfit = Add<PlayerOutfit>("PlayerOutfit", select.CreatePanel.transform);
        select.PlayerOutfit.IsCreateCharacter = true;
        select.SpecInfo = Add<SpecInfo>("SpecInfo", select.CreatePanel.transform);
        select.HairPartText = Add<TMPro.TextMeshProUGUI>("HairPartText", select.CreatePanel.transform);
        select.EyePartText = Add<TMPro.TextMeshProUGUI>("EyePartText", select.CreatePanel.transform);
        // One pick mark per career (PlayerSpec values 0, 7, 14, ...).
        select.ComfirmPickImgs = Placeholders.Array<GameObject>(Enum.GetValues(typeof(PlayerSpec)).Length / 7, "PickMark", select.CreatePanel.transform);
        select.StartMovie = Obj("StartMovie", select, false);
        SystemStart(system);
        ShellStart(system);
    }

    // ---- MainScene: the hub ----
    static void MainScene()
    {
        MainCamera();
        var hub = Add<MainSceneManager>("MainSceneManager");
        Fades(hub.SetMainGameState);
        Add<GoldResourceView>("Gold");
        Add<LevelInfo>("Level");
        ExtraPanels();

        // The NPCs, shown by the hero's unlocks (MainSceneManager.Start), each opening its panel.
        hub.StatueView = Npc("Statue", FunctionType.None, UIPanelType.DifficultySelect);
        hub.Shop = Npc("Shop", FunctionType.Shop, UIPanelType.Shop);
        hub.PetShop = Npc("PetShop", FunctionType.PetShop, UIPanelType.PetShop);
        hub.BlackMarket = Npc("BlackMarket", FunctionType.BlackMarket, UIPanelType.BlackMarket);
        hub.BlackSmith = Npc("BlackSmith", FunctionType.BlackSmith, UIPanelType.BlackSmith);
        hub.Bar = Npc("Bar", FunctionType.Bar, UIPanelType.Bar);
        hub.QuestBoard = Npc("QuestBoard", FunctionType.QuestBoard, UIPanelType.QuestBoard);
        hub.FuncUnlockEffect = Effect("FuncUnlockEffect");
        CorePanel();

        // The portal opens the raid panel: the challenge modes (one toggle per ChallengeType) and
        // the story chapter with its five stages.
        var portal = Add<PortalView>("Portal");
        portal.RaidEnterPanel = Obj("RaidEnterPanel", portal, false);
        var panel = Add<UIFunctionPanel>("RaidEnter", portal.RaidEnterPanel.transform);
        panel.PanelType = UIPanelType.RaidEnter;
        var raid = Add<RaidEnterController>("RaidEnterController", panel);
        raid.ModeToggles = Many<ToggleEntry>(Enum.GetValues(typeof(ChallengeType)).Length - 1, "Mode", raid);
        for (int i = 0; i < raid.ModeToggles.Length; i++) raid.ModeToggles[i].ToggleIdx = i;
        var story = Add<StoryModeView>("StoryModeView", panel);
        story.StageOptionViews = Many<StageOptionView>(5, "Stage", story);

        // Each part's views, in these files: Scenes.System.cs, Scenes.Shell.cs, Scenes.Modes.cs,
        // Scenes.BattleScreen.cs, Scenes.Items.cs, Scenes.Craft.cs, Scenes.Pets.cs.
        ShellMain(hub);
        ModesMain(hub, raid);
        ItemsMain(hub);
        CraftMain(hub);
        PetsMain(hub);
        SystemLate();
    }

    // The UI root that panels hang under.
    static Canvas canvas;

    // A hub NPC and its panel (inactive until the NPC is clicked).
    static NPCView Npc(string name, FunctionType function, UIPanelType panelType)
    {
        var npc = Add<NPCView>(name, null, false);
        npc.FunctionType = function;
        npc.NPCAnimator = npc.gameObject.AddComponent<Animator>();
        npc.IntroArrow = Obj("IntroArrow", npc, false);
        npc.NPCPanel = Panel(name + "Panel", panelType, canvas).gameObject;
        return npc;
    }

    /// <summary>An inactive UIFunctionPanel of that type.</summary>
    static UIFunctionPanel Panel(string name, UIPanelType type, Component parent)
    {
        var panel = Add<UIFunctionPanel>(name, parent, false);
        panel.PanelType = type;
        return panel;
    }

    // PlayerCorePanel: its seven switch buttons (each Button's click switches it) and their
    // panels, and the buttons that open the star map, the pet expedition and the equipment guide.
    static PlayerCorePanel core;

    static void CorePanel()
    {
        core = Add<PlayerCorePanel>("PlayerCorePanel", canvas);
        SwitchBtn Switch(string name)
        {
            var btn = Add<SwitchBtn>(name + "Btn", core);
            btn.BtnDisplay = btn.gameObject.AddComponent<UnityEngine.UI.Image>();
            btn.Button = btn.gameObject.AddComponent<UnityEngine.UI.Button>();
            UnityEventTools.AddPersistentListener(btn.Button.onClick, btn.Switch);
            btn.Hint = Obj("Hint", btn, false);
            return btn;
        }
        core.BagBtn = Switch("Bag");
        core.BagPanel = Panel("BagPanel", UIPanelType.Inventory, canvas).gameObject;
        core.SkillBtn = Switch("Skill");
        core.SkillPanel = Panel("SkillPanel", UIPanelType.SkillBook, canvas).gameObject;
        core.TalentBtn = Switch("Talent");
        core.TalentPanel = Panel("TalentPanel", UIPanelType.TalentTree, canvas).gameObject;
        core.PetBtn = Switch("Pet");
        core.PetPanel = Panel("PetPanel", UIPanelType.PetPanel, canvas).gameObject;
        core.MenuBtn = Switch("Menu");
        core.MenuPanel = Obj("MenuPanel", canvas, false);
        core.PlayerInfoBtn = Switch("PlayerInfo");
        core.PlayerInfoPanel = Panel("PlayerInfoPanel", UIPanelType.PlayerInfo, canvas).gameObject;
        core.SharedCurrencyBtn = Switch("SharedCurrency");
        core.SharedCurrencyPanel = Obj("SharedCurrencyPanel", canvas, false);
        core.StarMapBtn = Opener("StarMapBtn", starMapPanel = Panel("StarMapPanel", UIPanelType.StarMap, canvas));
        core.PetExpeditionBtn = Opener("PetExpeditionBtn", petExpeditionPanel = Panel("PetExpeditionPanel", UIPanelType.PetExpedition, canvas));
        core.EquipmentGuideBtn = Opener("EquipmentGuideBtn", equipmentGuidePanel = Panel("EquipmentGuidePanel", UIPanelType.EquipmentGuide, canvas));
    }

    static UIFunctionPanel starMapPanel, petExpeditionPanel, equipmentGuidePanel;

    // A button whose click shows the panel.
    static UnityEngine.UI.Button Opener(string name, Component panel)
    {
        var btn = Add<UnityEngine.UI.Button>(name, core);
        UnityEventTools.AddPersistentListener(btn.onClick, () => panel.gameObject.SetActive(true));
        return btn;
    }

    // The canvas and the scene's ExtraPanelManager, whose Start makes the shared tooltips and side
    // panels from these prefabs; each part builds the prefabs of its own views.
    static ExtraPanelManager extra;

    static void ExtraPanels()
    {
        canvas = Add<Canvas>("Canvas");
        extra = Add<ExtraPanelManager>("ExtraPanelManager");
        extra.CanvasTransform = canvas.transform;
        ShellPrefabs(extra);
        BattleScreenPrefabs(extra);
        ItemsPrefabs(extra);
        CraftPrefabs(extra);
        PetsPrefabs(extra);
        // The skill and gem tooltips: a root with the view's component, its fields placeholders.
        extra.SkillToolTip = Prefab<SkillTooltip>("SkillTooltip");
        extra.SupportTooltip = Prefab<SupportGemTooltip>("SupportGemTooltip");
    }

    /// <summary>A prefab whose root holds a T, its fields blank placeholders unless build sets them.</summary>
    static GameObject Prefab<T>(string name, Action<T> build = null) where T : Component =>
        Prefab(name, root => { var c = root.AddComponent<T>(); build?.Invoke(c); Placeholders.Fill(c); });

    // ---- BattleScene ----
    static void BattleScene()
    {
        MainCamera().gameObject.AddComponent<CameraShake>();
        Add<SkillEffectPoolManager>("SkillEffectPoolManager");
        var battle = Add<BattleManager>("BattleManager");
        Fades(battle.InitBattle);
        battle.PlayerUnitDisplays = Displays(9, "Player", battle);
        battle.EnemyUnitDisplays = Displays(16, "Enemy", battle);
        battle.DummyUnitDisplays = Displays(1, "Dummy", battle)[0];
        battle.TreasureChests = Placeholders.Array<GameObject>(3, "TreasureChest", battle);
        battle.TreasureIcons = Placeholders.Array<UnityEngine.UI.Image>(3, "TreasureIcon", battle);
        battle.AbyssEffectSlots = Many<AbyssEffectSlotView>(Enum.GetValues(typeof(AbyssEffectType)).Length, "AbyssEffect", battle, false);
        battle.SecretRealmSelectionViews = Many<SecretRealmSelectionView>(2, "SecretRealmSelection", battle, false);
        // Texts shown only in some modes or moments, each with what shows it.
        battle.AdventureTimer = Add<TMPro.TextMeshProUGUI>("AdventureTimer", battle, false);
        battle.CountDownText = Add<TMPro.TextMeshProUGUI>("CountDownText", battle, false);
        battle.BossAlert = Obj("BossAlert", battle, false);
        battle.BossIncomingText = Add<TMPro.TextMeshProUGUI>("BossIncomingText", battle.BossAlert.transform);
        battle.BattleEndObject = Obj("BattleEnd", battle, false);
        battle.EndText = Add<TMPro.TextMeshProUGUI>("EndText", battle.BattleEndObject.transform);
        battle.AutoEnterNextStageHint = Obj("AutoEnterNextStageHint", battle, false);
        battle.AutoEnterNextStageLeftTimeHint = Add<TMPro.TextMeshProUGUI>("LeftTime", battle.AutoEnterNextStageHint.transform);
        battle.AutoNextStageHintText = Add<TMPro.TextMeshProUGUI>("Hint", battle.AutoEnterNextStageHint.transform);
        // Prefabs: the hero's model, the loot on the ground and the effects, which end themselves.
        battle.PlayerPrefab = Prefab("Player", root =>
        {
            var model = root.AddComponent<UnitAnimController>();
            model.UnitObject = root;
            Placeholders.Fill(model);
        });
        battle.DropItemPrefab = Prefab("DropItem", root => Placeholders.Fill(root.AddComponent<DropItemView>()));
        battle.EnemySpawnEffect = Prefab("EnemySpawnEffect", root => Obj("Particles", root.transform).AddComponent<ParticleSystem>());
        battle.LevelUpEffect = Effect("LevelUpEffect");
        ExtraPanels();
        // The hero's panels open in battle too (the bag: key I, the Bag button).
        CorePanel();

        ShellBattle(battle);
        ModesBattle(battle);
        BattleScreenBattle(battle);
        ItemsBattle(battle);
        CraftBattle(battle);
        SystemLate();
    }

    static Camera MainCamera()
    {
        var camera = Obj("Main Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        return camera;
    }

    // A unit's place: its display (bars, name), which hides itself until a unit comes, and apart
    // from it, on the battlefield, the spot where the unit's model stands and plays out its death.
    static BattleUnitDisplay[] Displays(int count, string name, Component parent)
    {
        var displays = Many<BattleUnitDisplay>(count, name, parent);
        var field = Obj(name + "Field");
        foreach (var d in displays)
        {
            d.UnitTransform = Obj(d.name, field.transform).transform;
            d.UnitDisplay = Obj("UnitDisplay", d).AddComponent<UnityEngine.UI.Image>();
            d.UnitDisplay.gameObject.AddComponent<EventTrigger>();
            d.ResourceBorders = Placeholders.Array<Sprite>(3, "Border", d);
            d.HpBar = Add<ResourceBar>("HpBar", d);
            d.MpBar = Add<ResourceBar>("MpBar", d);
            d.ShieldBar = Add<ResourceBar>("ShieldBar", d);
            d.TakeDamageEffect = Effect("TakeDamageEffect");
            d.HealEffect = Effect("HealEffect");
        }
        return displays;
    }

    // A prefab: an asset, its parts' placeholders made with it (as assets, not scene objects).
    static GameObject Prefab(string name, Action<GameObject> build) => Player.Asset(() =>
    {
        int from = built.Count;
        var root = new GameObject(name);
        build(root);
        foreach (var c in built.GetRange(from, built.Count - from)) Placeholders.Fill(c);
        built.RemoveRange(from, built.Count - from);
        return root;
    });

    // An effect prefab: a particle system that destroys its object once played.
    static GameObject Effect(string name) => Prefab(name, root =>
    {
        var main = root.AddComponent<ParticleSystem>().main;
        main.stopAction = ParticleSystemStopAction.Destroy;
    });
}
