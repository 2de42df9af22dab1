/*
 * Drives the idle-options panel that decides what happens to dropped items. Start reads the hero
 * save through a query, pads its filter arrays to the UI sizes, migrates old rules, then loads
 * every toggle and level field and wires their callbacks to write straight back into that save.
 * Whether the advanced filter panel, the old filter content and the button label show depends on
 * the item-filter unlock flag plus the save's ShowAdvancedFilter and ApplyFilterRules values.
 * LateUpdate then fits the item filter or battle section to the height of its active children and
 * shrinks the whole panel by the same amount, measured from defaults captured on first success.
 */
using QFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ItemFilterView : MonoBehaviour, IController
{
    public Toggle AutoPickItemToggle;
    public Toggle DecomposeFirstToggle;
    public Toggle SoldFirstToggle;
    public Toggle ApplyRuleToggle;
    /// <summary>
    /// Each toggle or field index maps to the same index of MaterialFilters, StoneTypeFilters or
    /// StoneLevelFilters in the save; EnsureIdleOptionFilters grows those arrays to these lengths
    /// before Start reads them.
    /// </summary>
    public Toggle[] MaterialToggles;
    public Toggle[] StoneTypeToggles;
    public TMP_InputField[] StoneLevels;
    /// <summary>
    /// These lists, together with StoneLevels, are dimmed to half alpha or made non-interactive by
    /// ModifyVisiable when auto-collect is off.
    /// </summary>
    public TextMeshProUGUI[] TextNeedToModifyVisiable;
    public Toggle[] TogglesNeedToModifyInteractable;
    public Button AddRuleBtn;
    public TextMeshProUGUI AddRuleText;

    public Image[] ImagesNeedToModifyInteractable;

    public GameObject ItemFilter;

    [Header("New Advanced Filter")]
    public Toggle AdvancedFilterToggle;
    public FilterPanelView AdvancedFilterPanel;
    public GameObject OldFilterContentRoot;
    /// <summary>
    /// Set only by SetupAdvancedFilterButton; while it is null, RefreshAdvancedFilterButton does
    /// nothing.
    /// </summary>
    Button _advancedFilterButton;
    TextMeshProUGUI _advancedFilterButtonText;
    RectTransform _idlePanelRect;
    RectTransform _itemFilterRect;
    RectTransform _battleRect;
    /// <summary>
    /// Sizes and anchored positions recorded once by CacheFilterLayout; every resize starts from
    /// these, so repeated layouts never compound.
    /// </summary>
    Vector2 _idlePanelDefaultSize;
    Vector2 _idlePanelDefaultPosition;
    Vector2 _itemFilterDefaultSize;
    Vector2 _itemFilterDefaultPosition;
    Vector2 _battleDefaultSize;
    Vector2 _battleDefaultPosition;
    bool _layoutCached;
    /// <summary>
    /// -1 matches no real mode, so the first unforced refresh still applies the mode 0 layout.
    /// </summary>
    int _layoutMode = -1;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void OnEnable()
    {
        // OnEnable can run before Start, so references and the button are resolved here too;
        // layout is only reapplied once defaults have been cached.
        EnsureAdvancedFilterReferences();
        SetupAdvancedFilterButton();
        if (_layoutCached)
        {
            RefreshAdaptivePanelLayout(true);
        }
    }

    void Start()
    {
        EnsureAdvancedFilterReferences();
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        // Must come before the loops below, which index the save arrays by UI position and would
        // run out of range if the stored arrays were shorter.
        EnsureIdleOptionFilters(heroSaveData);

        AutoPickItemToggle.SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.AutoCollectRewards);
        DecomposeFirstToggle.SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.ItemOperationType == ItemOperationType.DecomposeFirst);
        SoldFirstToggle.SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.ItemOperationType == ItemOperationType.SoldFirst);
        ApplyRuleToggle.SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.ApplyFilterRules);

        // The advanced panel always starts closed when the view starts, whatever the save held.
        heroSaveData.IdleOptionInfo.ShowAdvancedFilter = false;
        SetupAdvancedFilterButton();

        if (AdvancedFilterPanel != null)
        {
            AdvancedFilterPanel.Prewarm();
        }

        if (AdvancedFilterToggle != null)
        {
            AdvancedFilterToggle.SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.ShowAdvancedFilter);
            // A fresh event drops any listeners set in the inspector, so the toggle only calls
            // ToggleAdvancedFilter.
            AdvancedFilterToggle.onValueChanged = new Toggle.ToggleEvent();
            AdvancedFilterToggle.onValueChanged.AddListener(ToggleAdvancedFilter);
        }

        for (int i = 0; i < MaterialToggles.Length; i++)
        {
            // Copy of i so each lambda keeps its own index rather than the loop's final value.
            int toggleIdx = i;
            MaterialToggles[i].SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.MaterialFilters[i]);
            MaterialToggles[i].onValueChanged.AddListener(
                (isOn) => SetMaterialFilter(toggleIdx, isOn)
            );
        }

        for (int i = 0; i < StoneTypeToggles.Length; i++)
        {
            int toggleIdx = i;
            StoneTypeToggles[i].SetIsOnWithoutNotify(heroSaveData.IdleOptionInfo.StoneTypeFilters[i]);
            StoneTypeToggles[i].onValueChanged.AddListener(
                (isOn) => ModifyStoneFilter(toggleIdx, isOn)
            );
        }

        for (int i = 0; i < StoneLevels.Length; i++)
        {
            int toggleIdx = i;
            // Only onEndEdit is hooked, so setting the text here does not call
            // SetStoneFilterLevel.
            StoneLevels[i].text = heroSaveData.IdleOptionInfo.StoneLevelFilters[i].ToString();
            StoneLevels[i].onEndEdit.AddListener(
                (input) => SetStoneFilterLevel(toggleIdx, input)
            );
        }
        // Dims or enables controls from the saved auto-collect flag; RefreshFilterUIVisibility
        // then applies the unlock state and forces a layout pass.
        ModifyVisiable(heroSaveData.IdleOptionInfo.AutoCollectRewards);
        RefreshFilterUIVisibility(heroSaveData);
    }

    void LateUpdate()
    {
        RefreshAdaptivePanelLayout();
    }

    /// <summary>
    /// The advanced panel shows only when unlocked and ShowAdvancedFilter is set, the old content
    /// whenever unlocked; layout is forced because switching these objects changes the heights the
    /// adaptive layout measures.
    /// </summary>
    void RefreshFilterUIVisibility(HeroSaveData heroSaveData)
    {
        EnsureAdvancedFilterReferences();
        bool isItemFilterUnlocked = IsItemFilterUnlocked();
        bool applyFilter = heroSaveData.IdleOptionInfo.ApplyFilterRules;
        bool showAdvancedFilter = isItemFilterUnlocked && heroSaveData.IdleOptionInfo.ShowAdvancedFilter;

        if (AdvancedFilterPanel != null)
        {
            AdvancedFilterPanel.gameObject.SetActive(showAdvancedFilter);
            AdvancedFilterPanel.SetMasterToggleWithoutNotify(applyFilter);
        }

        if (OldFilterContentRoot != null)
        {
            OldFilterContentRoot.SetActive(isItemFilterUnlocked);
        }

        RefreshAdvancedFilterButton(showAdvancedFilter, applyFilter);
        RefreshAdaptivePanelLayout(true);
    }

    /// <summary>
    /// Reached from the toggle and, through OnAdvancedFilterButtonClicked, from the button. While
    /// locked the flag is forced false; opening the panel also turns ApplyFilterRules on, closing
    /// leaves it as it was.
    /// </summary>
    public void ToggleAdvancedFilter(bool show)
    {
        EnsureAdvancedFilterReferences();
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        if (!IsItemFilterUnlocked())
        {
            heroSaveData.IdleOptionInfo.ShowAdvancedFilter = false;
            RefreshFilterUIVisibility(heroSaveData);
            return;
        }

        heroSaveData.IdleOptionInfo.ShowAdvancedFilter = show;

        if (show)
        {
            heroSaveData.IdleOptionInfo.ApplyFilterRules = true;
        }

        RefreshFilterUIVisibility(heroSaveData);
        ModifyFilterRuleVisable(heroSaveData.IdleOptionInfo.ApplyFilterRules);
    }

    void SetupAdvancedFilterButton()
    {
        EnsureAdvancedFilterReferences();
        if (AddRuleBtn == null)
        {
            return;
        }

        // The identity check stops listeners being re-added when both OnEnable and Start call
        // this; RemoveAllListeners then leaves the click bound only to the advanced-filter
        // handler.
        if (_advancedFilterButton == AddRuleBtn)
        {
            return;
        }

        _advancedFilterButton = AddRuleBtn;
        _advancedFilterButton.onClick.RemoveAllListeners();
        _advancedFilterButton.onClick.AddListener(OnAdvancedFilterButtonClicked);
        // Prefers AddRuleText, otherwise the first TextMeshProUGUI below the button, inactive ones
        // included.
        _advancedFilterButtonText = AddRuleText != null
            ? AddRuleText
            : AddRuleBtn.GetComponentInChildren<TextMeshProUGUI>(true);
    }

    void OnAdvancedFilterButtonClicked()
    {
        EnsureAdvancedFilterReferences();
        // Reads the saved flag rather than the toggle, so a click flips whatever state is stored.
        var showAdvancedFilter = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ShowAdvancedFilter;
        ToggleAdvancedFilter(!showAdvancedFilter);
    }

    bool IsItemFilterUnlocked()
    {
        return this.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo.UnlockItemFilter;
    }

    /// <summary>
    /// Mode 0 restores defaults and, unless forced, is skipped once applied; modes 1 and 2
    /// recompute on every call because the active children can change. Example: item filter default
    /// height 400, children spanning 250.3 give a target of 251, and an idle panel of default
    /// height 1000 becomes 1000 − (400 − 251) = 851.
    /// </summary>
    void RefreshAdaptivePanelLayout(bool force = false)
    {
        CacheFilterLayout();
        if (!_layoutCached)
        {
            return;
        }

        int mode = GetAdaptiveLayoutMode();
        if (!force && _layoutMode == mode && mode == 0)
        {
            return;
        }

        if (mode == 0)
        {
            SetHeightKeepingTop(_itemFilterRect, _itemFilterDefaultPosition, _itemFilterDefaultSize, _itemFilterDefaultSize.y);
            SetHeightKeepingTop(_battleRect, _battleDefaultPosition, _battleDefaultSize, _battleDefaultSize.y);
            SetHeightKeepingBottom(_idlePanelRect, _idlePanelDefaultPosition, _idlePanelDefaultSize, _idlePanelDefaultSize.y);
            _layoutMode = mode;
            return;
        }

        // Both sections are reset first, so whichever one is not being shrunk returns to its
        // default height and the measurement starts from the default.
        SetHeightKeepingTop(_itemFilterRect, _itemFilterDefaultPosition, _itemFilterDefaultSize, _itemFilterDefaultSize.y);
        SetHeightKeepingTop(_battleRect, _battleDefaultPosition, _battleDefaultSize, _battleDefaultSize.y);

        RectTransform activeTop = mode == 1 ? _itemFilterRect : _battleRect;
        Vector2 activePosition = mode == 1 ? _itemFilterDefaultPosition : _battleDefaultPosition;
        Vector2 activeSize = mode == 1 ? _itemFilterDefaultSize : _battleDefaultSize;
        // Ceil avoids clipping a fractional height; Min lets the section shrink but never grow
        // past its default.
        float targetHeight = Mathf.Min(activeSize.y, Mathf.Ceil(GetActiveChildrenHeight(activeTop)));
        float panelHeight = Mathf.Max(0f, _idlePanelDefaultSize.y - (activeSize.y - targetHeight));
        SetHeightKeepingTop(activeTop, activePosition, activeSize, targetHeight);
        SetHeightKeepingBottom(_idlePanelRect, _idlePanelDefaultPosition, _idlePanelDefaultSize, panelHeight);

        _layoutMode = mode;
    }

    void CacheFilterLayout()
    {
        if (_layoutCached)
        {
            return;
        }

        _idlePanelRect = transform as RectTransform;
        if (ItemFilter != null)
        {
            _itemFilterRect = ItemFilter.GetComponent<RectTransform>();
        }

        // Battle must be a direct child of this object.
        var battleTransform = transform.Find("Battle");
        if (battleTransform != null)
        {
            _battleRect = battleTransform.GetComponent<RectTransform>();
        }

        // If any rect is missing, _layoutCached stays false and the lookup is retried on the next
        // call, which LateUpdate makes every frame.
        if (_idlePanelRect == null || _itemFilterRect == null || _battleRect == null)
        {
            return;
        }

        _idlePanelDefaultSize = _idlePanelRect.sizeDelta;
        _idlePanelDefaultPosition = _idlePanelRect.anchoredPosition;
        _itemFilterDefaultSize = _itemFilterRect.sizeDelta;
        _itemFilterDefaultPosition = _itemFilterRect.anchoredPosition;
        _battleDefaultSize = _battleRect.sizeDelta;
        _battleDefaultPosition = _battleRect.anchoredPosition;
        _layoutCached = true;
    }

    /// <summary>
    /// Mode 1: the item filter object is active but the feature is locked; mode 2: the battle
    /// section is active; otherwise 0. Mode 1 wins when both hold.
    /// </summary>
    int GetAdaptiveLayoutMode()
    {
        if (ItemFilter != null && ItemFilter.activeSelf && !IsItemFilterUnlocked())
        {
            return 1;
        }

        if (_battleRect != null && _battleRect.gameObject.activeSelf)
        {
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Takes the vertical extent of all four corners of every active direct RectTransform child;
    /// grandchildren are not visited. With no such child it returns the parent's own height, which
    /// after the reset is its default, so nothing shrinks.
    /// </summary>
    float GetActiveChildrenHeight(RectTransform parent)
    {
        bool hasBounds = false;
        float top = 0f;
        float bottom = 0f;
        Vector3[] corners = new Vector3[4];

        for (int i = 0; i < parent.childCount; i++)
        {
            RectTransform child = parent.GetChild(i) as RectTransform;
            if (child == null || !child.gameObject.activeSelf)
            {
                continue;
            }

            child.GetWorldCorners(corners);
            for (int cornerIndex = 0; cornerIndex < corners.Length; cornerIndex++)
            {
                // Converting into the parent's local space puts the result in the same units as
                // the parent's sizeDelta.
                float localY = parent.InverseTransformPoint(corners[cornerIndex]).y;
                if (!hasBounds)
                {
                    top = localY;
                    bottom = localY;
                    hasBounds = true;
                }
                else
                {
                    top = Mathf.Max(top, localY);
                    bottom = Mathf.Min(bottom, localY);
                }
            }
        }

        if (!hasBounds)
        {
            return parent.sizeDelta.y;
        }

        return top - bottom;
    }

    /// <summary>
    /// Keeps the top edge fixed by shifting the position by the lost height times (1 − pivot.y).
    /// Example: pivot 0.5, default y 100, height 400 → 300 gives y 150, and the top stays at 100 +
    /// 200 = 150 + 150 = 300.
    /// </summary>
    void SetHeightKeepingTop(RectTransform rect, Vector2 defaultPosition, Vector2 defaultSize, float height)
    {
        rect.sizeDelta = new Vector2(defaultSize.x, height);
        rect.anchoredPosition = new Vector2(
            defaultPosition.x,
            defaultPosition.y + (defaultSize.y - height) * (1f - rect.pivot.y));
    }

    /// <summary>
    /// Mirror of the above for the bottom edge. Example: pivot 0.5, default y 100, height 400 → 300
    /// gives y 50, and the bottom stays at 100 − 200 = 50 − 150 = −100.
    /// </summary>
    void SetHeightKeepingBottom(RectTransform rect, Vector2 defaultPosition, Vector2 defaultSize, float height)
    {
        rect.sizeDelta = new Vector2(defaultSize.x, height);
        rect.anchoredPosition = new Vector2(
            defaultPosition.x,
            defaultPosition.y - (defaultSize.y - height) * rect.pivot.y);
    }

    /// <summary>
    /// Fills only references left null in the inspector, by path under a direct child named
    /// ItemFilter; without that child every reference stays as assigned, and once all are set
    /// repeated calls change nothing.
    /// </summary>
    void EnsureAdvancedFilterReferences()
    {
        var itemFilterTransform = transform.Find("ItemFilter");
        if (itemFilterTransform == null)
        {
            return;
        }

        if (AdvancedFilterPanel == null)
        {
            var panelTransform = itemFilterTransform.Find("AdvancedFilterPanel");
            if (panelTransform != null)
            {
                AdvancedFilterPanel = panelTransform.GetComponent<FilterPanelView>();
            }
        }

        if (OldFilterContentRoot == null)
        {
            var contentTransform = itemFilterTransform.Find("GameObject");
            if (contentTransform != null)
            {
                OldFilterContentRoot = contentTransform.gameObject;
            }
        }

        if (AddRuleBtn == null)
        {
            var advancedButtonTransform = itemFilterTransform.Find("GameObject/Item/GameObject/AdvancedFilterButton");
            if (advancedButtonTransform != null)
            {
                AddRuleBtn = advancedButtonTransform.GetComponent<Button>();
            }
        }

        if (AddRuleText == null && AddRuleBtn != null)
        {
            AddRuleText = AddRuleBtn.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    /// <summary>
    /// Keeps the button clickable and picks its label from showAdvancedFilter; L returns the
    /// English fallback when the table has no usable entry.
    /// </summary>
    void RefreshAdvancedFilterButton(bool showAdvancedFilter, bool interactable)
    {
        if (_advancedFilterButton == null)
        {
            return;
        }

        _advancedFilterButton.interactable = true;
        if (_advancedFilterButtonText != null)
        {
            _advancedFilterButtonText.text = showAdvancedFilter
                ? L("GameInfoTable", "CloseAdvancedFilter", "Close Advanced")
                : L("GameInfoTable", "AdvancedFilter", "Advanced Filter");
        }
    }

    public void SetAutoCollect(bool autoCollect)
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.AutoCollectRewards = autoCollect;
        ModifyVisiable(heroSaveData.IdleOptionInfo.AutoCollectRewards);
    }

    /// <summary>
    /// DecomposeFirst and SoldFirst share one ItemOperationType, so choosing one replaces the
    /// other; switching either off stores None, whichever option was stored.
    /// </summary>
    public void DecomposeFirst(bool isDecomposeFirst)
    {

        this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemOperationType = isDecomposeFirst ?  ItemOperationType.DecomposeFirst : ItemOperationType.None;
    }

    public void SoldFirst(bool isSoldFirst)
    {

        this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ItemOperationType = isSoldFirst ? ItemOperationType.SoldFirst : ItemOperationType.None;
    }

    /// <summary>
    /// Also mirrors the value on the advanced panel's master toggle through its no-notify setter.
    /// </summary>
    public void ApplyFilterRule(bool isApply)
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        heroSaveData.IdleOptionInfo.ApplyFilterRules = isApply;
        ModifyFilterRuleVisable(isApply);
        if (AdvancedFilterPanel != null)
        {
            AdvancedFilterPanel.SetMasterToggleWithoutNotify(isApply);
        }
    }

    public void AddItemFilterRule()
    {
    }

    /// <summary>
    /// Example: "25" at index 0 becomes 20 and at index 1 becomes 3, while "0" becomes 1; the field
    /// is rewritten so it shows the clamped value that was stored.
    /// </summary>
    public void SetStoneFilterLevel(int stoneIdx, string level)
    {
        int maxLevel = stoneIdx == 1 ? 3 : 20; // 石板1-3，石碑1-20
        int levelValue = Mathf.Clamp(level.ToInt(), 1, maxLevel);
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        heroSaveData.IdleOptionInfo.StoneLevelFilters[stoneIdx] = levelValue;
        StoneLevels[stoneIdx].text = levelValue.ToString();
    }

    public void ModifyStoneFilter(int stoneIdx, bool isFilter)
    {
        this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.StoneTypeFilters[stoneIdx] = isFilter;
    }

    public void SetMaterialFilter(int materialIdx, bool isFilter)
    {
        this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.MaterialFilters[materialIdx] = isFilter;
    }

    /// <summary>
    /// Alpha 128 of 255 marks the controls as off; the button refresh then receives
    /// ApplyFilterRules only while visible, otherwise false.
    /// </summary>
    public void ModifyVisiable(bool isVisable)
    {
        for (int i = 0; i < TextNeedToModifyVisiable.Length; i++)
        {
            TextNeedToModifyVisiable[i].color = isVisable ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 128);
        }

        for (int i = 0; i < TogglesNeedToModifyInteractable.Length; i++)
        {
            TogglesNeedToModifyInteractable[i].interactable = isVisable;
        }

        for (int i = 0; i < StoneLevels.Length; i++)
        {
            StoneLevels[i].interactable = isVisable;
        }

        for (int i = 0; i < ImagesNeedToModifyInteractable.Length; i++)
        {
            ImagesNeedToModifyInteractable[i].color = isVisable ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 128);
        }

        ModifyFilterRuleVisable(isVisable ? this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.ApplyFilterRules : false);
    }

    public void ModifyFilterRuleVisable(bool isApply)
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        RefreshAdvancedFilterButton(heroSaveData.IdleOptionInfo.ShowAdvancedFilter, isApply);
    }

    /// <summary>
    /// Brings a loaded save to the shape this view needs before Start reads it: lists exist, filter
    /// arrays are long enough, and rules are in the newer format.
    /// </summary>
    void EnsureIdleOptionFilters(HeroSaveData heroSaveData)
    {
        IdleOptionInfo info = heroSaveData.IdleOptionInfo;
        if (info.ItemFilterRules == null)
        {
            info.ItemFilterRules = new System.Collections.Generic.List<ItemFilterRule>();
        }

        EnsureIntArray(ref info.StoneLevelFilters, StoneLevels.Length, 0);
        EnsureBoolArray(ref info.StoneTypeFilters, StoneTypeToggles.Length, true);
        EnsureBoolArray(ref info.MaterialFilters, MaterialToggles.Length, true);

        FilterManager filterManager = this.GetUtility<FilterManager>();
        if (info.FilterRules == null)
        {
            info.FilterRules = new System.Collections.Generic.List<FilterRule>();
        }
        if (info.ItemFilterRules != null)
        {
            // Old-format rules are converted only when no new-format rules exist yet, and the old
            // list is then emptied either way.
            if (info.FilterRules.Count == 0)
            {
                info.FilterRules.AddRange(
                    filterManager.MigrateFromOldFormat(
                        info.ItemFilterRules,
                        info.StoneLevelFilters,
                        info.StoneTypeFilters,
                        info.MaterialFilters));
            }
            info.ItemFilterRules.Clear();
        }

        // Walks backwards so RemoveAt does not shift entries still to be visited; rules whose item
        // type is not an advanced type are dropped, the rest are stored back normalized.
        for (int i = info.FilterRules.Count - 1; i >= 0; i--)
        {
            FilterRule rule = info.FilterRules[i];
            filterManager.NormalizeRule(ref rule);
            if (!filterManager.IsAdvancedRuleItemType(rule.ItemType))
            {
                info.FilterRules.RemoveAt(i);
            }
            else
            {
                info.FilterRules[i] = rule;
            }
        }
        // Writes the local back so the edits made through info land in the save data whether
        // IdleOptionInfo is a class or a struct.
        heroSaveData.IdleOptionInfo = info;
    }

    /// <summary>
    /// Grows but never shrinks: null becomes a new array filled with the default, a shorter array
    /// keeps its entries and gets a default-filled tail, e.g. [5,7] to length 4 with 0 gives
    /// [5,7,0,0], and an equal or longer array is left alone.
    /// </summary>
    void EnsureIntArray(ref int[] values, int length, int defaultValue)
    {
        if (values == null)
        {
            values = new int[length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = defaultValue;
            }

            return;
        }

        if (values.Length >= length)
        {
            return;
        }

        int oldLength = values.Length;
        Array.Resize(ref values, length);
        for (int i = oldLength; i < values.Length; i++)
        {
            values[i] = defaultValue;
        }
    }

    /// <summary>
    /// Same rule as EnsureIntArray, for bools; the type and material filters pass true as the
    /// default.
    /// </summary>
    void EnsureBoolArray(ref bool[] values, int length, bool defaultValue)
    {
        if (values == null)
        {
            values = new bool[length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = defaultValue;
            }

            return;
        }

        if (values.Length >= length)
        {
            return;
        }

        int oldLength = values.Length;
        Array.Resize(ref values, length);
        for (int i = oldLength; i < values.Length; i++)
        {
            values[i] = defaultValue;
        }
    }

    /// <summary>
    /// Looks up the key in the string table and falls back when the result is empty, equals the key
    /// itself, or starts with the "No translation found" text.
    /// </summary>
    string L(string table, string key, string fallback)
    {
        string localized = new LocalizedString(table, key).GetLocalizedString();
        if (!string.IsNullOrEmpty(localized) &&
            localized != key &&
            !localized.StartsWith("No translation found"))
        {
            return localized;
        }

        return fallback;
    }
}
