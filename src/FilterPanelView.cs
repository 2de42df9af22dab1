/*
 * Builds and runs the advanced pickup-filter editor: it binds prefab parts by path, lists the
 * saved filter rules in a sidebar and shows the selected rule in a detail panel. Every access to
 * Rules reads IdleOptionInfo.FilterRules fresh from the save, and each edit changes that list,
 * rebuilds every list item from scratch and then reselects an index. EnsureBuilt runs once from
 * Awake or Prewarm to resolve the font, sprites and layout. Start then applies the master toggle
 * and the first selection, and locale changes re-localize the labels and rebuild the list.
 */
using QFramework;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class FilterPanelView : MonoBehaviour, IController
{
    /// <summary>
    /// AddRule and DuplicateRule do nothing once the list holds 99 rules.
    /// </summary>
    private const int MaxRules = 99;

    /// <summary>
    /// Bound by TryBindPrefabLayout and null if binding failed, which SelectRule allows for.
    /// </summary>
    public FilterRuleDetailPanel DetailPanel { get; private set; }
    /// <summary>
    /// Resolved once in EnsureBuilt; null if no text under the search root has a font.
    /// </summary>
    public TMP_FontAsset FontAsset { get; private set; }

    private RectTransform _listContent;
    private FilterRuleListItem _ruleItemTemplate;
    private TextMeshProUGUI _countText;
    private GameObject _emptyState;
    private Sprite _panelSprite;
    private Sprite _buttonSprite;
    private Sprite _buttonSelectedSprite;
    private Sprite _fieldSprite;
    private Sprite _sectionSprite;
    private Sprite _scrollbarTrackSprite;
    private Sprite _scrollbarHandleSprite;
    private readonly List<FilterRuleListItem> _items = new List<FilterRuleListItem>();
    /// <summary>
    /// -1 means no selection; SelectRule turns any out-of-range index into -1.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Stays false until Start has done the first rebuild, so OnEnable and locale events before
    /// then do nothing.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Set even when binding failed, so Awake and Prewarm never build twice.
    /// </summary>
    private bool _built;

    public IArchitecture GetArchitecture() => GameCore.Interface;

    private void Awake()
    {
        EnsureBuilt();
    }

    public void Prewarm()
    {
        EnsureBuilt();
    }

    private void EnsureBuilt()
    {
        if (_built)
            return;
        FontAsset = ResolvePanelFont();
        ResolvePanelSprites();
        if (!TryBindPrefabLayout())
        {
            // The error is only logged: the panel still marks itself built, and later methods
            // check their fields for null.
            Debug.LogError("Advanced filter prefab layout is missing. Please author the UI in IdlePanelRoot prefab.", this);
        }

        _built = true;
    }

    private void Start()
    {
        // Reading Rules also creates an empty list in the save if none exists.
        var rules = Rules;
        // The master toggle state comes from ApplyFilterRules in the save.
        bool enabled = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ApplyFilterRules;
        SetContentEnabled(enabled);
        RebuildRuleList();
        SelectRule(rules.Count > 0 ? 0 : -1);
        _started = true;
    }

    private void OnEnable()
    {
        // On re-enable after Start, labels and the list refresh at once, because a locale change
        // while disabled was not received.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        if (!_started || _listContent == null)
            return;
        OnLocaleChanged(null);
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        if (!_started)
            return;
        // Rebinding re-applies the localized labels and clears the items; the selection is clamped
        // to the last rule, e.g. index 5 with 3 rules becomes 2.
        TryBindPrefabLayout();
        RebuildRuleList();
        SelectRule(_selectedIndex >= Rules.Count ? Rules.Count - 1 : _selectedIndex);
    }

    public void SelectRule(int index)
    {
        // Any out-of-range index clears the selection, which shows the empty state and hides the
        // detail panel.
        _selectedIndex = index >= 0 && index < Rules.Count ? index : -1;
        for (int i = 0; i < _items.Count; i++)
            _items[i].SetSelected(i == _selectedIndex);

        bool hasSelection = _selectedIndex >= 0;
        if (_emptyState != null)
            _emptyState.SetActive(!hasSelection);
        if (DetailPanel != null)
            DetailPanel.gameObject.SetActive(hasSelection);
        if (hasSelection && DetailPanel != null)
            DetailPanel.ShowRule(_selectedIndex);
        RefreshRuleCounter();
    }

    public void AddRule()
    {
        if (Rules.Count >= MaxRules)
            return;
        // New rules start with the Weapon_Sword item type and are added at the end and selected.
        Rules.Add(new FilterRule(RuleItemType.Weapon_Sword));
        RebuildRuleList();
        SelectRule(Rules.Count - 1);
    }

    public void DuplicateRule(int sourceIndex)
    {
        if (Rules.Count >= MaxRules)
            return;
        // A negative result means the copy failed, and then nothing is rebuilt.
        int newIndex = FilterRuleOperations.DuplicateAfter(Rules, sourceIndex);
        if (newIndex < 0)
            return;
        RebuildRuleList();
        SelectRule(newIndex);
    }

    public void DeleteRule(int index)
    {
        if (index < 0 || index >= Rules.Count)
            return;
        Rules.RemoveAt(index);
        // Selects the rule that moved into the deleted slot, or the new last rule, e.g. deleting
        // index 2 of 3 selects 1; deleting the only rule clears the selection.
        int next = Rules.Count == 0 ? -1 : Mathf.Clamp(index, 0, Rules.Count - 1);
        RebuildRuleList();
        SelectRule(next);
    }

    public void ToggleRuleEnabled(int index, bool enabled)
    {
        if (index < 0 || index >= Rules.Count)
            return;
        // The changed rule is written back to the list so the change holds even if FilterRule is a
        // struct.
        var rule = Rules[index];
        rule.Enabled = enabled;
        Rules[index] = rule;
        RebuildRuleList();
        SelectRule(index);
    }

    public void OnRuleChanged(int index)
    {
        RebuildRuleList();
        SelectRule(index);
    }

    /// <summary>
    /// Only changes how the body looks and whether it takes input; it neither saves the option nor
    /// raises an event.
    /// </summary>
    public void SetMasterToggleWithoutNotify(bool enabled)
    {
        SetContentEnabled(enabled);
    }

    private List<FilterRule> Rules
    {
        get
        {
            var saveData = this.SendQuery(new HeroSaveQuery());
            var info = saveData.IdleOptionInfo;
            if (info.FilterRules == null)
            {
                // The new list is written back into the save so later reads return this same list,
                // which matters if IdleOptionInfo is a struct.
                info.FilterRules = new List<FilterRule>();
                saveData.IdleOptionInfo = info;
            }
            return info.FilterRules;
        }
    }

    private void SetContentEnabled(bool enabled)
    {
        var body = transform.Find("Body")?.GetComponent<CanvasGroup>();
        if (body != null)
        {
            // Off dims the body to 48% opacity and blocks clicks, so rules can't be edited while
            // filtering is off.
            body.alpha = enabled ? 1f : 0.48f;
            body.interactable = enabled;
            body.blocksRaycasts = enabled;
        }
    }

    private void RebuildRuleList()
    {
        // Without a bound layout there is nowhere to put items.
        if (_listContent == null)
            return;
        var rules = Rules;
        ClearRuntimeRuleItems();

        for (int i = 0; i < rules.Count; i++)
        {
            var item = CreateRuleListItem();
            if (item == null)
                continue;
            item.Initialize(this);
            // Bind receives the rule, its index in the saved list and whether it is selected.
            item.Bind(rules[i], i, i == _selectedIndex);
            _items.Add(item);
        }
        RefreshRuleCounter();
    }

    /// <summary>
    /// Finds Header, Body and Footer and the named parts under them, and returns false before
    /// setting up any state if a required part is missing.
    /// </summary>
    private bool TryBindPrefabLayout()
    {
        Transform header = transform.Find("Header");
        Transform body = transform.Find("Body");
        Transform footer = transform.Find("Footer");
        if (header == null || body == null || footer == null)
            return false;

        _listContent = body.Find("Sidebar/RuleViewport/Content") as RectTransform;
        _ruleItemTemplate = body.Find("Sidebar/RuleItemTemplate")?.GetComponent<FilterRuleListItem>();
        _countText = body.Find("Sidebar/ListHeader/Count")?.GetComponent<TextMeshProUGUI>();
        _emptyState = body.Find("Editor/EmptyState")?.gameObject;
        DetailPanel = body.Find("Editor/RuleDetailPanel")?.GetComponent<FilterRuleDetailPanel>();

        if (_listContent == null || _ruleItemTemplate == null || _countText == null || _emptyState == null ||
            DetailPanel == null)
            return false;

        // The template stays hidden and is only cloned; the detail panel and empty state start
        // with nothing selected until SelectRule runs.
        _ruleItemTemplate.gameObject.SetActive(false);
        DetailPanel.Initialize(this);
        DetailPanel.gameObject.SetActive(false);
        _emptyState.SetActive(true);
        ClearRuntimeRuleItems();

        Button addButton = body.Find("Sidebar/AddRule")?.GetComponent<Button>();
        if (addButton != null)
        {
            // A new click event drops listeners from the prefab or an earlier bind, so AddRule is
            // registered once even when a locale change binds again.
            addButton.onClick = new Button.ButtonClickedEvent();
            addButton.onClick.AddListener(AddRule);
            var addText = addButton.GetComponentInChildren<TextMeshProUGUI>(true);
            if (addText != null)
                addText.text = "+ " + L("GameInfoTable", "AddFilterRule", "Add Rule");
        }

        var title = header.Find("Title")?.GetComponent<TextMeshProUGUI>();
        if (title != null)
            title.text = L("GameInfoTable", "AdvancedFilter", "Advanced Filter");

        var listTitle = body.Find("Sidebar/ListHeader/Title")?.GetComponent<TextMeshProUGUI>();
        if (listTitle != null)
            listTitle.text = L("GameInfoTable", "FilterRules", "Rules");

        var emptyText = body.Find("Editor/EmptyState/Text")?.GetComponent<TextMeshProUGUI>();
        if (emptyText != null)
            emptyText.text = L("GameInfoTable", "FilterSelectRule", "Select a rule to edit.");

        var hint = footer.Find("Hint")?.GetComponent<TextMeshProUGUI>();
        if (hint != null)
            hint.text = L("GameInfoTable", "FilterRuleLogic", "Items matching any enabled rule will be picked up.");

        return true;
    }

    private FilterRuleListItem CreateRuleListItem()
    {
        if (_ruleItemTemplate != null)
        {
            var item = Instantiate(_ruleItemTemplate, _listContent);
            item.name = "RuleItem";
            item.gameObject.SetActive(true);
            return item;
        }
        Debug.LogError("Filter rule item template is missing. Please author RuleItemTemplate in prefab.", this);
        return null;
    }

    private void ClearRuntimeRuleItems()
    {
        _items.Clear();
        if (_listContent == null)
            return;
        // Goes backwards so indices stay valid; detaching takes the child out of the layout at
        // once, since Destroy only happens at the end of the frame.
        for (int i = _listContent.childCount - 1; i >= 0; i--)
        {
            Transform child = _listContent.GetChild(i);
            child.SetParent(null, false);
            // Outside play mode Destroy is not allowed, so DestroyImmediate is used.
            if (Application.isPlaying)
                Destroy(child.gameObject);
            else
                DestroyImmediate(child.gameObject);
        }
    }

    private void RefreshRuleCounter()
    {
        if (_countText == null)
            return;
        int max = Rules.Count;
        int enabled = FilterRuleOperations.CountEnabled(Rules);
        // Shows enabled rules over all rules, e.g. 2 enabled of 5 gives "2 / 5".
        _countText.text = enabled.ToString() + " / " + max.ToString();
    }

    private string L(string table, string key, string fallback)
    {
        string value = new LocalizedString(table, key).GetLocalizedString();
        // Uses the fallback when the lookup is empty, equals the key or is a missing-translation
        // message.
        if (string.IsNullOrEmpty(value) || value == key || value.StartsWith("No translation found"))
            return fallback;
        return value;
    }

    public void ApplyPanelImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _panelSprite, fallbackColor);
    }

    public void ApplySectionImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _sectionSprite, fallbackColor);
    }

    public void ApplyButtonImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _buttonSprite, fallbackColor);
    }

    public void ApplyFieldImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _fieldSprite, fallbackColor);
    }

    public void ApplyScrollbarTrackImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _scrollbarTrackSprite, fallbackColor);
    }

    public void ApplyScrollbarHandleImage(Image image, Color32 fallbackColor)
    {
        ApplySprite(image, _scrollbarHandleSprite, fallbackColor);
    }

    public Sprite ButtonSelectedSprite => _buttonSelectedSprite;

    private void ApplySprite(Image image, Sprite sprite, Color32 fallbackColor)
    {
        if (image == null)
            return;
        // The fallback color is always applied; a sprite replaces the image only when one was
        // found.
        image.color = fallbackColor;
        if (sprite == null)
            return;
        image.sprite = sprite;
        // Sprites with a nonzero border are drawn sliced so their nine-slice borders stretch;
        // other sprites are drawn simple.
        image.type = sprite.border.sqrMagnitude > 0f ? Image.Type.Sliced : Image.Type.Simple;
        image.preserveAspect = false;
    }

    private TMP_FontAsset ResolvePanelFont()
    {
        // Searches the parent, or the root if there is no parent, including inactive children.
        Transform searchRoot = transform.parent != null ? transform.parent : transform.root;
        if (searchRoot == null)
            return null;
        var texts = searchRoot.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            var font = texts[i].font;
            // Prefers a font whose name contains this substring, then any assigned font, and
            // otherwise returns null.
            if (font != null && font.name.Contains("Alimama"))
                return font;
        }
        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i].font != null)
                return texts[i].font;
        }
        return null;
    }

    private void ResolvePanelSprites()
    {
        Transform searchRoot = transform.parent != null ? transform.parent : transform.root;
        if (searchRoot == null)
            return;
        var images = searchRoot.GetComponentsInChildren<Image>(true);
        // Each sprite is found by exact name among images already in the hierarchy; a name with no
        // match stays null, and ApplySprite then uses only the fallback color.
        _panelSprite = FindSprite(images, "挂机框带底");
        _buttonSprite = FindSprite(images, "通用按钮2");
        _buttonSelectedSprite = FindSprite(images, "通用按钮1选中");
        _fieldSprite = FindSprite(images, "作战宠物框底");
        _sectionSprite = FindSprite(images, "打磨说明框");
        _scrollbarTrackSprite = FindSprite(images, "资源 44滚动条导线");
        _scrollbarHandleSprite = FindSprite(images, "资源 45滚动条按钮");
    }

    private Sprite FindSprite(Image[] images, string spriteName)
    {
        if (images == null || string.IsNullOrEmpty(spriteName))
            return null;
        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null && images[i].sprite != null && images[i].sprite.name == spriteName)
                return images[i].sprite;
        }
        return null;
    }
}
