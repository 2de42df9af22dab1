/*
 * Guidance feature switches and a lesson list, kept in an asset loaded lazily from Resources.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "ProjectRich/Guidance Settings")]
public class GuidanceSettings : ScriptableObject
{
    private static GuidanceSettings _current;
    /// <summary>
    /// Caches the asset after the first successful load; while it cannot be found, every access
    /// tries again.
    /// </summary>
    public static GuidanceSettings Current => _current != null ? _current : _current = Resources.Load<GuidanceSettings>("GuidanceSettings");
    public bool PermanentHints = true;
    public bool ObjectivePrompts = true;
    public bool InteractiveLessons = true;
    public bool ResultFeedback = true;
    public bool ReplaceLegacyTutorials = true;
    public GuidanceLesson[] Lessons = Array.Empty<GuidanceLesson>();
    /// <summary>
    /// Returns the first enabled lesson for the topic, or the default when none matches.
    /// </summary>
    public GuidanceLesson Find(GuidanceTopic topic) => Array.Find(Lessons, x => x.Topic == topic && x.Enabled);
}
