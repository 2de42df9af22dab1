/*
 * Tracks which guidance topics have been shown, completed or dismissed in the save data, and
 * reports guidance completion as an event. Crafting a potion or egg compares the item's affix text
 * from before and after and sends a readable summary of the first change as the completion detail.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;

[System.Serializable]
public class GuidanceProgress
{
    public List<GuidanceTopic> Shown = new();
    public List<GuidanceTopic> Completed = new();
    public List<GuidanceTopic> Dismissed = new();
    /// <summary>
    /// Replacing null lists with empty ones lets the queries below run without null checks.
    /// </summary>
    public void Normalize() { Shown ??= new(); Completed ??= new(); Dismissed ??= new(); }
    /// <summary>
    /// A topic is offered only if it appears in none of the three lists.
    /// </summary>
    public bool ShouldOffer(GuidanceTopic topic) => !Shown.Contains(topic) && !Completed.Contains(topic) && !Dismissed.Contains(topic);
    public void MarkShown(GuidanceTopic topic) { if (!Shown.Contains(topic)) Shown.Add(topic); }
    public void Dismiss(GuidanceTopic topic) { if (!Dismissed.Contains(topic)) Dismissed.Add(topic); }
    public void Complete(GuidanceTopic topic) { if (!Completed.Contains(topic)) Completed.Add(topic); }
}

public static class GuidanceProgressStore
{
    /// <summary>
    /// Returns null when there is no save data; otherwise it creates and normalizes the guidance
    /// record on demand.
    /// </summary>
    public static GuidanceProgress Get()
    {
        var data = Architecture<GameCore>.Interface.GetModel<GameCoreModel>().GameSaveData;
        if (data == null) return null;
        data.Guidance ??= new();
        data.Guidance.Normalize();
        return data.Guidance;
    }
    public static void Complete(GuidanceTopic topic, string detail = null)
    {
        // The topic is recorded only when a save exists, but the event is sent either way.
        Get()?.Complete(topic);
        Architecture<GameCore>.Interface.SendEvent(new GuidanceCompletedEvent { Topic = topic, Detail = detail });
    }
    public static void Crafted(Item item, string before)
    {
        if (item is not Potion && item is not Egg) return;
        var after = Describe(item);
        var message = GuidanceView.Text("Guide_CraftResult");
        if (before == after)
            message += "\n" + GuidanceView.Text("Guide_NoAffixChange");
        else
        {
            const char sep = '\u001F';
            var oldText = (before ?? "").Split(sep);
            var newText = after.Split(sep);
            // Except works as a set difference, so repeated entries collapse. Empty pieces, such
            // as the single empty piece from a null before, are dropped. For before "A␟B" and
            // after "A␟C", the old entry is B and the new one is C.
            var oldEntries = oldText.Except(newText).Where(s => s.Length > 0).ToArray();
            var newEntries = newText.Except(oldText).Where(s => s.Length > 0).ToArray();
            message += "\n" + GuidanceView.Text("Guide_Before") + ": " + (oldEntries.Length > 0 ? oldEntries[0].Trim() : "—");
            message += "\n" + GuidanceView.Text("Guide_After") + ": " + (newEntries.Length > 0 ? newEntries[0].Trim() : "—");
            // Only the first entry on each side is shown; more than one on either side adds a note
            // instead.
            if (oldEntries.Length > 1 || newEntries.Length > 1) message += "\n" + GuidanceView.Text("Guide_MoreChanges");
        }
        Complete(item is Potion ? GuidanceTopic.PotionCraft : GuidanceTopic.EggCraft, message);
    }
    /// <summary>
    /// Joins the prefix lines and then the suffix lines with the unit separator, giving an empty
    /// string for an item with neither.
    /// </summary>
    public static string Describe(Item item)
    {
        var system = Architecture<GameCore>.Interface.GetSystem<ItemManageSystem>();
        var values = new List<string>();
        if (item is IHasPrefix prefixes) foreach (var entry in prefixes.GetPrefixStatsEntries()) values.Add(system.GetStatsEntryString(entry, StatsPositionType.Prefix, item, false));
        if (item is IHasSuffix suffixes) foreach (var entry in suffixes.GetSuffixStatsEntries()) values.Add(system.GetStatsEntryString(entry, StatsPositionType.Suffix, item, false));
        return string.Join("\u001F", values);
    }
}
