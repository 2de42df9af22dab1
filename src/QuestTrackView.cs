/*
 * Runs the quest tracker panel: it toggles between the expanded entry list and a collapsed seal,
 * and makes the title glow while collapsed if anything is ready to turn in. QuestTrackModifyEvent
 * refreshes a single entry, and mission achieve or conclude events re-check the glow. The title
 * glow is driven by the _SineGlowFade float on the title image's rendering material.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries the index of the changed entry, which is used directly as an index into
/// QuestTrackEntryViews.
/// </summary>
public struct QuestTrackModifyEvent
{
    public int QuestIndex;
    public QuestTrackModifyEvent(int questIndex)
    {
        QuestIndex = questIndex;
    }
}

public class QuestTrackView : MonoBehaviour,IController
{
    public QuestTrackEntryView[] QuestTrackEntryViews;
    public GameObject QuestSealObject;
    public GameObject QuestTrackExpandViewRoot;
    public AudioClip ExpandSound;
    public Image TitleImage;

    private void Start()
    {
        this.RegisterEvent<QuestTrackModifyEvent>((e =>
        {
            // The event's QuestIndex must be within the bounds of the entries array.
            QuestTrackEntryViews[e.QuestIndex].UpdateEntryView();
            // 刷新标题
            UpdateTitleHint();
        })).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<MissionAchieveEvent>((e =>
        {
            UpdateTitleHint();
        })).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<MissionConcludeEvent>((e =>
        {
            UpdateTitleHint();
        })).UnRegisterWhenGameObjectDestroyed(gameObject);
        UpdateTitleHint();
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void ModifyTrackView()
    {
        QuestTrackExpandViewRoot.SetActive(!QuestTrackExpandViewRoot.activeSelf);
        // The seal is shown exactly when the expanded list is hidden.
        QuestSealObject.SetActive( !QuestTrackExpandViewRoot.activeSelf);
        if (QuestTrackExpandViewRoot.activeSelf)
        {
            // The sound plays only when the list is expanded, not when it is collapsed.
            SoundManager.Instance.PlayEffect(ExpandSound);
        }
        UpdateTitleHint();
    }

    public void UpdateTitleHint()
    {
        // The glow is cleared first, so an expanded panel never glows.
        TitleImage.materialForRendering.SetFloat("_SineGlowFade", 0);
        if (QuestTrackExpandViewRoot.activeSelf) 
        {
            return;
        }
        for (int i = 0; i < QuestTrackEntryViews.Length; i++)
        {
            // Entry index i is also the quest index, and only visible entries count, so a
            // completed quest in a hidden row does not light the title.
            if (QuestTrackEntryViews[i].gameObject.activeSelf && this.GetSystem<QuestSystem>().CheckQuestComplete(i))
            {
                TitleImage.materialForRendering.SetFloat("_SineGlowFade", 1);
                return;
            }
        }

        // Without a completed quest, the title still glows when the current mission is complete.
        if (this.SendQuery(new HeroSaveQuery()).CurrentMission.IsMissionComplete)
        {
            TitleImage.materialForRendering.SetFloat("_SineGlowFade", 1);
        }
    }
}
