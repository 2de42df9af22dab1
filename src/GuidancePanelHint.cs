/*
 * Keeps a hint panel's visibility, hint text and lesson buttons in step with the current guidance
 * settings and the hero's current mission, re-checking about three times a second rather than
 * every frame. Start wires the help button to toggle the lessons list and binds each lesson button
 * to the topic at the same index in Topics, so Topics needs at least as many entries as
 * LessonButtons. Opening the lessons suspends any running guidance first, and disabling the
 * component closes the list.
 */
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class GuidancePanelHint : MonoBehaviour
{
    public GameObject Content;
    public TextMeshProUGUI HintText;
    public string HintKey;
    public GuidanceTopic[] Topics;
    public Button[] LessonButtons;
    public bool CraftModeHint;
    public Button HelpButton;
    public GameObject LessonsRoot;
    float _nextRefresh;

    void Start()
    {
        if (HelpButton != null) HelpButton.onClick.AddListener(() => { if (LessonsRoot.activeSelf) LessonsRoot.SetActive(false); else OpenLessons(); });
        for (var i = 0; i < LessonButtons.Length; i++)
        {
            // Copying the topic into a local inside the loop gives each listener its own topic
            // instead of all of them sharing the final loop index.
            var topic = Topics[i];
            LessonButtons[i].onClick.AddListener(() =>
            {
                if (LessonsRoot != null) LessonsRoot.SetActive(false);
                GuidanceView.Instance?.Begin(topic);
            });
        }
    }

    public void OpenLessons()
    {
        GuidanceView.Instance?.SuspendForHelp();
        if (LessonsRoot != null) LessonsRoot.SetActive(true);
    }

    void OnDisable()
    {
        if (LessonsRoot != null) LessonsRoot.SetActive(false);
    }

    void Update()
    {
        // Unscaled time keeps the 0.3 s refresh running while the game is paused or time-scaled.
        if (Time.unscaledTime < _nextRefresh) return;
        _nextRefresh = Time.unscaledTime + .3f;
        var guide = GuidanceSettings.Current;
        var mission = GuidanceRules.Hero?.CurrentMission?.MissionEnum;
        // True only when settings exist and at least one topic both exists in them and is allowed
        // for the current mission. Because of short-circuiting, the later reads of guide fields
        // run only when this is true, so a null guide is never dereferenced.
        var availableForMission = guide != null && Topics.Any(t => guide.Find(t) != null && GuidanceRules.MissionAllows(t, mission));
        if (Content != null) Content.SetActive(availableForMission && guide.PermanentHints);
        if (HelpButton != null) HelpButton.gameObject.SetActive(availableForMission && guide.InteractiveLessons);
        // Closes an open lessons list once lessons stop being available, rather than leaving it
        // stranded.
        if (LessonsRoot != null && (!availableForMission || !guide.InteractiveLessons)) LessonsRoot.SetActive(false);
        var key = HintKey;
        if (CraftModeHint && Content != null)
        {
            var craft = GetComponentInParent<CraftView>();
            // In craft mode this replaces the plain visibility set above: the hint shows only
            // inside a CraftView whose decompose view is inactive and while the craft item slot
            // index is negative.
            Content.SetActive(availableForMission && guide.PermanentHints && craft != null && !craft.DecomposeView.activeSelf && Architecture<GameCore>.Interface.GetModel<PlayerModel>().CraftInfo.ItemSlotIndex < 0);
        }
        if (HintText != null) HintText.text = new UnityEngine.Localization.LocalizedString("GameInfoTable", key).GetLocalizedString();
        // A button is shown only if its own topic passes the same per-topic test used for
        // availability, so it can be hidden even while sibling buttons show.
        for (var i = 0; i < LessonButtons.Length; i++) LessonButtons[i].gameObject.SetActive(availableForMission && guide.InteractiveLessons && guide.Find(Topics[i]) != null && GuidanceRules.MissionAllows(Topics[i], mission));
    }
}
