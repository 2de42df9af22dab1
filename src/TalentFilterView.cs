/*
 * Filters talent nodes by stat or special effect text. The player types into TalentInput, and
 * OnEndInputStats lists every localized label from TalentFilter's index that contains the text,
 * storing one integer key per option in _SelectedTalents. GetFilterNodeIds turns every stored key
 * back into node IDs. RebuildIndex refreshes the index before each use: from table data only when
 * options are built, and with PlayerModel.TalentTree when IDs are gathered.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using QFramework;
using System.Collections.Generic;

public class TalentFilterView : MonoBehaviour, IController
{
    public TalentTreeView Tree { get; set; }
    public TMP_Dropdown talentDropdown;
    public TMP_InputField TalentInput;
    /// <summary>
    /// Parallel to the dropdown options: key i belongs to option i. A stat key is condition * 242 +
    /// stat; a special effect key is the negated effect value.
    /// </summary>
    private List<int> _SelectedTalents = new();

    void Start()
    {
        InitStatsOptions();
        TalentInput.onEndEdit.AddListener(OnEndInputStats);
        TalentInput.onSelect.AddListener(ModifyInputTrue);
        talentDropdown.onValueChanged.AddListener(SelectStats);
    }

    // 返回符合条件的节点Id集合
    public List<int> GetFilterNodeIds()
    {
        var result = new List<int>();

        // 输入框为空时也视为“无过滤”
        if (string.IsNullOrWhiteSpace(TalentInput.text))
        {
            return result;
        }

        // The index is rebuilt with current picks here, while option building uses table data
        // only.
        RebuildIndex(true);

        // Every stored key is collected, not only the chosen option; an ID reachable through
        // several keys is added once per key.
        for (int i = 0; i < _SelectedTalents.Count; i++)
        {
            if (_SelectedTalents[i] < 0)
            {
                var effect = (SpecialEffectType)(-_SelectedTalents[i]);
                if (TalentFilter.SpecialEffectDB.TryGetValue(effect, out var byEffect))
                {
                    result.AddRange(byEffect);
                }
                continue;
            }

            // Example: key 489 decodes to condition 489 / 242 = 2 and stat 489 % 242 = 5.
            int condInt = _SelectedTalents[i] / 242;
            var condition = (StatsConditionType)condInt;
            var stat = (StatsType)(_SelectedTalents[i] % 242);
            if (TalentFilter.FilterDB.TryGetValue(condition, out var byCond) &&
                byCond.TryGetValue(stat, out var ids))
            {
                result.AddRange(ids);
            }
        }

        return result;
    }

    public void OnEndInputStats(string inputString)
    {
        inputString = (inputString ?? "").Trim();

        RebuildIndex(false);  // 用数据表build

        var options = new List<TMP_Dropdown.OptionData>();
        _SelectedTalents.Clear();

        foreach (var condPair in TalentFilter.FilterDB)
        {
            var condition = condPair.Key;

            foreach (var statPair in condPair.Value)
            {
                var stat = statPair.Key;
                string label = "";
                if (condition != StatsConditionType.None)
                {
                    label = new LocalizedString("AttributeTable", condition.ToString()).GetLocalizedString();
                }
                label += new LocalizedString("AttributeTable", stat.ToString()).GetLocalizedString();

                // Case-insensitive substring match on the localized label; an empty input matches
                // every label.
                if (label.IndexOf(inputString, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    options.Add(new TMP_Dropdown.OptionData(label));
                    _SelectedTalents.Add((int)condition * 242 + (int)stat);
                }
            }
        }
        foreach (var effect in TalentFilter.SpecialEffectDB.Keys)
        {
            string label = "";
            label = new LocalizedString("AttributeTable", effect.ToString()).GetLocalizedString();

            if (label.IndexOf(inputString, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                options.Add(new TMP_Dropdown.OptionData(label));
                _SelectedTalents.Add(-(int)effect);
            }
        }

        talentDropdown.options = options;
        // Value -1 shows no chosen option and raises no onValueChanged.
        talentDropdown.SetValueWithoutNotify(-1);

        // With empty input the dropdown still lists all labels, but no keys remain and the tree's
        // filter is reset.
        if (inputString.Length == 0)
        {
            _SelectedTalents.Clear();
            Tree?.ResetAllTalentsFilter();
        }

        this.GetModel<PlayerModel>().IsInputString = false;
    }

    /// <summary>
    /// Copies the chosen label into the input and reruns the match, so the list narrows to labels
    /// containing that text.
    /// </summary>
    public void SelectStats(int value = 0)
    {
        if (value < 0 || value >= talentDropdown.options.Count)
        {
            return;
        }

        TalentInput.SetTextWithoutNotify(talentDropdown.options[value].text);
        OnEndInputStats(TalentInput.text);
    }

    public void InitStatsOptions()
    {
        TalentInput.SetTextWithoutNotify("");
        OnEndInputStats("");
    }

    /// <summary>
    /// Passes the TalentIDs of every node view in Tree, or an empty set when Tree is null.
    /// </summary>
    private void RebuildIndex(bool useCurrentPicks)
    {
        var db = this.GetModel<GameDBModel>();

        HashSet<int> pickedId = new();
        if (Tree != null)
        {
            foreach (var tnv in Tree.TalentNodeViews)
            {
                pickedId.Add(tnv.TalentID);
            }
        }

        // Null settings make the rebuild use table data only.
        TalentTree settings = useCurrentPicks ? this.GetModel<PlayerModel>().TalentTree : null;

        TalentFilter.Rebuild(db.TalentDB, db.StatsModifierDB, pickedId, settings);
    }
    public void ModifyInputTrue(string input)
    {
        this.GetModel<PlayerModel>().IsInputString = true;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
