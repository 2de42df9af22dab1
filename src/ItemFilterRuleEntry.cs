/*
 * A MonoBehaviour that edits one item filter rule in the hero save data: an item type, a quality
 * (or, for cloaks, an attribute), a tier and up to two affix filters. OnEnable and SetEntryValue
 * fill the dropdowns from the saved rule, and the dropdown callbacks write each change back to the
 * matching rule in the save list. The affix rows are bound once from named children of the prefab.
 * Typing into a row builds a case-insensitive suggestion list from the affix pool of the chosen
 * equipment type, and picking a suggestion stores that stats id in the rule. GetRule and SetRule
 * find the rule by RuleIdx on every call, so the save list stays the only source of rule state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QFramework;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using System.Collections;

public class ItemFilterRuleEntry : MonoBehaviour, IController
{
    /// <summary>
    /// Identifies the rule in the save list by value, not by list position, so entries stay matched
    /// after other rules are removed.
    /// </summary>
    public int RuleIdx;
    public TMP_Dropdown ItemType;
    public TMP_Dropdown Quality;
    public TMP_Dropdown Tier;
    public Button CloseBtn;

    /// <summary>
    /// Dropdown option i stands for the RuleItemType flag value 1 &lt;&lt; i; the order of these
    /// keys must match that bit order.
    /// </summary>
    public string[] RuleItemTypeKeys;
    public string[] QualityKeys;

    private const int MaxAffixFilterCount = 2;
    private const int EmptyAffixFilterId = -1;

    /// <summary>
    /// The next lists run in parallel, one element per affix slot (0 and 1), and are filled
    /// together by TryBindAffixFilterUI.
    /// </summary>
    private readonly List<TMP_InputField> AffixFilterInputs = new List<TMP_InputField>();
    private readonly List<Button> AffixRemoveButtons = new List<Button>();
    private readonly List<GameObject> AffixFilterRows = new List<GameObject>();
    private readonly List<GameObject> AffixSuggestionRoots = new List<GameObject>();
    /// <summary>
    /// Per slot, the stats id behind each currently shown suggestion, in the order the options were
    /// created; SelectAffixSuggestion indexes into it.
    /// </summary>
    private readonly List<List<int>> AffixSuggestionIds = new List<List<int>>();
    private readonly List<RectTransform> AffixSuggestionContents = new List<RectTransform>();
    private readonly List<Button> AffixSuggestionOptionTemplates = new List<Button>();
    private readonly List<Coroutine> AffixSuggestionRefreshCoroutines = new List<Coroutine>();
    /// <summary>
    /// Affix pool of the current item type, shared by both slots and rebuilt on every
    /// RefreshAffixFilterUI.
    /// </summary>
    private readonly List<int> CurrentAffixPoolIds = new List<int>();
    private readonly Dictionary<int, string> CurrentAffixDisplayTexts = new Dictionary<int, string>();
    /// <summary>
    /// While true, the dropdown handlers and suggestion refreshes return early, so filling the view
    /// does not write back into the save data.
    /// </summary>
    private bool IsUpdatingView;

    private GameObject AffixFilterRoot;
    private Button AddAffixFilterButton;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Returns the first rule whose RuleIdx matches, or default when none does; callers that change
    /// it must write it back through SetRule.
    /// </summary>
    private ItemFilterRule GetRule()
    {
        List<ItemFilterRule> list = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].RuleIdx == RuleIdx)
            {
                return list[i];
            }
        }
        return default;
    }

    private void OnEnable()
    {
        EnsureAffixFilterUI();
        IsUpdatingView = true;
        // Overwrites the text of TMP_Dropdown's non-public static option objects with localized
        // strings. These objects belong to the type, not to this dropdown, so the new text is seen
        // by every TMP_Dropdown. If a field is not found, that step is skipped.
        var info = typeof(TMP_Dropdown).GetField("k_NothingOption", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        if (info != null)
        {
            var option = info.GetValue(null) as TMP_Dropdown.OptionData;
            if (option != null)
            {
                LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", "NoRuleItemType");
                option.text = str.GetLocalizedString();
            }
        }

        var othe = typeof(TMP_Dropdown).GetField("k_EverythingOption", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        if (othe != null)
        {
            var option = othe.GetValue(null) as TMP_Dropdown.OptionData;
            if (option != null)
            {
                LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", "AllRuleItemType");
                option.text = str.GetLocalizedString();
            }
        }

        var mixed = typeof(TMP_Dropdown).GetField("k_MixedOption", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        if (mixed != null)
        {
            var option = mixed.GetValue(null) as TMP_Dropdown.OptionData;
            if (option != null)
            {
                LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", "MixedRuleItemType");
                option.text = str.GetLocalizedString();
            }
        }

        List<TMP_Dropdown.OptionData> optionDatas = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < RuleItemTypeKeys.Length; i++)
        {
            LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", RuleItemTypeKeys[i]);
            optionDatas.Add(new TMP_Dropdown.OptionData(str.GetLocalizedString()));
        }
        ItemType.options = optionDatas;

        List<TMP_Dropdown.OptionData> optionDatasQuality = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < QualityKeys.Length; i++)
        {
            LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", QualityKeys[i]);
            optionDatasQuality.Add(new TMP_Dropdown.OptionData(str.GetLocalizedString()));
        }
        Quality.options = optionDatasQuality;

        // The normalized item type only changes this local copy; the rule is written back later
        // when RefreshAffixFilterUI calls SetRule.
        var rule = GetRule();
        rule.ItemType = NormalizeRuleItemType(rule.ItemType);
        ItemType.SetValueWithoutNotify(GetRuleItemTypeOptionIdx(rule.ItemType));
        // Rebuilds the quality list for the item type, because cloak rules use the attribute list
        // instead of the quality keys.
        RefreshQualityOptions(rule.ItemType, rule.ItemQuailty);
        Tier.SetValueWithoutNotify(rule.ItemTier);
        Tier.gameObject.SetActive(CanFilterTier());
        IsUpdatingView = false;
        // Bound only after IsUpdatingView is cleared. RemoveListener before AddListener keeps
        // repeated enables from adding a second copy of each handler.
        BindDropdownEvents();
        RefreshAffixFilterUI(rule.ItemType);
        ItemType.RefreshShownValue();
    }

    /// <summary>
    /// Shows the given values without touching the save data. The Set*WithoutNotify calls and the
    /// IsUpdatingView flag keep the handlers from running while the controls are set.
    /// </summary>
    public void SetEntryValue(int ruleItemType, int ruleQuality, int ruleTier)
    {
        EnsureAffixFilterUI();
        IsUpdatingView = true;
        RuleItemType itemType = NormalizeRuleItemType((RuleItemType)ruleItemType);
        ItemType.SetValueWithoutNotify(GetRuleItemTypeOptionIdx(itemType));
        RefreshQualityOptions(itemType, ruleQuality);
        Tier.SetValueWithoutNotify(ruleTier);
        Tier.gameObject.SetActive(CanFilterTier(itemType, ruleQuality));
        IsUpdatingView = false;
        RefreshAffixFilterUI(itemType);
    }

    /// <summary>
    /// Dropdown callback for the item type. Switching type resets quality and tier to 0 and clears
    /// both affix slots, because the quality options and the affix pool depend on the type.
    /// </summary>
    public void SetItemTypeFilter(int optionIdx)
    {
        if (IsUpdatingView)
        {
            return;
        }
        // Option index to flag: option 3 becomes 1 << 3 = 8.
        RuleItemType ruleItemType = GetRuleItemTypeByOptionIdx(optionIdx);
        int quality = 0;
        int tier = 0;

        List<ItemFilterRule> list = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules;
        // The loop does not stop at the first match, so every rule with this RuleIdx gets the new
        // values.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].RuleIdx == RuleIdx)
            {
                ItemFilterRule rule = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i];
                rule.ItemType = ruleItemType;
                rule.ItemQuailty = quality;
                rule.ItemTier = tier;
                this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i] = rule;
            }
        }

        RefreshQualityOptions(ruleItemType, quality);
        Tier.SetValueWithoutNotify(tier);
        Tier.gameObject.SetActive(CanFilterTier(ruleItemType, quality));
        // ClearAffixFilters saves the cleared slots but does not redraw; RefreshAffixFilterUI then
        // rebuilds the pool and hides both rows.
        ClearAffixFilters();
        RefreshAffixFilterUI(ruleItemType);
    }

    /// <summary>
    /// For cloak rules the option index is an attribute index, but it is still stored in
    /// ItemQuailty.
    /// </summary>
    public void SetQualityFilter(int optionIdx)
    {
        if (IsUpdatingView)
        {
            return;
        }
        List<ItemFilterRule> list = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].RuleIdx == RuleIdx)
            {
                ItemFilterRule rule = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i];
                rule.ItemQuailty = optionIdx;
                this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i] = rule;
            }
        }
        // The tier dropdown's visibility depends on the quality just saved, so it is read back
        // from the rule.
        Tier.gameObject.SetActive(CanFilterTier());
    }

    public void SetTierFilter(int optionIdx)
    {
        if (IsUpdatingView)
        {
            return;
        }
        List<ItemFilterRule> list = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].RuleIdx == RuleIdx)
            {
                ItemFilterRule rule = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i];
                rule.ItemTier = optionIdx;
                this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules[i] = rule;
            }
        }
    }

    /// <summary>
    /// Removes only the first matching rule, then deactivates this entry, which runs OnDisable and
    /// closes any open suggestion panels.
    /// </summary>
    public void RemoveRuleEntry()
    {
        HeroSaveData data = this.SendQuery(new HeroSaveQuery());
        int removeIdx = -1;
        for (int i = 0; i < data.IdleOptionInfo.ItemFilterRules.Count; i++)
        {
            if (data.IdleOptionInfo.ItemFilterRules[i].RuleIdx == RuleIdx)
            {
                removeIdx = i;
                break;
            }
        }
        if (removeIdx >= 0)
        {
            data.IdleOptionInfo.ItemFilterRules.RemoveAt(removeIdx);
        }
        gameObject.SetActive(false);
    }

    public bool CanFilterTier()
    {
        ItemFilterRule rule = GetRule();
        return CanFilterTier(rule.ItemType, rule.ItemQuailty);
    }

    /// <summary>
    /// Tier is hidden for cloak rules and when the quality index is 4; in every other case it is
    /// shown.
    /// </summary>
    private bool CanFilterTier(RuleItemType itemType, int quality)
    {
        if (IsCloakRule(itemType))
        {
            return false;
        }
        return quality != 4;
    }

    /// <summary>
    /// The cloak "quality" options: the first key is looked up in GameInfoTable and the other three
    /// in AttributeTable, giving indices 0 to 3.
    /// </summary>
    private static readonly string[] CloakAttributeKeys = new string[] { "ItemFilterAll", "Strength", "Intelligence", "Dexterity" };

    /// <summary>
    /// Turns interaction on or off for every control in the entry, including the affix inputs and
    /// remove buttons that are bound at runtime.
    /// </summary>
    public void ModifyVisiable(bool isVisable)
    {
        ItemType.interactable = isVisable;
        Quality.interactable = isVisable;
        Tier.interactable = isVisable;
        CloseBtn.interactable = isVisable;
        if (AddAffixFilterButton != null)
        {
            AddAffixFilterButton.interactable = isVisable;
        }
        for (int i = 0; i < AffixFilterInputs.Count; i++)
        {
            AffixFilterInputs[i].interactable = isVisable;
        }
        for (int i = 0; i < AffixRemoveButtons.Count; i++)
        {
            AffixRemoveButtons[i].interactable = isVisable;
        }
    }

    /// <summary>
    /// Replaces the quality options and clamps the shown value into range. For example, a saved
    /// value of 6 on a cloak rule shows index 3, but the clamped value is not written back to the
    /// save.
    /// </summary>
    private void RefreshQualityOptions(RuleItemType itemType, int value)
    {
        if (IsCloakRule(itemType))
        {
            List<TMP_Dropdown.OptionData> cloakOptionDatas = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < CloakAttributeKeys.Length; i++)
            {
                string tableName = i == 0 ? "GameInfoTable" : "AttributeTable";
                LocalizedString str = new UnityEngine.Localization.LocalizedString(tableName, CloakAttributeKeys[i]);
                cloakOptionDatas.Add(new TMP_Dropdown.OptionData(str.GetLocalizedString()));
            }
            Quality.ClearOptions();
            Quality.AddOptions(cloakOptionDatas);
            Quality.SetValueWithoutNotify(Mathf.Clamp(value, 0, CloakAttributeKeys.Length - 1));
            Quality.RefreshShownValue();
            return;
        }

        List<TMP_Dropdown.OptionData> optionDatasQuality = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < QualityKeys.Length; i++)
        {
            LocalizedString str = new UnityEngine.Localization.LocalizedString("ItemTable", QualityKeys[i]);
            optionDatasQuality.Add(new TMP_Dropdown.OptionData(str.GetLocalizedString()));
        }
        Quality.ClearOptions();
        Quality.AddOptions(optionDatasQuality);
        Quality.SetValueWithoutNotify(Mathf.Clamp(value, 0, QualityKeys.Length - 1));
        Quality.RefreshShownValue();
    }

    /// <summary>
    /// Each handler is removed before it is added, so binding again never adds a second copy.
    /// </summary>
    private void BindDropdownEvents()
    {
        if (ItemType != null)
        {
            ItemType.onValueChanged.RemoveListener(SetItemTypeFilter);
            ItemType.onValueChanged.AddListener(SetItemTypeFilter);
        }
        if (Quality != null)
        {
            Quality.onValueChanged.RemoveListener(SetQualityFilter);
            Quality.onValueChanged.AddListener(SetQualityFilter);
        }
        if (Tier != null)
        {
            Tier.onValueChanged.RemoveListener(SetTierFilter);
            Tier.onValueChanged.AddListener(SetTierFilter);
        }
    }

    /// <summary>
    /// Skips rebinding only when the root is bound and all three per-slot lists hold exactly two
    /// entries. Otherwise it rebinds, and logs an error when the prefab lacks a required child.
    /// </summary>
    private void EnsureAffixFilterUI()
    {
        if (AffixFilterRoot != null && AffixFilterInputs.Count == MaxAffixFilterCount && AffixFilterRows.Count == MaxAffixFilterCount && AffixSuggestionRoots.Count == MaxAffixFilterCount)
        {
            return;
        }

        if (!TryBindAffixFilterUI())
        {
            Debug.LogError("Item filter rule entry affix UI is missing. Please author AffixFilterRoot and Suggestions in prefab.", this);
        }
    }

    /// <summary>
    /// All or nothing: if any part of any row is missing, every reference is reset and false is
    /// returned, so the parallel lists never end up half filled.
    /// </summary>
    private bool TryBindAffixFilterUI()
    {
        ResetAffixFilterUIReferences();

        Transform affixRoot = transform.Find("AffixFilterRoot");
        if (affixRoot == null)
        {
            return false;
        }

        AffixFilterRoot = affixRoot.gameObject;
        // Each lookup accepts either of two child names, and the descriptive name is tried first.
        AddAffixFilterButton = affixRoot.Find("AddAffixFilterButton")?.GetComponent<Button>() ?? affixRoot.Find("+")?.GetComponent<Button>();
        if (AddAffixFilterButton == null)
        {
            return false;
        }
        // Replaces the event object instead of adding to it. This drops listeners set in the
        // inspector and keeps a rebind from adding a second AddAffixFilter listener.
        AddAffixFilterButton.onClick = new Button.ButtonClickedEvent();
        AddAffixFilterButton.onClick.AddListener(AddAffixFilter);

        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            Transform rowTransform = affixRoot.Find("AffixFilter" + i);
            TMP_InputField input = rowTransform != null ? rowTransform.Find("AffixInput")?.GetComponent<TMP_InputField>() : null;
            Button removeButton = rowTransform != null ? rowTransform.Find("RemoveButton")?.GetComponent<Button>() ?? rowTransform.Find("X")?.GetComponent<Button>() : null;
            // Suggestion panels are looked up under the entry itself, not under AffixFilterRoot,
            // so each panel is positioned in this entry's own space.
            Transform suggestionsRoot = transform.Find("Suggestions" + i);
            RectTransform content = suggestionsRoot != null ? suggestionsRoot.Find("ScrollView/Viewport/Content") as RectTransform : null;
            Button optionTemplate = content != null ? content.Find("SuggestionOptionTemplate")?.GetComponent<Button>() : null;

            if (rowTransform == null || input == null || removeButton == null || suggestionsRoot == null || content == null || optionTemplate == null)
            {
                ResetAffixFilterUIReferences();
                return false;
            }

            // The for-loop variable is shared by all iterations. Capturing i directly would make
            // every lambda see 2, so each row captures its own copy.
            int localIdx = i;
            input.onValueChanged = new TMP_InputField.OnChangeEvent();
            // Each keystroke only schedules a refresh; the list is built later by a coroutine.
            input.onValueChanged.AddListener((string text) => ScheduleAffixSuggestionRefresh(localIdx));
            input.onEndEdit = new TMP_InputField.SubmitEvent();
            input.onEndEdit.AddListener((string text) =>
            {
                ValidateAffixInput(localIdx);
            });
            AffixFilterInputs.Add(input);
            AffixSuggestionRefreshCoroutines.Add(null);

            removeButton.onClick = new Button.ButtonClickedEvent();
            removeButton.onClick.AddListener(() => RemoveAffixFilter(localIdx));
            AffixRemoveButtons.Add(removeButton);

            // The template stays hidden and is used only as a source for Instantiate.
            optionTemplate.gameObject.SetActive(false);

            AffixFilterRows.Add(rowTransform.gameObject);
            AffixSuggestionRoots.Add(suggestionsRoot.gameObject);
            AffixSuggestionIds.Add(new List<int>());
            AffixSuggestionContents.Add(content);
            AffixSuggestionOptionTemplates.Add(optionTemplate);
        }

        return true;
    }

    /// <summary>
    /// Turns the first empty slot (-1) into 0, which means a visible row with nothing chosen yet.
    /// When both slots are in use, nothing changes, and the add button is hidden in that state
    /// anyway.
    /// </summary>
    private void AddAffixFilter()
    {
        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);

        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            if (rule.AffixFilterIds[i] == EmptyAffixFilterId)
            {
                rule.AffixFilterIds[i] = 0;
                SetRule(rule);
                RefreshAffixFilterUI(rule.ItemType);
                return;
            }
        }
    }

    /// <summary>
    /// Empties only this slot, so slot 1 can stay visible while slot 0 is hidden.
    /// </summary>
    private void RemoveAffixFilter(int filterIdx)
    {
        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);
        rule.AffixFilterIds[filterIdx] = EmptyAffixFilterId;
        SetRule(rule);
        RefreshAffixFilterUI(rule.ItemType);
    }

    private void ClearAffixFilters()
    {
        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);
        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            rule.AffixFilterIds[i] = EmptyAffixFilterId;
        }
        SetRule(rule);
    }

    private void CloseAllSuggestions()
    {
        for (int i = 0; i < AffixSuggestionRoots.Count; i++)
        {
            CloseSuggestion(i, true);
        }
    }

    private void ResetAffixFilterUIReferences()
    {
        AffixFilterRoot = null;
        AddAffixFilterButton = null;
        AffixFilterInputs.Clear();
        AffixRemoveButtons.Clear();
        AffixFilterRows.Clear();
        AffixSuggestionRoots.Clear();
        AffixSuggestionIds.Clear();
        AffixSuggestionContents.Clear();
        AffixSuggestionOptionTemplates.Clear();
        AffixSuggestionRefreshCoroutines.Clear();
    }

    /// <summary>
    /// With restoreSavedText, the input drops any uncommitted typing and shows the saved affix name
    /// again, or an empty string when the slot holds 0 or -1. The bounds check allows calls before
    /// binding or with stale indices.
    /// </summary>
    private void CloseSuggestion(int filterIdx, bool restoreSavedText)
    {
        if (filterIdx < 0 || filterIdx >= AffixSuggestionRoots.Count)
        {
            return;
        }

        if (AffixSuggestionRoots[filterIdx] != null)
        {
            AffixSuggestionRoots[filterIdx].SetActive(false);
        }

        if (!restoreSavedText || filterIdx >= AffixFilterInputs.Count || AffixFilterInputs[filterIdx] == null)
        {
            return;
        }

        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);
        int savedAffixId = rule.AffixFilterIds[filterIdx];
        AffixFilterInputs[filterIdx].SetTextWithoutNotify(savedAffixId > 0 ? GetAffixDisplayText(savedAffixId) : "");
    }

    private void OnDisable()
    {
        CloseAllSuggestions();
    }

    /// <summary>
    /// Shows the affix area only for item types that map to an equipment type. A row is visible
    /// when its slot is not -1, and the add button is visible while fewer than two rows are shown.
    /// </summary>
    private void RefreshAffixFilterUI(RuleItemType itemType)
    {
        EnsureAffixFilterUI();
        CloseAllSuggestions();
        itemType = NormalizeRuleItemType(itemType);
        bool showAffixFilter = CanRuleItemTypeFilterAffix(itemType);
        AffixFilterRoot.SetActive(showAffixFilter);
        if (!showAffixFilter)
        {
            return;
        }

        RebuildAffixPool(itemType);
        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);
        // Writes back the rule with its two-slot array, so later reads by index find both slots.
        SetRule(rule);

        int visibleRows = 0;
        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            bool hasAffix = rule.AffixFilterIds[i] != EmptyAffixFilterId;
            AffixFilterRows[i].SetActive(hasAffix);
            AffixSuggestionRoots[i].SetActive(false);
            if (hasAffix)
            {
                visibleRows++;
                int savedAffixId = rule.AffixFilterIds[i];
                AffixFilterInputs[i].SetTextWithoutNotify(savedAffixId > 0 ? GetAffixDisplayText(savedAffixId) : "");
            }
        }
        AddAffixFilterButton.gameObject.SetActive(visibleRows < MaxAffixFilterCount);
    }

    /// <summary>
    /// Builds the option list for one slot from its typed text; the other slots' panels are closed
    /// first, with their saved text restored.
    /// </summary>
    private void RefreshAffixSuggestions(int filterIdx, string text)
    {
        if (IsUpdatingView || filterIdx >= AffixSuggestionRoots.Count)
        {
            return;
        }

        RectTransform suggestionRoot = AffixSuggestionRoots[filterIdx].GetComponent<RectTransform>();
        Transform content = AffixSuggestionContents[filterIdx];
        for (int i = 0; i < AffixSuggestionRoots.Count; i++)
        {
            if (i != filterIdx)
            {
                CloseSuggestion(i, true);
            }
        }

        // Walks backward over the children and keeps the template. Each old option is deactivated
        // before Destroy because Destroy only removes the object at the end of the frame, and
        // until then it would still be visible.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            GameObject child = content.GetChild(i).gameObject;
            if (child.name == "SuggestionOptionTemplate")
            {
                continue;
            }
            child.SetActive(false);
            Destroy(child);
        }
        AffixSuggestionIds[filterIdx].Clear();

        // Text that is only whitespace hides the panel. The trimmed text is only tested; the
        // search uses the untrimmed text, so leading or trailing spaces must match too.
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()))
        {
            suggestionRoot.gameObject.SetActive(false);
            return;
        }

        string normalizedText = text.ToLowerInvariant();
        int suggestionCount = 0;
        for (int i = 0; i < CurrentAffixPoolIds.Count; i++)
        {
            int statsId = CurrentAffixPoolIds[i];
            string displayText = GetAffixDisplayText(statsId);
            // Ids with no display text never appear as suggestions, and the match is a
            // case-insensitive substring test.
            if (string.IsNullOrEmpty(displayText) || !displayText.ToLowerInvariant().Contains(normalizedText))
            {
                continue;
            }

            // suggestionIdx is fixed before the option is added. A skipped null option does not
            // increase suggestionCount, so the index stays aligned with AffixSuggestionIds.
            int suggestionIdx = suggestionCount;
            Button option = CreateSuggestionOption(filterIdx, displayText, content);
            if (option == null)
            {
                continue;
            }
            // The selection is made on PointerDown, on the same press that takes focus from the
            // input.
            EventTrigger trigger = option.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerDown
            };
            entry.callback.AddListener((eventData) => SelectAffixSuggestion(filterIdx, suggestionIdx));
            trigger.triggers.Add(entry);

            AffixSuggestionIds[filterIdx].Add(statsId);
            suggestionCount++;
        }

        if (suggestionCount > 0)
        {
            if (filterIdx < AffixFilterInputs.Count && AffixFilterInputs[filterIdx] != null)
            {
                RectTransform inputRect = AffixFilterInputs[filterIdx].GetComponent<RectTransform>();
                Vector3[] corners = new Vector3[4];
                inputRect.GetWorldCorners(corners);
                // corners[0] is the input's bottom-left world corner. With a null camera it is
                // read as a screen point, and the panel is placed 2 units below that corner in
                // this entry's local space.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, corners[0], null, out Vector2 localPos);
                suggestionRoot.anchoredPosition = new Vector2(localPos.x, localPos.y - 2f);
            }

            // Each row is 26 high with a gap of 2, capped at 150: 3 matches give 3*26 + 2*2 = 82,
            // and 6 matches give 166, capped to 150. The panel gets 2 more and a fixed width of
            // 420.
            float height = Mathf.Min(suggestionCount * 26 + (suggestionCount - 1) * 2, 150);
            suggestionRoot.sizeDelta = new Vector2(420, height + 2);
            suggestionRoot.gameObject.SetActive(true);
        }
        else
        {
            suggestionRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The bounds check guards against an option from a list that has since been rebuilt or
    /// cleared.
    /// </summary>
    private void SelectAffixSuggestion(int filterIdx, int suggestionIdx)
    {
        if (filterIdx >= AffixSuggestionIds.Count || suggestionIdx >= AffixSuggestionIds[filterIdx].Count)
        {
            return;
        }

        int statsId = AffixSuggestionIds[filterIdx][suggestionIdx];
        ItemFilterRule rule = GetRule();
        EnsureAffixFilterArray(ref rule);
        rule.AffixFilterIds[filterIdx] = statsId;
        SetRule(rule);
        AffixFilterInputs[filterIdx].SetTextWithoutNotify(GetAffixDisplayText(statsId));
        AffixSuggestionRoots[filterIdx].SetActive(false);
        // Moves the caret to the end of the inserted affix name.
        AffixFilterInputs[filterIdx].caretPosition = AffixFilterInputs[filterIdx].text.Length;
    }

    /// <summary>
    /// Restarts the per-slot coroutine on each change, so fast typing only builds the list once.
    /// Unity cannot start coroutines on an inactive object, so the call returns early when the
    /// entry is inactive.
    /// </summary>
    private void ScheduleAffixSuggestionRefresh(int filterIdx)
    {
        if (filterIdx < 0 || filterIdx >= AffixSuggestionRefreshCoroutines.Count)
        {
            return;
        }
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (AffixSuggestionRefreshCoroutines[filterIdx] != null)
        {
            StopCoroutine(AffixSuggestionRefreshCoroutines[filterIdx]);
        }
        AffixSuggestionRefreshCoroutines[filterIdx] = StartCoroutine(RefreshAffixSuggestionsAfterComposition(filterIdx));
    }

    /// <summary>
    /// Waits at least one frame, then keeps waiting while an IME composition is in progress, so
    /// suggestions are built from committed text only.
    /// </summary>
    private IEnumerator RefreshAffixSuggestionsAfterComposition(int filterIdx)
    {
        yield return null;
        while (!string.IsNullOrEmpty(Input.compositionString))
        {
            yield return null;
        }
        AffixSuggestionRefreshCoroutines[filterIdx] = null;
        if (filterIdx < AffixFilterInputs.Count && AffixFilterInputs[filterIdx] != null)
        {
            RefreshAffixSuggestions(filterIdx, AffixFilterInputs[filterIdx].text);
        }
    }

    /// <summary>
    /// Copies the hidden template under the content. The clone is renamed so the clearing loop in
    /// RefreshAffixSuggestions destroys it and keeps the template.
    /// </summary>
    private Button CreateSuggestionOption(int filterIdx, string label, Transform parent)
    {
        if (filterIdx < 0 || filterIdx >= AffixSuggestionOptionTemplates.Count || AffixSuggestionOptionTemplates[filterIdx] == null)
        {
            Debug.LogError("SuggestionOptionTemplate is missing. Please author it in ItemFilterRuleEntry prefab.", this);
            return null;
        }

        Button optionButton = Instantiate(AffixSuggestionOptionTemplates[filterIdx], parent);
        optionButton.gameObject.name = "SuggestionOption";
        optionButton.gameObject.SetActive(true);
        TextMeshProUGUI optionText = optionButton.GetComponentInChildren<TextMeshProUGUI>(true);
        if (optionText != null)
        {
            optionText.text = label;
        }
        return optionButton;
    }

    /// <summary>
    /// The one-frame delay lets a PointerDown on a suggestion, made when the input lost focus, save
    /// its id first. The restored text then shows the new choice.
    /// </summary>
    private IEnumerator ValidateAffixInputNextFrame(int filterIdx)
    {
        yield return null;
        CloseSuggestion(filterIdx, true);
    }

    /// <summary>
    /// End-edit handler. An inactive entry cannot run the delayed close, so it closes at once
    /// without restoring the text.
    /// </summary>
    private void ValidateAffixInput(int filterIdx)
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            CloseSuggestion(filterIdx, false);
            return;
        }
        if (filterIdx < 0 || filterIdx >= AffixSuggestionRoots.Count)
        {
            return;
        }
        StartCoroutine(ValidateAffixInputNextFrame(filterIdx));
    }

    /// <summary>
    /// Collects the stats ids of every equipment config in the item database whose type resolves to
    /// this rule's equipment type. Non-equipment rules leave the pool empty.
    /// </summary>
    private void RebuildAffixPool(RuleItemType itemType)
    {
        CurrentAffixPoolIds.Clear();
        CurrentAffixDisplayTexts.Clear();
        EquipmentType equipmentType = GetEquipmentTypeByRuleItemType(itemType);
        if (equipmentType == EquipmentType.EquipmentTypeMax)
        {
            return;
        }

        var itemConfigs = this.GetModel<GameDBModel>().ItemDB.Items;
        for (int i = 0; i < itemConfigs.Count; i++)
        {
            if (!(itemConfigs[i] is EquipmentConfigSO equipmentConfig) || equipmentConfig.Type != global::ItemType.Equipment || !IsAffixPoolConfigForEquipmentType(equipmentConfig, equipmentType))
            {
                continue;
            }

            AddAffixId(equipmentConfig.PrimaryStatsID);
            AddAffixIds(equipmentConfig.PrefixStatsModifierID);
            AddAffixIds(equipmentConfig.SuffixStatsModifierID);
        }

        BuildAffixDisplayTexts();
    }

    /// <summary>
    /// Legendary items with a base id take the equipment type of their base item; a missing base
    /// config excludes them. Other items use their own type.
    /// </summary>
    private bool IsAffixPoolConfigForEquipmentType(EquipmentConfigSO equipmentConfig, EquipmentType equipmentType)
    {
        if (!equipmentConfig.IsLegendary)
        {
            return equipmentConfig.EquipmentType == equipmentType;
        }

        if (equipmentConfig.BaseEquipmentId >= 0)
        {
            EquipmentConfigSO baseEquipment = this.GetSystem<ItemManageSystem>().GetItemConfig(equipmentConfig.BaseEquipmentId) as EquipmentConfigSO;
            return baseEquipment != null && baseEquipment.EquipmentType == equipmentType;
        }

        return equipmentConfig.EquipmentType == equipmentType;
    }

    private void AddAffixIds(List<int> statsIds)
    {
        if (statsIds == null)
        {
            return;
        }

        for (int i = 0; i < statsIds.Count; i++)
        {
            AddAffixId(statsIds[i]);
        }
    }

    /// <summary>
    /// Ids of 0 or below are skipped and duplicates are added once, so the pool keeps first-seen
    /// order.
    /// </summary>
    private void AddAffixId(int statsId)
    {
        if (statsId <= 0)
        {
            return;
        }

        if (!CurrentAffixPoolIds.Contains(statsId))
        {
            CurrentAffixPoolIds.Add(statsId);
        }
    }

    private string GetAffixDisplayText(int statsId)
    {
        if (CurrentAffixDisplayTexts.TryGetValue(statsId, out string displayText))
        {
            return displayText;
        }

        return GetAffixBaseDisplayText(statsId);
    }

    /// <summary>
    /// Keeps only the first id of each affix group, in pool order. If ids 12 and 15 share a group
    /// key, 15 is dropped from the pool and only 12 gets a cached display text. An id with an empty
    /// key gets its own key "ID:" + id, so it is never merged.
    /// </summary>
    private void BuildAffixDisplayTexts()
    {
        List<int> refinedPoolIds = new List<int>();
        HashSet<string> usedAffixGroups = new HashSet<string>();
        for (int i = 0; i < CurrentAffixPoolIds.Count; i++)
        {
            int statsId = CurrentAffixPoolIds[i];
            string groupKey = GetAffixGroupKey(statsId);
            if (string.IsNullOrEmpty(groupKey))
            {
                groupKey = "ID:" + statsId;
            }
            if (!usedAffixGroups.Add(groupKey))
            {
                continue;
            }

            string displayText = GetAffixBaseDisplayText(statsId);
            refinedPoolIds.Add(statsId);
            CurrentAffixDisplayTexts[statsId] = displayText;
        }

        CurrentAffixPoolIds.Clear();
        CurrentAffixPoolIds.AddRange(refinedPoolIds);
    }

    private string GetAffixGroupKey(int statsId)
    {
        if (statsId <= 0)
        {
            return "";
        }

        return FilterManager.BuildAffixGroupKey(this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(statsId));
    }

    /// <summary>
    /// Tries AttributeTable keys in order: the modifier name plus "_Name", the bare name, the
    /// special effect name, then the first attribute type. A lookup fails when it is empty, equals
    /// its key, or starts with the missing-translation text. If all fail it returns an empty
    /// string, and the id is left out of suggestions.
    /// </summary>
    private string GetAffixBaseDisplayText(int statsId)
    {
        if (statsId <= 0)
        {
            return "";
        }

        StatsModifierConfigSO statsModifierConfig = this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(statsId);
        if (statsModifierConfig == null)
        {
            return "";
        }

        string affixNameKey = statsModifierConfig.StatsModifierName + "_Name";
        string localizedName = new LocalizedString("AttributeTable", affixNameKey).GetLocalizedString();
        if (!string.IsNullOrEmpty(localizedName) && localizedName != affixNameKey && !localizedName.StartsWith("No translation found"))
        {
            return localizedName;
        }

        localizedName = new LocalizedString("AttributeTable", statsModifierConfig.StatsModifierName).GetLocalizedString();
        if (!string.IsNullOrEmpty(localizedName) && localizedName != statsModifierConfig.StatsModifierName && !localizedName.StartsWith("No translation found"))
        {
            return localizedName;
        }

        if (statsModifierConfig.SpecialEffect != SpecialEffectType.None)
        {
            string specialEffectKey = statsModifierConfig.SpecialEffect.ToString();
            localizedName = new LocalizedString("AttributeTable", specialEffectKey).GetLocalizedString();
            if (!string.IsNullOrEmpty(localizedName) && localizedName != specialEffectKey && !localizedName.StartsWith("No translation found"))
            {
                return localizedName;
            }
        }

        if (statsModifierConfig.statsModifierConfig != null && statsModifierConfig.statsModifierConfig.Count > 0)
        {
            string attributeKey = statsModifierConfig.statsModifierConfig[0].AttributeType.ToString();
            localizedName = new LocalizedString("AttributeTable", attributeKey).GetLocalizedString();
            if (!string.IsNullOrEmpty(localizedName) && localizedName != attributeKey && !localizedName.StartsWith("No translation found"))
            {
                return localizedName;
            }
        }

        return "";
    }

    /// <summary>
    /// A null array becomes two empty slots, and a shorter array is padded with -1 up to two.
    /// Longer arrays are left as they are; only the first two slots are read.
    /// </summary>
    private void EnsureAffixFilterArray(ref ItemFilterRule rule)
    {
        if (rule.AffixFilterIds == null)
        {
            rule.AffixFilterIds = new int[MaxAffixFilterCount] { EmptyAffixFilterId, EmptyAffixFilterId };
            return;
        }
        if (rule.AffixFilterIds.Length >= MaxAffixFilterCount)
        {
            return;
        }

        int oldLength = rule.AffixFilterIds.Length;
        System.Array.Resize(ref rule.AffixFilterIds, MaxAffixFilterCount);
        for (int i = oldLength; i < rule.AffixFilterIds.Length; i++)
        {
            rule.AffixFilterIds[i] = EmptyAffixFilterId;
        }
    }

    /// <summary>
    /// Replaces the first rule with this RuleIdx; when none matches, the change is silently
    /// dropped.
    /// </summary>
    private void SetRule(ItemFilterRule rule)
    {
        List<ItemFilterRule> list = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemFilterRules;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].RuleIdx == RuleIdx)
            {
                list[i] = rule;
                return;
            }
        }
    }

    private bool CanRuleItemTypeFilterAffix(RuleItemType itemType)
    {
        return GetEquipmentTypeByRuleItemType(itemType) != EquipmentType.EquipmentTypeMax;
    }

    /// <summary>
    /// Maps each equipment rule type to the equipment type of the same name. Every other value,
    /// such as Cloak or None, gives EquipmentTypeMax, which means no affix filter.
    /// </summary>
    private EquipmentType GetEquipmentTypeByRuleItemType(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);
        switch (itemType)
        {
            case RuleItemType.Weapon_Sword:
                return EquipmentType.Weapon_Sword;
            case RuleItemType.Weapon_GiantSword:
                return EquipmentType.Weapon_GiantSword;
            case RuleItemType.Weapon_Spear:
                return EquipmentType.Weapon_Spear;
            case RuleItemType.Weapon_Wand:
                return EquipmentType.Weapon_Wand;
            case RuleItemType.Weapon_Staff:
                return EquipmentType.Weapon_Staff;
            case RuleItemType.Weapon_Bow:
                return EquipmentType.Weapon_Bow;
            case RuleItemType.Weapon_Crossbow:
                return EquipmentType.Weapon_Crossbow;
            case RuleItemType.Weapon_Hammer:
                return EquipmentType.Weapon_Hammer;
            case RuleItemType.Weapon_Stick:
                return EquipmentType.Weapon_Stick;
            case RuleItemType.Weapon_Dagger:
                return EquipmentType.Weapon_Dagger;
            case RuleItemType.Weapon_GiantCrossbow:
                return EquipmentType.Weapon_GiantCrossbow;
            case RuleItemType.Weapon_Flail:
                return EquipmentType.Weapon_Flail;
            case RuleItemType.Offhand_Shield:
                return EquipmentType.Offhand_Shield;
            case RuleItemType.Offhand_Magic:
                return EquipmentType.Offhand_Magic;
            case RuleItemType.Offhand_Quiver:
                return EquipmentType.Offhand_Quiver;
            case RuleItemType.Helmet:
                return EquipmentType.Helmet;
            case RuleItemType.Chest:
                return EquipmentType.Chest;
            case RuleItemType.Belt:
                return EquipmentType.Belt;
            case RuleItemType.Legs:
                return EquipmentType.Legs;
            case RuleItemType.Boots:
                return EquipmentType.Boots;
            case RuleItemType.Gloves:
                return EquipmentType.Gloves;
            case RuleItemType.Necklace:
                return EquipmentType.Necklace;
            case RuleItemType.Trinket:
                return EquipmentType.Trinket;
            case RuleItemType.Ring:
                return EquipmentType.Ring;
            default:
                return EquipmentType.EquipmentTypeMax;
        }
    }

    private RuleItemType GetRuleItemTypeByOptionIdx(int optionIdx)
    {
        if (optionIdx < 0)
        {
            return RuleItemType.None;
        }
        return (RuleItemType)(1 << optionIdx);
    }

    /// <summary>
    /// The reverse of GetRuleItemTypeByOptionIdx: 8 gives option 3. Values of 0 or below, values
    /// with more than one bit set, and bits beyond the key list all give option 0.
    /// </summary>
    private int GetRuleItemTypeOptionIdx(RuleItemType itemType)
    {
        itemType = NormalizeRuleItemType(itemType);
        int value = (int)itemType;
        if (value <= 0)
        {
            return 0;
        }
        for (int i = 0; i < RuleItemTypeKeys.Length; i++)
        {
            if (value == (1 << i))
            {
                return i;
            }
        }
        return 0;
    }

    private RuleItemType NormalizeRuleItemType(RuleItemType itemType)
    {
        return FilterManager.NormalizeRuleItemType(itemType);
    }

    private bool IsCloakRule(RuleItemType itemType)
    {
        return NormalizeRuleItemType(itemType) == RuleItemType.Cloak;
    }
}
