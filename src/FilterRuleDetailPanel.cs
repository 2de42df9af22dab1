/*
 * Edits one item filter rule stored in the hero's saved idle options. The rule list is fetched
 * through a query on every access. ShowRule copies the chosen rule's category, subtype, quality,
 * tier and affix settings into widgets found by child path. Each field button opens a popup cloned
 * from hidden templates, and picking an option writes a changed copy of the rule back into the
 * list and tells the parent view. ShowRule must accept an index before any choice handler runs.
 * Locale changes rebind the layout and redraw the current rule.
 */
using QFramework;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;
using System;
using QFramework;

/// <summary>
/// 筛选规则详情面板
/// </summary>
public class FilterRuleDetailPanel : MonoBehaviour, IController
{
    /// <summary>
    /// Told through OnRuleChanged after each save; if Initialize was never called it stays null,
    /// and saves still go into the list without notice.
    /// </summary>
    private FilterPanelView _parent;
    /// <summary>
    /// Index into Rules of the rule on display, -1 until ShowRule accepts one; OnEnable and every
    /// choice callback read it.
    /// </summary>
    private int _ruleIndex = -1;
    /// <summary>
    /// True only while ShowRule fills the widgets, so any OnAffixChanged call arriving in that
    /// window is ignored instead of saved.
    /// </summary>
    private bool _updating;

    private TextMeshProUGUI _headerTitle;
    private Button _categoryButton;
    private Button _subTypeButton;
    private Button _qualityButton;
    private Button _tierButton;
    private GameObject _tierField;
    private GameObject _affixSectionRoot;
    private AffixFilterSection _affixSection;
    private Button _choiceOptionTemplate;
    private GameObject _choicePopupTemplate;
    private GameObject _choiceBlockerTemplate;
    /// <summary>
    /// Live clones of the popup and blocker templates; CloseChoices destroys them and clears both
    /// fields.
    /// </summary>
    private GameObject _choicePopup;
    private GameObject _choiceBlocker;

    /// <summary>
    /// Copied into the affix section each time the layout is bound, so a value set later reaches it
    /// only on the next bind.
    /// </summary>
    public TMP_FontAsset FontAsset { get; set; }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // If a rule was shown before the panel was disabled, redraw it now, since the locale may
        // have changed meanwhile; the handler ignores its argument, so null is passed.
        if (_ruleIndex >= 0) OnLocaleChanged(null);
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        // Rebinding retranslates the static labels; ShowRule then returns at once while _ruleIndex
        // is still -1.
        TryBindPrefabLayout();
        ShowRule(_ruleIndex);
    }

    private List<FilterRule> Rules
    {
        get
        {
            // Reads the save on each access, so the list returned is the one held in the save and
            // indexer writes go straight into it.
            var heroData = this.SendQuery(new HeroSaveQuery());
            var idleInfo = heroData.IdleOptionInfo;
            if (idleInfo.FilterRules == null)
            {
                idleInfo.FilterRules = new List<FilterRule>();
                // The new list is assigned back through IdleOptionInfo so it is kept in the save,
                // not only in the local copy.
                heroData.IdleOptionInfo = idleInfo;
            }
            return idleInfo.FilterRules;
        }
    }

    public void Initialize(FilterPanelView parent)
    {
        _parent = parent;
    }

    void Awake()
    {
        if (!TryBindPrefabLayout())
        {
            Debug.LogError("Filter rule detail prefab layout is missing. Please author the UI in IdlePanelRoot prefab.", this);
        }
    }

    public void ShowRule(int ruleIndex)
    {
        // Out-of-range indexes leave the panel and _ruleIndex unchanged.
        if (ruleIndex < 0 || ruleIndex >= Rules.Count) return;

        _updating = true;
        _ruleIndex = ruleIndex;
        var rule = Rules[ruleIndex];
        var filterManager = this.GetUtility<FilterManager>();
        // Normalization works on a copy, and the next line stores it, so the normalized rule is
        // kept in the save without telling the parent.
        filterManager.NormalizeRule(ref rule);
        Rules[ruleIndex] = rule;
        // Cloaks hide quality and tier filtering, but the quality field stays visible and lists
        // cloak attributes instead.
        var isCloak = IsCloak(rule);
        var showAffix = filterManager.CanFilterAffix(rule.ItemType);
        var showQuality = filterManager.CanFilterQuality(rule.ItemType) && !isCloak;
        var showTier = filterManager.CanFilterTier(rule.ItemType) && !isCloak;
        var subTypeName = GetSubTypeName(rule.ItemType);

        _headerTitle.text = $"{L("GameInfoTable", "EditFilterRule", "Edit Rule")}: {subTypeName}";
        SetFieldValue(_categoryButton, GetCategoryName(filterManager.GetCategory(rule.ItemType)));
        SetFieldValue(_subTypeButton, subTypeName);
        SetFieldValue(_qualityButton, isCloak ? GetCloakAttribute(rule.Quality) : GetQuality(rule.Quality));
        // Tier 0 means no limit; Tier 3 reads "T3+", or "T3及以上" under a Chinese locale.
        SetFieldValue(_tierButton, rule.Tier == 0 ? L("GameInfoTable", "ItemFilterAll", "All") : $"T{rule.Tier}{GetAtLeastSuffix()}");

        _qualityButton.transform.parent.gameObject.SetActive(showQuality || isCloak);
        _tierField.SetActive(showTier);
        _affixSectionRoot.SetActive(showAffix);
        // The affix section is only initialized while its root is shown for this item type.
        if (_affixSectionRoot.activeSelf)
            _affixSection.Initialize(rule.ItemType, rule.AffixFilterIds);

        _updating = false;
    }

    public void OnAffixChanged(int[] ids)
    {
        if (_updating || !TryGetRule(out var rule)) return;
        // A null array clears both affix slots to -1, as ResetDependentValues does; otherwise the
        // array is cloned so later edits by the caller do not reach the saved rule.
        rule.AffixFilterIds = ids == null
            ? new[] { -1, -1 }
            : (int[])ids.Clone();
        SaveRule(rule);
    }

    /// <summary>
    /// All-or-nothing lookup by fixed child paths: if any widget or template is missing, every
    /// cached reference is cleared and false is returned.
    /// </summary>
    private bool TryBindPrefabLayout()
    {
        _headerTitle = transform.Find("EditorHeader/Title")?.GetComponent<TextMeshProUGUI>();
        _categoryButton = transform.Find("CategoryField/Value")?.GetComponent<Button>();
        _subTypeButton = transform.Find("SubTypeField/Value")?.GetComponent<Button>();
        _qualityButton = transform.Find("QualityField/Value")?.GetComponent<Button>();
        _tierButton = transform.Find("TierField/Value")?.GetComponent<Button>();
        _tierField = transform.Find("TierField")?.gameObject;
        _affixSectionRoot = transform.Find("AffixSection")?.gameObject;
        _affixSection = _affixSectionRoot != null ? _affixSectionRoot.GetComponent<AffixFilterSection>() : null;
        _choiceOptionTemplate = transform.Find("ChoiceOptionTemplate")?.GetComponent<Button>();
        _choicePopupTemplate = transform.Find("ChoicePopupTemplate")?.gameObject;
        _choiceBlockerTemplate = transform.Find("ChoiceBlockerTemplate")?.gameObject;

        if (_headerTitle == null || _categoryButton == null || _subTypeButton == null ||
            _qualityButton == null || _tierButton == null || _tierField == null ||
            _affixSectionRoot == null || _affixSection == null || _choiceOptionTemplate == null ||
            _choicePopupTemplate == null || _choiceBlockerTemplate == null)
        {
            ResetCachedReferences();
            return false;
        }

        // Templates stay hidden; only their clones are switched on.
        _choiceOptionTemplate.gameObject.SetActive(false);
        _choicePopupTemplate.SetActive(false);
        _choiceBlockerTemplate.SetActive(false);

        // Fresh click events replace the old ones, so binding again on each locale change leaves
        // exactly one listener per button and drops any listeners set in the prefab.
        _categoryButton.onClick = new Button.ButtonClickedEvent();
        _categoryButton.onClick.AddListener(OpenCategoryChoices);
        _subTypeButton.onClick = new Button.ButtonClickedEvent();
        _subTypeButton.onClick.AddListener(OpenSubTypeChoices);
        _qualityButton.onClick = new Button.ButtonClickedEvent();
        _qualityButton.onClick.AddListener(OpenQualityChoices);
        _tierButton.onClick = new Button.ButtonClickedEvent();
        _tierButton.onClick.AddListener(OpenTierChoices);

        // Static labels are translated here, which is why a locale change calls this method again.
        SetText(transform.Find("BasicHeading"), L("GameInfoTable", "FilterBasicConditions", "Basic Conditions"));
        SetText(transform.Find("CategoryField/Label"), L("GameInfoTable", "FilterCategory", "Category"));
        SetText(transform.Find("SubTypeField/Label"), L("GameInfoTable", "FilterSubType", "Type"));
        SetText(transform.Find("QualityField/Label"), L("GameInfoTable", "FilterQuality", "Quality"));
        SetText(transform.Find("TierField/Label"), L("GameInfoTable", "FilterTier", "Minimum Tier"));
        SetText(transform.Find("AffixHeading"), L("GameInfoTable", "FilterAffixConditions", "Affix Conditions"));

        _affixSection.ParentDetailPanel = this;
        _affixSection.FontAsset = FontAsset;
        return true;
    }

    private void ResetCachedReferences()
    {
        _headerTitle = null;
        _categoryButton = null;
        _subTypeButton = null;
        _qualityButton = null;
        _tierButton = null;
        _tierField = null;
        _affixSectionRoot = null;
        _affixSection = null;
        _choiceOptionTemplate = null;
        _choicePopupTemplate = null;
        _choiceBlockerTemplate = null;
        _choicePopup = null;
        _choiceBlocker = null;
    }

    private void OpenCategoryChoices()
    {
        var labels = new List<string>();
        var values = new List<int>();
        // The values list runs parallel to labels, so a popup index maps back to its enum value.
        FilterRuleCategory[] categories =
        {
            FilterRuleCategory.All,
            FilterRuleCategory.Weapon,
            FilterRuleCategory.Offhand,
            FilterRuleCategory.Armor,
            FilterRuleCategory.Accessory,
            FilterRuleCategory.Other
        };

        foreach (var category in categories)
        {
            values.Add((int)category);
            labels.Add(GetCategoryName(category));
        }

        ShowChoices(_categoryButton, labels, selected =>
        {
            var rule = Rules[_ruleIndex];
            // Passing 0 as the subtype index sets the item type to the whole category mask and
            // resets quality, tier and affixes.
            ApplyTypeChoice(ref rule, this.GetUtility<FilterManager>(), (FilterRuleCategory)values[selected], 0);
            SaveRule(rule);
        });
    }

    private void OpenSubTypeChoices()
    {
        if (!TryGetRule(out var rule)) return;
        var manager = this.GetUtility<FilterManager>();
        var category = manager.GetCategory(rule.ItemType);
        var itemTypes = manager.GetRuleItemTypes(category);
        // Entry 0 is "All", so popup index i picks itemTypes[i - 1] in ApplyTypeChoice.
        var labels = new List<string> { L("GameInfoTable", "ItemFilterAll", "All") };
        foreach (var itemType in itemTypes)
            labels.Add(GetSubTypeName(itemType));

        ShowChoices(_subTypeButton, labels, selected =>
        {
            var updated = Rules[_ruleIndex];
            // Uses the category captured when the popup opened, not one read again from the rule.
            ApplyTypeChoice(ref updated, manager, category, selected);
            SaveRule(updated);
        });
    }

    private void OpenQualityChoices()
    {
        if (!TryGetRule(out var rule)) return;
        var isCloak = IsCloak(rule);
        var labels = new List<string>();
        // Exactly one of these loops adds the five labels, chosen by whether the rule is a cloak.
        for (int i = 0; i < 5 && !isCloak; i++) labels.Add(GetQuality(i));
        for (int i = 0; i < 5 && isCloak; i++) labels.Add(GetCloakAttribute(i));

        ShowChoices(_qualityButton, labels, selected =>
        {
            var updated = Rules[_ruleIndex];
            updated.Quality = selected;
            // For non-cloak rules, index 4 is the last quality level, and picking it sets tier
            // back to 0; other picks leave tier as it was.
            if (selected == 4 && !isCloak) updated.Tier = 0;
            SaveRule(updated);
        });
    }

    private void OpenTierChoices()
    {
        var labels = new List<string>();
        labels.Add(L("GameInfoTable", "ItemFilterAll", "All"));
        // Popup index n stores Tier n, with 0 for "All" and 1 to 7 for T1 to T7.
        for (int i = 1; i <= 7; i++) labels.Add($"T{i}{GetAtLeastSuffix()}");

        ShowChoices(_tierButton, labels, selected =>
        {
            var rule = Rules[_ruleIndex];
            rule.Tier = selected;
            SaveRule(rule);
        });
    }

    private void ShowChoices(Button anchor, IList<string> labels, Action<int> onSelected)
    {
        // Any open popup is closed first, so at most one is open at a time.
        CloseChoices();
        if (labels == null || labels.Count == 0) return;
        _choiceBlocker = Instantiate(_choiceBlockerTemplate, transform);
        _choiceBlocker.name = "ChoiceBlocker";
        _choiceBlocker.SetActive(true);
        var blocker = _choiceBlocker.GetComponent<Button>();
        if (blocker == null) return;
        blocker.onClick = new Button.ButtonClickedEvent();
        // Clicking the blocker closes the popup without choosing anything.
        blocker.onClick.AddListener(CloseChoices);

        _choicePopup = Instantiate(_choicePopupTemplate, transform);
        _choicePopup.name = "ChoicePopup";
        _choicePopup.SetActive(true);
        var rect = _choicePopup.GetComponent<RectTransform>();
        var anchorRect = anchor.GetComponent<RectTransform>();
        var corners = new Vector3[4];
        anchorRect.GetWorldCorners(corners);
        var layout = _choicePopup.GetComponent<VerticalLayoutGroup>();
        var optionHeight = GetTemplatePreferredHeight(_choiceOptionTemplate);
        var spacing = layout != null ? layout.spacing : 0f;
        var verticalPadding = layout != null ? layout.padding.top + layout.padding.bottom : 0f;
        // Height fits the options exactly: three labels of height 34, spacing 4 and padding 8 + 8
        // give 16 + 102 + 8 = 126.
        var totalHeight = verticalPadding
                          + labels.Count * optionHeight
                          + Mathf.Max(0, labels.Count - 1) * spacing;
        rect.anchorMax = new Vector2(0, 1);
        rect.anchorMin = new Vector2(0, 1);
        rect.pivot = new Vector2(0, 1);
        rect.sizeDelta = new Vector2(anchorRect.rect.width, totalHeight);
        // With the pivot at the top-left, placing it at the anchor's bottom-left world corner
        // hangs the popup just below the button, at the button's width.
        rect.position = corners[0];
        // Moved last among the siblings so it draws over the other children, the blocker included.
        _choicePopup.transform.SetAsLastSibling();

        for (int i = 0; i < labels.Count; i++)
        {
            // A per-iteration copy, so each listener reports its own index.
            var index = i;
            var option = CreateChoiceOption(labels[i], _choicePopup.transform);
            if (option == null) continue;
            option.onClick.AddListener(() =>
            {
                // The popup is closed before the callback runs, so a save that leads the parent to
                // refresh finds no popup left open.
                CloseChoices();
                onSelected(index);
            });
        }
    }

    private Button CreateChoiceOption(string label, Transform parent)
    {
        if (_choiceOptionTemplate == null)
        {
            Debug.LogError("ChoiceOptionTemplate is missing. Please author it in prefab.", this);
            return null;
        }

        var option = Instantiate(_choiceOptionTemplate, parent);
        option.name = "Option";
        option.gameObject.SetActive(true);
        SetButtonLabel(option, label);
        return option;
    }

    private static float GetTemplatePreferredHeight(Button template)
    {
        // Fallback order is the layout element's preferred height, then its minimum height, then
        // the rect height, then 34.
        if (template == null) return 34f;

        var layout = template.GetComponent<LayoutElement>();
        if (layout != null)
        {
            if (layout.preferredHeight > 0f) return layout.preferredHeight;
            if (layout.minHeight > 0f) return layout.minHeight;
        }

        var rectTransform = template.GetComponent<RectTransform>();
        if (rectTransform != null && rectTransform.rect.height > 0f) return rectTransform.rect.height;

        return 34f;
    }

    private void CloseChoices()
    {
        // Does nothing for parts that are not open.
        if (_choicePopup != null) Destroy(_choicePopup);
        _choicePopup = null;
        if (_choiceBlocker != null) Destroy(_choiceBlocker);
        _choiceBlocker = null;
    }

    private void SaveRule(FilterRule rule)
    {
        // Drops the write if the index no longer fits the list; this panel's own fields are not
        // redrawn here.
        if (_ruleIndex < 0 || _ruleIndex >= Rules.Count) return;
        Rules[_ruleIndex] = rule;
        _parent?.OnRuleChanged(_ruleIndex);
    }

    private static void ApplyTypeChoice(ref FilterRule rule, FilterManager manager, FilterRuleCategory category, int selectedIndex)
    {
        var itemTypes = manager.GetRuleItemTypes(category);
        // Index 0 picks the category mask; for example, index 2 picks itemTypes[1].
        rule.ItemType = selectedIndex == 0 ? manager.GetCategoryMask(category) : itemTypes[selectedIndex - 1];
        ResetDependentValues(ref rule);
    }

    private static void ResetDependentValues(ref FilterRule rule)
    {
        rule.Quality = 0;
        rule.Tier = 0;
        // Quality, tier and affixes depend on the item type, so they go back to "all" and two
        // empty affix slots.
        rule.AffixFilterIds = new[] { -1, -1 };
    }

    private bool TryGetRule(out FilterRule rule)
    {
        if (_ruleIndex >= 0 && _ruleIndex < Rules.Count)
        {
            rule = Rules[_ruleIndex];
            return true;
        }
        rule = default;
        return false;
    }

    private bool IsCloak(FilterRule rule) => rule.ItemType == RuleItemType.Cloak;

    private string GetCategoryName(FilterRuleCategory category)
    {
        if (category == FilterRuleCategory.All)
            return L("GameInfoTable", "ItemFilterAll", "All");
        string[] fallbacks = { "Weapon", "Offhand", "Armor", "Accessory", "Other" };
        // Names other than All are looked up as FilterCategory_{name}; the fallback array is
        // indexed by the enum's numeric value, and the enum name is used outside that range.
        var fallback = (int)category >= 0 && (int)category < fallbacks.Length ? fallbacks[(int)category] : category.ToString();
        return L("GameInfoTable", $"FilterCategory_{category}", fallback);
    }

    private string GetSubTypeName(RuleItemType itemType)
    {
        // Category masks read "All"; Egg uses the Egg_Name key, and other types use their enum
        // name as the key in ItemTable.
        itemType = FilterManager.NormalizeRuleItemType(itemType);
        if (new FilterManager().IsCategoryMask(itemType))
            return L("GameInfoTable", "ItemFilterAll", "All");

        var key = itemType == RuleItemType.Egg ? "Egg_Name" : itemType.ToString();
        return L("ItemTable", key, itemType.ToString());
    }

    private string GetQuality(int value)
    {
        var keys = new[] { "AllQuality", "Normal", "Rare", "Epic", "Legend" };
        var fallbacks = new[] { "All", "Normal", "Rare", "Epic", "Legendary" };
        if (value < 0 || value >= keys.Length) return value.ToString();
        var quality = L("ItemTable", keys[value], fallbacks[value]);
        // Index 0 has no suffix; in a non-Chinese locale, index 2 reads "Rare+".
        return value == 0 ? quality : quality + GetAtLeastSuffix();
    }

    private string GetCloakAttribute(int value)
    {
        // 0 is "All", 1 to 3 are single attributes, 4 joins strength and intelligence, and any
        // other value is shown as its number.
        if (value == 0) return L("GameInfoTable", "ItemFilterAll", "All");
        if (value == 4)
            return $"{L("AttributeTable", "Strength", "Strength")} / {L("AttributeTable", "Intelligence", "Intelligence")}";

        string[] fallbacks = { "", "Strength", "Intelligence", "Dexterity" };
        var keys = new[] { "", "Strength", "Intelligence", "Dexterity" };
        return value > 0 && value < keys.Length
            ? L("AttributeTable", keys[value], fallbacks[value])
            : value.ToString();
    }

    /// <summary>
    /// Chinese locale codes get a Chinese suffix; every other locale, or none, gets "+".
    /// </summary>
    private string GetAtLeastSuffix() =>
        LocalizationSettings.SelectedLocale != null &&
        LocalizationSettings.SelectedLocale.Identifier.Code.StartsWith("zh")
            ? "及以上"
            : "+";

    private void SetFieldValue(Button button, string value)
    {
        // Searches only active children, while SetButtonLabel also searches inactive ones.
        var text = button.GetComponentInChildren<TextMeshProUGUI>();
        if (text != null) text.text = value;
    }

    private void SetButtonLabel(Button button, string value)
    {
        var text = button != null ? button.GetComponentInChildren<TextMeshProUGUI>(true) : null;
        if (text != null) text.text = value;
    }

    private void SetText(Transform target, string value)
    {
        var text = target != null ? target.GetComponent<TextMeshProUGUI>() : null;
        if (text != null) text.text = value;
    }

    private string L(string table, string key, string fallback)
    {
        // The lookup is synchronous; an empty result, the key itself, or text starting with "No
        // translation found" all count as missing and return the fallback.
        var value = new LocalizedString(table, key).GetLocalizedString();
        return !string.IsNullOrEmpty(value) && value != key && !value.StartsWith("No translation found")
            ? value
            : fallback;
    }
}
