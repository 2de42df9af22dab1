/*
 * Starts a PlayableDirector on request and relays begin and finish notifications to
 * inspector-assigned UnityEvents. Nothing in this class calls TimelineBegin or TimelineFinished,
 * so whatever drives the timeline must call them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class CutSceneTimeLine : MonoBehaviour
{
    [Header("Timeline")]
    public PlayableDirector cutsceneTimeline;

    [Header("Marker Events")]
    public UnityEvent cutsceneTimelineBegin;
    public UnityEvent cutsceneTimelineFinished;

    public void StartTimeline()
    {
        cutsceneTimeline.Play();
    }

    public void TimelineFinished()
    {
        cutsceneTimelineFinished.Invoke();
    }

    public void TimelineBegin()
    {
        cutsceneTimelineBegin.Invoke();
    }
}
