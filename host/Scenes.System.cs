// The start's scenes: the system menu, settings, the encyclopedia, the modal window, tutorials
// and guidance (shared/scenes/shell-hub.md (4), (5)).
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // Under SystemManager, kept across scenes: the system menu and what it opens, the modal window,
    // the legacy tutorials and the guidance card.
    static void SystemStart(SystemManager system)
    {
        var ui = Add<Canvas>("SystemCanvas", system);

        // The system menu (Escape): resume, settings, encyclopedia, back to start, quit.
        system.SystemMenu = Obj("SystemMenu", ui, false);
        Label("Label", system.SystemMenu, "Menu");
        SysButton("ResumeButton", system.SystemMenu, system.ShowMenu, "Resume");
        SysButton("SettingsButton", system.SystemMenu, system.ShowSettingPanel, "Settings");
        SysButton("EncyclopediaButton", system.SystemMenu, system.ShowEncyclopedia, "Encyclopedia");
        SysButton("BackToStartButton", system.SystemMenu, system.BackToStart, "BackToStart");
        SysButton("QuitButton", system.SystemMenu, system.QuitGame, "Quit");

        // Settings: its dropdowns and sliders and the toggles whose code adds their listeners; the
        // damage-number toggles, VFX and tier hide are bound in the inspector.
        var settings = Add<Settings>("SettingsMenu", ui, false);
        system.SettingsMenu = settings.gameObject;
        Label("Label", settings, "Settings");
        settings.LanguageDropdown = Add<TMP_Dropdown>("LanguageDropdown", settings);
        settings.ResolutionDropdown = Add<TMP_Dropdown>("ResolutionDropdown", settings);
        settings.DamageNumTypeDropdown = Add<TMP_Dropdown>("DamageNumTypeDropdown", settings);
        foreach (var dropdown in new[] { settings.LanguageDropdown, settings.ResolutionDropdown, settings.DamageNumTypeDropdown })
            dropdown.captionText = Add<TextMeshProUGUI>("Caption", dropdown);
        settings.musicSlider = Add<Slider>("MusicSlider", settings);
        settings.sfxSlider = Add<Slider>("SfxSlider", settings);
        settings.musicSlider.maxValue = settings.sfxSlider.maxValue = 100;
        settings.CameraShakeToggle = Entry(Add<ToggleEntry>("CameraShakeToggle", settings), 0);
        settings.FullScreenToggle = Entry(Add<ToggleEntry>("FullScreenToggle", settings), 0);
        settings.VFXToggle = Entry(Add<ToggleEntry>("VFXToggle", settings), 0);
        UnityEventTools.AddPersistentListener(settings.VFXToggle.Toggle.onValueChanged, settings.SetVFXBlock);
        settings.HideTierToggle = Add<Toggle>("HideTierToggle", settings);
        UnityEventTools.AddPersistentListener(settings.HideTierToggle.onValueChanged, settings.SetTierHide);
        settings.NumTextToggles = new[] { Add<Toggle>("HealNumToggle", settings), Add<Toggle>("NorAtkNumToggle", settings), Add<Toggle>("CritNumToggle", settings) };
        UnityEventTools.AddPersistentListener(settings.NumTextToggles[0].onValueChanged, settings.SetHealNumHide);
        UnityEventTools.AddPersistentListener(settings.NumTextToggles[1].onValueChanged, settings.SetNorAtkNumHide);
        UnityEventTools.AddPersistentListener(settings.NumTextToggles[2].onValueChanged, settings.SetCritNumHide);

        // The encyclopedia: four titles, each showing its group of topic toggles (as many as the
        // group's keys); a topic toggle turned on shows its text. The first title and each group's
        // first topic start on; one toggle of each group is on at a time.
        var wiki = Add<WikiManager>("EncyclopediaPanel", ui, false);
        system.EncyclopediaPanel = wiki.gameObject;
        Label("Label", wiki, "Encyclopedia");
        wiki.TitleToggles = new ToggleEntry[4];
        var groups = new[] { "Dmg", "Def", "Status", "Other" };
        var counts = new[] { 21, 10, 9, 14 };
        var entries = new ToggleEntry[4][];
        var titles = wiki.gameObject.AddComponent<ToggleGroup>();
        for (int i = 0; i < 4; i++)
        {
            wiki.TitleToggles[i] = Entry(Add<ToggleEntry>("Title" + groups[i], wiki), i, titles, i == 0);
            wiki.TitleToggles[i].ToggleContent = Obj(groups[i] + "Topics", wiki, i == 0);
            var topics = wiki.TitleToggles[i].ToggleContent.AddComponent<ToggleGroup>();
            entries[i] = new ToggleEntry[counts[i]];
            for (int j = 0; j < counts[i]; j++) entries[i][j] = Entry(Add<ToggleEntry>(groups[i] + j, topics), j, topics, j == 0);
        }
        wiki.ContentTogglesDmg = entries[0];
        wiki.ContentTogglesDef = entries[1];
        wiki.ContentTogglesStatus = entries[2];
        wiki.ContentTogglesOther = entries[3];
        wiki.ContentText = Add<TextMeshProUGUI>("ContentText", wiki);

        // The modal window: header, content and footer, each button's text under it and its click
        // bound to the window's handler.
        var modal = Add<ModalWindowPanel>("ModalWindow", ui, false);
        system.ModalWindow = modal;
        var header = Obj("Header", modal);
        SysSet(modal, "_HeaderTransform", header.transform);
        SysSet(modal, "_HeaderText", Add<TextMeshProUGUI>("HeaderText", header.transform));
        var content = Obj("Content", modal);
        SysSet(modal, "_ContentTransform", content.transform);
        SysSet(modal, "_VerticalLayoutGroupTransform", content.transform);
        SysSet(modal, "_ContentImg", Add<Image>("ContentImg", content.transform));
        SysSet(modal, "_ContentText", Add<TextMeshProUGUI>("ContentText", content.transform));
        var footer = Obj("Footer", modal);
        SysSet(modal, "_FooterTransform", footer.transform);
        foreach (var (name, click) in new (string, UnityAction)[] { ("Confirm", modal.Confirm), ("Cancel", modal.Cancel), ("Alternative", modal.Alternative) })
        {
            var button = SysButton(name + "Button", footer, click, null);
            SysSet(modal, "_" + name + "Button", button);
            SysSet(modal, "_" + name + "Text", Add<TextMeshProUGUI>(name + "Text", button));
        }

        // The legacy tutorial window's pictures: one per step of the battle, skill and pet tutorials.
        var tutorials = Add<TutorialView>("TutotialManager", system);
        system.TutotialManager = tutorials;
        tutorials.BattleTutorialImages = Placeholders.Array<Sprite>(3, "BattleTutorial", tutorials);
        tutorials.SkillTutorialImages = Placeholders.Array<Sprite>(7, "SkillTutorial", tutorials);
        tutorials.PetTutorialImages = Placeholders.Array<Sprite>(2, "PetTutorial", tutorials);

        SysGuidance(ui);
    }

    // The guidance card and its pointer, on a screen-sized UI layer: the card's texts and buttons,
    // the collapsed card's open button, and the highlight the pointer places over the target.
    static void SysGuidance(Canvas ui)
    {
        var guide = Obj("GuidanceView", ui, false);
        guide.AddComponent<RectTransform>();
        var view = guide.AddComponent<GuidanceView>();
        built.Add(view);
        var screen = (RectTransform)Obj("Pointer", guide.transform).AddComponent<RectTransform>();
        screen.sizeDelta = new Vector2(1920, 1080);
        var pointer = view.Pointer = screen.gameObject.AddComponent<GuidancePointer>();
        view.Card = SysRect("Card", screen).gameObject;
        view.TitleText = Add<TextMeshProUGUI>("TitleText", view.Card.transform);
        view.BodyText = Add<TextMeshProUGUI>("BodyText", view.Card.transform);
        view.StepText = Add<TextMeshProUGUI>("StepText", view.Card.transform);
        view.GoButton = SysButton("GoButton", view.Card, null, null);
        view.CloseButton = SysButton("CloseButton", view.Card, null, null);
        view.CollapseButton = SysButton("CollapseButton", view.Card, null, null);
        view.OpenButtonRoot = Obj("OpenButtonRoot", screen);
        view.OpenButton = SysButton("OpenButton", view.OpenButtonRoot, null, null);
        view.Highlight = SysRect("Highlight", screen);
        pointer.Card = (RectTransform)view.Card.transform;
        pointer.Highlight = view.Highlight;
        pointer.HighlightOpacity = view.Highlight.gameObject.AddComponent<CanvasGroup>();
        pointer.Hand = SysRect("Hand", screen);
        pointer.Hand.gameObject.AddComponent<Image>();
        pointer.Ghost = SysRect("Ghost", screen);
        pointer.Ghost.gameObject.AddComponent<Image>();
        pointer.Dashes = Enumerable.Range(0, 6).Select(i => SysRect("Dash" + i, screen)).ToArray();
        guide.SetActive(true);
    }

    // After every part has built its views (Main and Battle scenes): what guidance points at. The
    // targets it finds by name (the raid panel's enter button, the statue's spot) are UI objects;
    // each panel a lesson opens gets its help (hint, help button, a button per lesson); the anchors
    // name the views the lessons' steps point at.
    static void SystemLate()
    {
        foreach (var panel in SysAll<UIFunctionPanel>().Where(p => p.PanelType == UIPanelType.RaidEnter))
            SysUi(panel.transform.Find("EnterButton"));
        foreach (var hub in SysAll<MainSceneManager>()) SysUi(hub.StatueView?.transform.Find("GuidanceTarget"));
        foreach (var buttons in SysAll<PlayerCorePanel>()) { SysUi(buttons.TalentBtn?.transform); SysUi(buttons.BagBtn?.transform); }
        foreach (var panel in SysAll<UIFunctionPanel>()) SysPanelHint(panel);

        var craft = SysAll<CraftView>().FirstOrDefault();
        SysAnchor("craft.item", craft?.CraftSlotView);
        SysAnchor("craft.mode", craft?.CraftModeToggles.ElementAtOrDefault((int)CraftMode.Polish));
        SysAnchor("craft.material", craft?.MaterialSlotView);
        SysAnchor("craft.polish", craft?.PolishButton);
        InventoryView Bag(InventoryType type) => SysAll<InventoryView>().FirstOrDefault(v => v.InventoryType == type);
        SysAnchor("inventory.items", Bag(InventoryType.Inventory));
        SysAnchor("skill.inventory", Bag(InventoryType.SkillEquip));
        SysAnchor("skill.support", Bag(InventoryType.SupportGem));
        SysAnchor("skill.cast", SysAll<SkillSlotView>().FirstOrDefault(v => v.ViewType == SkillViewType.CastSeq)?.transform.parent);
        // The soul lesson's last steps: the skill book's first soul slot (6), where its skill is set
        // and switched on; in battle, the active soul skill.
        SysAnchor("skill.soul", (Component)SysAll<SkillView>().FirstOrDefault()?.SkillPanelSlotViews.ElementAtOrDefault(6)
            ?? SysAll<ActiveSoulSkillSlotView>().FirstOrDefault());
        SysAnchor("pet.deploy", Bag(InventoryType.PetBattle));
        SysAnchor("pet.position", SysAll<DeployPositionView>().FirstOrDefault()?.transform.parent);
        SysAnchor("fusion.first", SysAll<PetMergedSlotView>().FirstOrDefault(v => v.MergeSlotIndex == 0));
        SysAnchor("fusion.second", SysAll<PetMergedSlotView>().FirstOrDefault(v => v.MergeSlotIndex == 1));
        SysAnchor("fusion.confirm", SysAll<PetShopView>().SelectMany(v => v.GetComponentsInChildren<Button>(true))
            .FirstOrDefault(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Any(i => b.onClick.GetPersistentMethodName(i) == "MergePets")));
        SysAnchor("battle.click", SysAll<BattleManager>().FirstOrDefault()?.EnemyUnitDisplays.FirstOrDefault());
        SysAnchor("battle.potion", SysAll<PotionSlotView>().FirstOrDefault());
    }

    // A panel's help: the hint text, the help button that opens its lessons, and a button for each
    // lesson on that panel (the battle's lessons have none).
    static void SysPanelHint(UIFunctionPanel panel)
    {
        var topics = GuidanceSettings.Current.Lessons.Select(l => l.Topic).Where(t => t != GuidanceTopic.BattleClick
            && t != GuidanceTopic.PotionUse && GuidanceRules.Panel(t) == panel.PanelType).ToArray();
        if (topics.Length == 0 || panel.GetComponentInChildren<GuidancePanelHint>(true) != null) return;
        var hint = Add<GuidancePanelHint>("GuidanceHint", panel);
        hint.Topics = topics;
        hint.HintKey = "Guide_Hint_" + panel.PanelType;
        hint.Content = Obj("Content", hint, false);
        hint.HintText = Add<TextMeshProUGUI>("HintText", hint.Content.transform);
        hint.HelpButton = SysButton("HelpButton", hint, null, "Help");
        hint.LessonsRoot = Obj("LessonsRoot", hint, false);
        hint.LessonButtons = topics.Select(t => SysButton("Lesson" + t, hint.LessonsRoot, null, GuidanceSettings.Current.Find(t).TitleKey)).ToArray();
    }

    // The scene's objects of that type, active or not (the scene is still being built).
    static T[] SysAll<T>() where T : Component =>
        built.Where(c => c != null).Select(c => c.transform.root).Distinct().SelectMany(r => r.GetComponentsInChildren<T>(true)).Distinct().ToArray();

    // A target the guidance card points at is a UI object (a RectTransform).
    static void SysUi(Transform target)
    {
        if (target != null && !(target is RectTransform)) target.gameObject.AddComponent<RectTransform>();
    }

    static void SysAnchor(string key, Component target)
    {
        if (target != null) target.gameObject.AddComponent<GuidanceAnchor>().Key = key;
    }

    // ---- small builders of this part's views ----

    static RectTransform SysRect(string name, Component parent)
    {
        var rect = (RectTransform)Obj(name, parent).AddComponent<RectTransform>();
        return rect;
    }

    // A button whose click calls the handler, with its label (a localized key) under it.
    static Button SysButton(string name, object parent, UnityAction click, string label = "")
    {
        var button = BoundButton(name, parent, click);
        button.gameObject.AddComponent<RectTransform>();
        if (label != null) Label("Label", button, label == "" ? name : label);
        return button;
    }

    static void SysSet(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
