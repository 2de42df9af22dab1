/*
 * Start gathers the skill and support-gem pick entries under this object, including inactive ones,
 * and fills the dropdown with every tag they use plus a leading choice for all tags. Choosing a
 * tag calls Apply, which shows only the entries whose config lists that tag. LateUpdate rewrites
 * the count label only when the number of visible entries changes, and setting _visible to -1
 * forces a rewrite. While the component is enabled, a locale change rebuilds the option labels.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;

// Tag filter over the skill / gem pick pool.
public class PickTagFilter : MonoBehaviour, IController
{
    public TMP_Dropdown Tags;
    public TMP_Text Count;

    private int _visible = -1;
    private SkillPickEntry[] _skills;
    private SupportPickEntry[] _gems;
    private List<SkillTag> _tags;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Start()
    {
        _skills = GetComponentsInChildren<SkillPickEntry>(true);
        _gems = GetComponentsInChildren<SupportPickEntry>(true);
        SkillSystem system = this.GetSystem<SkillSystem>();
        // Null tag lists count as empty. None is removed here and put back at index 0, so dropdown
        // index i always names _tags[i] and index 0 means no filter; the other tags are ordered by
        // enum value.
        _tags = _skills.SelectMany(s => system.GetSkillConfig(s.SkillId).Tags ?? new List<SkillTag>())
            .Concat(_gems.SelectMany(g => system.GetSupportGemConfig(g.SupportId).RequireTag ?? new List<SkillTag>()))
            .Where(t => t != SkillTag.None)
            .Distinct()
            .OrderBy(t => t)
            .ToList();

        _tags.Insert(0, SkillTag.None);
        RefreshLabels();
        Tags.onValueChanged.AddListener(_ => Apply());
        Apply();
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += LocaleChanged;
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= LocaleChanged;
    }

    private void LocaleChanged(Locale _)
    {
        // OnEnable runs before Start, so a locale change can arrive before the tag list exists.
        if (_tags == null)
        {
            return;
        }

        RefreshLabels();
        _visible = -1;
    }

    private void RefreshLabels()
    {
        int tag = Tags.value;
        Tags.ClearOptions();
        Tags.AddOptions(_tags
            .Select(t => t == SkillTag.None ? InventoryBatchView.Localize("AllTags") : new LocalizedString("SkillTable", t + "_Tag").GetLocalizedString())
            .ToList());

        // The previous index is kept, clamped to the new list, and set without notify so that
        // relabelling does not rerun Apply.
        Tags.SetValueWithoutNotify(Mathf.Clamp(tag, 0, _tags.Count - 1));
        Tags.RefreshShownValue();
    }

    public static bool Matches(ICollection<SkillTag> tags, SkillTag selected)
    {
        // None matches every entry, even one whose tag list is null; for any other tag, a null
        // list never matches.
        return selected == SkillTag.None || (tags != null && tags.Contains(selected));
    }

    private void Apply()
    {
        SkillSystem system = this.GetSystem<SkillSystem>();
        SkillTag tag = _tags[Tags.value];
        foreach (SkillPickEntry entry in _skills)
        {
            entry.gameObject.SetActive(Matches(system.GetSkillConfig(entry.SkillId).Tags, tag));
        }

        foreach (SupportPickEntry entry in _gems)
        {
            entry.gameObject.SetActive(Matches(system.GetSupportGemConfig(entry.SupportId).RequireTag, tag));
        }

        // A hidden entry's tooltip object may be the one showing.
        _visible = -1;
        CommonToolTip<SkillInstruction>.HideToolTip();
        CommonToolTip<SupportGemConfigSO>.HideToolTip();
    }

    private void LateUpdate()
    {
        if (_skills == null)
        {
            return;
        }

        // activeInHierarchy also treats entries under an inactive parent as not visible.
        int visible = _skills.Count(s => s.gameObject.activeInHierarchy) +
                      _gems.Count(g => g.gameObject.activeInHierarchy);
        if (visible == _visible)
        {
            return;
        }

        // Visible counts are never negative, so the -1 sentinel always forces the label to update.
        _visible = visible;
        Count.text = InventoryBatchView.Localize(visible == 0 ? "NoTagMatches" : "TagMatches", visible);
    }
}
