using System;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The system menu, settings and guidance through the game's own views as GameCore joins them:
/// Escape pauses with the menu, a changed setting is saved and read back, one Escape closes only
/// the topmost window, and a panel's help button opens a lesson whose card the pointer places.
/// </summary>
public class SystemTests : GameTest
{
    static IArchitecture Core => TestGame.Core;
    static SystemManager Sys => SystemManager.instance;

    /// <summary>A new hero in the main screen, with no window left open by an earlier test.</summary>
    static void NewHeroInMainScreen()
    {
        TestGame.NewHero();
        GameCore.GameState.Value = GameStates.MainScreen;
        Sys.ModalWindow.ClosePanel();
    }

    static void Escape()
    {
        Input.Press(KeyCode.Escape);
        Player.Frame(0.1f);
    }

    static void NumTextToggles(Settings s) =>
        s.NumTextToggles = new[] { "Heal", "NorAtk", "Crit" }.Select(n =>
        {
            var toggle = new GameObject(n).AddComponent<Toggle>();
            toggle.transform.SetParent(s.transform);
            return toggle;
        }).ToArray();

    [Fact]
    public void EscapePausesWithTheMenuAndAChangedSettingIsSavedAndReadBack()
    {
        NewHeroInMainScreen();
        var model = Core.GetModel<GameCoreModel>();
        GameSettings saved = model.GameSaveData.Settings;
        try
        {
            Escape();
            Assert.True(Sys.SystemMenu.activeSelf);
            Assert.Equal((GameStates.Pause, 0f), (GameCore.GameState.Value, Time.timeScale));
            Escape();
            Assert.False(Sys.SystemMenu.activeSelf);
            Assert.Equal((GameStates.MainScreen, 1f), (GameCore.GameState.Value, Time.timeScale));

            // The damage number type and camera shake picked in the settings are written with the save.
            var settings = Make<Settings>(NumTextToggles);
            Player.Frame(0.1f);
            settings.DamageNumTypeDropdown.value = 2;
            settings.CameraShakeToggle.Toggle.isOn = true;
            Core.SendCommand(new SaveGameCommand());
            GameSettings loaded = Core.GetUtility<SaveUtils>().LoadGame().Settings;
            Assert.Equal((SuperNumberShowType.Scientific, true), (loaded.SuperNumberShowType, loaded.IsCameraShakeDisabled));

            // The settings opened again show them.
            var again = Make<Settings>(NumTextToggles);
            Player.Frame(0.1f);
            Assert.Equal((2, true), (again.DamageNumTypeDropdown.value, again.CameraShakeToggle.Toggle.isOn));
        }
        finally
        {
            model.GameSaveData.Settings = saved;
        }
    }

    [Fact]
    public void OneEscapeClosesOnlyTheTopmostWindow()
    {
        NewHeroInMainScreen();

        // An open extra window takes the press: it closes and the menu stays shut.
        var window = Make<ExtraWindow>();
        Escape();
        Assert.False(window.gameObject.activeSelf);
        Assert.False(Sys.SystemMenu.activeSelf);

        // A panel under an open modal window stays open; once the modal is closed Escape closes it.
        var panel = Make<UIFunctionPanel>(p => p.PanelType = UIPanelType.Inventory);
        Sys.ModalWindow.ShowPanel();
        Escape();
        Assert.True(panel.gameObject.activeSelf);
        Sys.ModalWindow.ClosePanel();
        Escape();
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(Sys.SystemMenu.activeSelf);
    }

    /// <summary>The guidance card, its pointer on a screen-sized layer with the highlight, as the start builds it.</summary>
    GuidanceView GuidanceCard() => Make<GuidanceView>(v =>
    {
        v.gameObject.AddComponent<RectTransform>();
        var screen = (RectTransform)new GameObject("Pointer", typeof(RectTransform)).transform;
        screen.SetParent(v.transform);
        screen.sizeDelta = new Vector2(1920, 1080);
        var pointer = v.Pointer = screen.gameObject.AddComponent<GuidancePointer>();
        RectTransform Rect(string name) { var r = (RectTransform)new GameObject(name, typeof(RectTransform)).transform; r.SetParent(screen); return r; }
        v.Card.transform.SetParent(screen);
        pointer.Card = (RectTransform)v.Card.AddComponent<RectTransform>();
        pointer.Highlight = v.Highlight = Rect("Highlight");
        pointer.HighlightOpacity = v.Highlight.gameObject.AddComponent<CanvasGroup>();
        pointer.Hand = Rect("Hand");
        pointer.Ghost = Rect("Ghost");
        pointer.Ghost.gameObject.AddComponent<Image>();
        pointer.Dashes = Array.Empty<RectTransform>();
    });

    [Fact]
    public void HelpButtonOpensThePanelsLessonsAndALessonShowsItsCardOverItsTarget()
    {
        NewHeroInMainScreen();
        Core.GetModel<GameCoreModel>().GameSaveData.Guidance = null;
        // Past the first mission, so the story lesson is not offered by itself.
        Core.GetSystem<QuestSystem>().GenerateMission(MissionEnum.LearnTalent);
        // Every topic the code begins or offers has a lesson.
        Assert.All(Enum.GetValues<GuidanceTopic>(), t => Assert.NotNull(GuidanceSettings.Current.Find(t)));

        // The raid panel, its enter button to the right of the centre, and its help with one lesson.
        Button lesson = null;
        var panel = Make<UIFunctionPanel>(p =>
        {
            p.PanelType = UIPanelType.RaidEnter;
            var enter = (RectTransform)new GameObject("EnterButton", typeof(RectTransform)).transform;
            enter.SetParent(p.transform);
            enter.anchoredPosition = new Vector2(300, 0);
            var hint = p.gameObject.AddComponent<GuidancePanelHint>();
            Placeholders.Fill(hint);
            hint.Topics = new[] { GuidanceTopic.Story };
            hint.LessonButtons = new[] { lesson = new GameObject("Lesson").AddComponent<Button>() };
            lesson.transform.SetParent(hint.LessonsRoot.transform);
        });
        GuidanceView view = GuidanceCard();
        var help = panel.GetComponent<GuidancePanelHint>();
        Player.Frame(0.5f);
        Assert.True(help.HelpButton.gameObject.activeSelf);

        // The help button shows the panel's lessons; picking one shows its card with its step and
        // the highlight over the enter button.
        help.HelpButton.onClick.Invoke();
        Assert.True(help.LessonsRoot.activeSelf);
        Assert.False(view.Card.activeSelf);
        lesson.onClick.Invoke();
        Player.Frame(0.1f);
        Assert.False(help.LessonsRoot.activeSelf);
        Assert.True(view.Card.activeSelf);
        Assert.Equal(("Guide_Story", "Guide_Story_Enter", "1 / 1"), (view.TitleText.text, view.BodyText.text, view.StepText.text));
        Assert.True(view.Highlight.gameObject.activeSelf);
        Assert.Equal(new Vector2(300, 0), view.Highlight.anchoredPosition);
        Assert.Contains(GuidanceTopic.Story, GuidanceProgressStore.Get().Shown);
    }
}
