/*
 * Binds a prefab-authored UI that lets a rule filter on up to two item stats ("affixes"), and
 * keeps the choice in a two-slot id array: -1 hides a row, 0 shows it unselected, and a positive
 * value is a chosen stats id. Initialize copies the ids, binds the hierarchy once through
 * EnsureAffixFilterUI, shows the root only if FilterManager allows affix filtering for the item
 * type, and redraws the rows. Typing starts a per-slot coroutine that waits out IME composition
 * and then filters a per-item-type stat pool into clickable suggestion clones. The pool is built
 * lazily and cached per RuleItemType. Adding, removing or selecting a stat mutates the array and
 * pushes it to ParentDetailPanel, while _isUpdatingView suppresses suggestion work during
 * Initialize.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using QFramework;

public class AffixFilterSection : MonoBehaviour, IController
{
    /// <summary>
    /// Resolves this controller to the GameCore architecture, which GetUtility, GetModel and
    /// GetSystem calls below go through.
    /// </summary>
    public IArchitecture GetArchitecture() => Architecture<GameCore>.Interface;

    [Header("Config")]
    public FilterRuleDetailPanel ParentDetailPanel;
    public TMP_FontAsset FontAsset;

    [Header("Button Sprites")]
    public Sprite AddButtonSprite;
    public Sprite AddButtonPressedSprite;
    public Sprite DeleteButtonSprite;
    public Sprite DeleteButtonPressedSprite;

    // UI components
    private GameObject _affixFilterRoot;
    /// <summary>
    /// The per-slot lists below run in parallel: index i always refers to filter slot i, they are
    /// filled together by TryBindAffixFilterUI and cleared together by
    /// ResetAffixFilterUIReferences.
    /// </summary>
    private readonly List<TMP_InputField> _affixFilterInputs = new List<TMP_InputField>();
    private readonly List<Button> _affixRemoveButtons = new List<Button>();
    private readonly List<GameObject> _affixFilterRows = new List<GameObject>();
    private Button _addAffixFilterButton;
    private readonly List<GameObject> _affixSuggestionRoots = new List<GameObject>();
    /// <summary>
    /// Stats ids of the suggestion options currently shown for each slot, in the same order as the
    /// option buttons, so a click's suggestion index maps straight to an id.
    /// </summary>
    private readonly List<List<int>> _affixSuggestionIds = new List<List<int>>();
    private readonly List<RectTransform> _affixSuggestionContents = new List<RectTransform>();
    private readonly List<Button> _affixSuggestionOptionTemplates = new List<Button>();
    /// <summary>
    /// Pending debounce coroutine per slot, or null when none is running; used to stop the previous
    /// one before starting another.
    /// </summary>
    private readonly List<Coroutine> _affixSuggestionRefreshCoroutines = new List<Coroutine>();
    /// <summary>
    /// Must agree with the fixed length of _affixFilterIds and with the AffixFilter0/1 and
    /// Suggestions0/1 objects looked up by index.
    /// </summary>
    private const int MaxAffixFilterCount = 2;
    /// <summary>
    /// Slot states: -1 means the row is hidden, 0 means the row is shown with no stat chosen (set
    /// by AddAffixFilter), and any positive value is a stats id.
    /// </summary>
    private const int EmptyAffixFilterId = -1;
    private const float AffixInputWidth = 200f;
    /// <summary>
    /// Height of one wrapped text line in an option; a three-line label gives an option 3 × 26 = 78
    /// high.
    /// </summary>
    private const float SuggestionRowHeight = 26f;
    private const float SuggestionRowSpacing = 2f;
    /// <summary>
    /// Caps the visible list height; two options of 26 and 52 plus 2 spacing total 80 and fit,
    /// while 180 would be clamped to 140 and scroll.
    /// </summary>
    private const float SuggestionMaxHeight = 140f;
    /// <summary>
    /// Characters per line for locales that wrap by character; SuggestionLatinCharsPerLine is the
    /// word-wrap width used for en and de.
    /// </summary>
    private const int SuggestionCharsPerLine = 8;
    private const int SuggestionLatinCharsPerLine = 18;
    private const float SuggestionTextHorizontalPadding = 12f;

    // UI state
    private RuleItemType _currentItemType;

    // Data
    private int[] _affixFilterIds = new int[2] { EmptyAffixFilterId, EmptyAffixFilterId };
    /// <summary>
    /// Stat ids offered for the current item type, in first-seen order and reduced to one id per
    /// group key by BuildAffixDisplayTexts.
    /// </summary>
    private readonly List<int> _currentAffixPoolIds = new List<int>();
    private readonly Dictionary<int, string> _currentAffixDisplayTexts = new Dictionary<int, string>();
    private RuleItemType _currentAffixPoolItemType;
    /// <summary>
    /// Cleared when Initialize sees a different item type; EnsureAffixPoolBuilt rebuilds only when
    /// this is false or the pool belongs to another type.
    /// </summary>
    private bool _currentAffixPoolReady;
    /// <summary>
    /// One built pool per item type; entries are only added, so switching back to a type reuses its
    /// earlier result without scanning the item database again.
    /// </summary>
    private readonly Dictionary<RuleItemType, CachedAffixPool> _affixPoolCache = new Dictionary<RuleItemType, CachedAffixPool>();
    /// <summary>
    /// True only while Initialize runs, so RefreshAffixSuggestions ignores any request made during
    /// that time.
    /// </summary>
    private bool _isUpdatingView;

    /// <summary>
    /// Snapshot of a built pool; the constructor copies both collections because the live pool
    /// collections are cleared and refilled on later rebuilds.
    /// </summary>
    private class CachedAffixPool
    {
        public readonly List<int> Ids;
        public readonly Dictionary<int, string> DisplayTexts;

        public CachedAffixPool(List<int> ids, Dictionary<int, string> displayTexts)
        {
            Ids = new List<int>(ids);
            DisplayTexts = new Dictionary<int, string>(displayTexts);
        }
    }

    /// <summary>
    /// Hides open suggestion lists and restores each input to its saved selection so no half-typed
    /// text survives the disable.
    /// </summary>
    void OnDisable()
    {
        CloseAllSuggestions();
    }

    #region Public API

    /// <summary>
    /// Show or hide based on RuleItemType.
    /// </summary>
    public void Initialize(RuleItemType itemType, int[] affixFilterIds)
    {
        // Raised for the whole call and lowered on every return path below, so suggestion
        // refreshes triggered meanwhile are dropped.
        _isUpdatingView = true;

        // A new item type invalidates the live pool; a cached pool for that type, if any, is
        // reused on the next rebuild.
        if (_currentItemType != itemType)
        {
            _currentAffixPoolReady = false;
        }

        _currentItemType = itemType;
        if (affixFilterIds != null && affixFilterIds.Length > 0)
        {
            // Copies at most two entries into a fresh array: [5] becomes [5, -1] and [5, 7, 9]
            // becomes [5, 7]; null or empty input gives [-1, -1].
            _affixFilterIds = new int[2]
            {
                affixFilterIds.Length > 0 ? affixFilterIds[0] : EmptyAffixFilterId,
                affixFilterIds.Length > 1 ? affixFilterIds[1] : EmptyAffixFilterId
            };
        }
        else
        {
            _affixFilterIds = new int[2] { EmptyAffixFilterId, EmptyAffixFilterId };
        }

        // If binding fails, _affixFilterRoot stays null and the method stops with the flag
        // lowered.
        EnsureAffixFilterUI();
        if (_affixFilterRoot == null)
        {
            _isUpdatingView = false;
            return;
        }

        // Closes any open list before the root may be hidden, restoring inputs to their saved
        // text.
        CloseAllSuggestions();

        bool canFilterAffix = CanRuleItemTypeFilterAffix(itemType);
        if (_affixFilterRoot != null)
        {
            _affixFilterRoot.SetActive(canFilterAffix);
        }
        // Rows are only redrawn when the root is shown; otherwise the ids are kept but not
        // displayed.
        if (!canFilterAffix) { _isUpdatingView = false; return; }

        RefreshAffixFilterUI();
        _isUpdatingView = false;
    }

    /// <summary>
    /// Returns the live array, not a copy, so writes by the caller change this section's state.
    /// </summary>
    public int[] GetAffixFilterIds()
    {
        return _affixFilterIds;
    }

    /// <summary>
    /// Resets both slots in place and redraws, hiding both rows; unlike the user actions it does
    /// not notify the parent.
    /// </summary>
    public void Clear()
    {
        _affixFilterIds[0] = EmptyAffixFilterId;
        _affixFilterIds[1] = EmptyAffixFilterId;
        RefreshAffixFilterUI();
    }

    #endregion

    #region UI Building - Main Container

    /// <summary>
    /// Fast path when all per-slot lists are already filled; otherwise it tries a fresh bind and
    /// logs when the prefab lacks the expected objects.
    /// </summary>
    private void EnsureAffixFilterUI()
    {
        if (_affixFilterRoot != null
            && _affixFilterInputs.Count == MaxAffixFilterCount
            && _affixFilterRows.Count == MaxAffixFilterCount
            && _affixSuggestionRoots.Count == MaxAffixFilterCount)
        {
            return;
        }

        if (!TryBindAffixFilterUI())
        {
            Debug.LogError("Affix filter prefab layout is missing. Please author AffixFilterRoot and Suggestions in prefab.", this);
        }
    }

    /// <summary>
    /// Binding is all-or-nothing: if any required object or component for either slot or the add
    /// button is missing, every reference is reset and false is returned.
    /// </summary>
    private bool TryBindAffixFilterUI()
    {
        Transform filterRoot = transform.Find("AffixFilterRoot");
        if (filterRoot == null)
        {
            return false;
        }

        // Clears earlier references first so a re-bind does not append duplicate entries to the
        // per-slot lists.
        ResetAffixFilterUIReferences();
        _affixFilterRoot = filterRoot.gameObject;

        for (int filterIdx = 0; filterIdx < MaxAffixFilterCount; filterIdx++)
        {
            Transform filterTransform = filterRoot.Find("AffixFilter" + filterIdx);
            TMP_InputField input = filterTransform != null ? filterTransform.Find("AffixInput")?.GetComponent<TMP_InputField>() : null;
            Button removeButton = filterTransform != null ? filterTransform.Find("RemoveButton")?.GetComponent<Button>() : null;

            // Suggestion panels are looked up under this component's transform, not under
            // AffixFilterRoot, using the same slot index suffix.
            Transform suggestionRoot = transform.Find("Suggestions" + filterIdx);
            RectTransform suggestionContent = suggestionRoot != null
                ? suggestionRoot.Find("ScrollView/Viewport/Content") as RectTransform
                : null;
            ScrollRect suggestionScrollRect = suggestionRoot != null ? suggestionRoot.Find("ScrollView")?.GetComponent<ScrollRect>() : null;
            Scrollbar suggestionScrollbar = suggestionRoot != null ? suggestionRoot.Find("ScrollView/Scrollbar")?.GetComponent<Scrollbar>() : null;
            Button suggestionOptionTemplate = suggestionContent != null
                ? suggestionContent.Find("SuggestionOptionTemplate")?.GetComponent<Button>()
                : null;

            if (filterTransform == null
                || input == null
                || removeButton == null
                || suggestionRoot == null
                || suggestionContent == null
                || suggestionOptionTemplate == null
                || suggestionScrollRect == null
                || suggestionScrollbar == null)
            {
                ResetAffixFilterUIReferences();
                return false;
            }

            ConfigureAffixRow(filterTransform.gameObject);
            // The template stays hidden as the source for clones; RefreshAffixSuggestions keeps it
            // when clearing options by matching its name.
            suggestionOptionTemplate.gameObject.SetActive(false);

            // Copies the loop variable so each lambda below keeps its own slot index.
            int localIdx = filterIdx;

            TextMeshProUGUI placeHolderText = input.placeholder as TextMeshProUGUI;
            if (placeHolderText != null)
            {
                placeHolderText.text = L("GameInfoTable", "SelectStats", "Select Stat");
            }

            ConfigureAffixInput(input);
            // Replacing the event objects drops any listeners set in the prefab or by an earlier
            // bind, so each slot has exactly one handler of each kind.
            input.onValueChanged = new TMP_InputField.OnChangeEvent();
            // Every text change restarts that slot's debounce coroutine rather than filtering
            // immediately.
            input.onValueChanged.AddListener((string text) => ScheduleAffixSuggestionRefresh(localIdx));
            input.onEndEdit = new TMP_InputField.SubmitEvent();
            // Leaving the field defers the close decision by a frame so a click on a suggestion
            // can still select it.
            input.onEndEdit.AddListener((string text) => ValidateAffixInput(localIdx));

            _affixFilterInputs.Add(input);
            // Reserves the slot's coroutine handle so the list stays index-aligned with the
            // inputs.
            _affixSuggestionRefreshCoroutines.Add(null);

            ConfigureRemoveButton(removeButton);
            removeButton.onClick = new Button.ButtonClickedEvent();
            removeButton.onClick.AddListener(() => RemoveAffixFilter(localIdx));
            _affixRemoveButtons.Add(removeButton);

            ConfigureSuggestionScrollRect(suggestionScrollRect, suggestionScrollbar, suggestionContent);

            _affixFilterRows.Add(filterTransform.gameObject);
            _affixSuggestionRoots.Add(suggestionRoot.gameObject);
            _affixSuggestionIds.Add(new List<int>());
            _affixSuggestionContents.Add(suggestionContent);
            _affixSuggestionOptionTemplates.Add(suggestionOptionTemplate);
        }

        _addAffixFilterButton = filterRoot.Find("AddAffixFilterButton")?.GetComponent<Button>();
        if (_addAffixFilterButton == null)
        {
            ResetAffixFilterUIReferences();
            return false;
        }

        _addAffixFilterButton.onClick = new Button.ButtonClickedEvent();
        _addAffixFilterButton.onClick.AddListener(AddAffixFilter);
        ConfigureAddButton(_addAffixFilterButton);

        // Kept hidden until Initialize decides whether the current item type supports affix
        // filtering.
        _affixFilterRoot.SetActive(false);
        return true;
    }

    private void ConfigureAffixRow(GameObject row)
    {
    }

    /// <summary>
    /// Vertical-only, clamped scrolling with an auto-hiding scrollbar; a missing handle is found
    /// under SlidingArea/Handle and its Image becomes the target graphic.
    /// </summary>
    private void ConfigureSuggestionScrollRect(ScrollRect scrollRect, Scrollbar scrollbar, RectTransform content)
    {
        if (scrollRect == null || scrollbar == null)
        {
            return;
        }

        scrollRect.content = content;
        scrollRect.horizontal = false;
        scrollRect.vertical = true;
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        scrollRect.scrollSensitivity = 18f;
        scrollRect.verticalScrollbar = scrollbar;
        scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

        // BottomToTop makes a vertical normalized position of 1 the top, which
        // RefreshAffixSuggestions relies on when it resets the scroll.
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        if (scrollbar.handleRect == null)
        {
            scrollbar.handleRect = scrollbar.transform.Find("SlidingArea/Handle") as RectTransform;
        }
        if (scrollbar.targetGraphic == null && scrollbar.handleRect != null)
        {
            scrollbar.targetGraphic = scrollbar.handleRect.GetComponent<Image>();
        }
    }

    /// <summary>
    /// Uses the input's own Image, when present, as the graphic that receives selection colour
    /// transitions.
    /// </summary>
    private void ConfigureAffixInput(TMP_InputField input)
    {
        if (input == null)
        {
            return;
        }

        Image image = input.GetComponent<Image>();
        if (image != null)
        {
            input.targetGraphic = image;
        }
    }

    /// <summary>
    /// Turns the remove button into an icon-only sprite-swap button; ConfigureAddButton below does
    /// the same with the add sprites.
    /// </summary>
    private void ConfigureRemoveButton(Button button)
    {
        if (button == null)
        {
            return;
        }

        // Prefers the button's target graphic when it is an Image, otherwise the Image on the same
        // object.
        Image image = button.targetGraphic as Image ?? button.GetComponent<Image>();
        if (image != null)
        {
            image.color = Color.white;
            image.sprite = DeleteButtonSprite;
            image.preserveAspect = true;
            image.type = Image.Type.Simple;
        }

        button.transition = Selectable.Transition.SpriteSwap;
        SpriteState spriteState = button.spriteState;
        spriteState.pressedSprite = DeleteButtonPressedSprite;
        button.spriteState = spriteState;

        // The text label is hidden because the sprite alone represents the button.
        TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null)
        {
            label.gameObject.SetActive(false);
        }
    }

    private void ConfigureAddButton(Button button)
    {
        if (button == null)
        {
            return;
        }

        Image image = button.targetGraphic as Image ?? button.GetComponent<Image>();
        if (image != null)
        {
            image.color = Color.white;
            image.sprite = AddButtonSprite;
            image.preserveAspect = true;
            image.type = Image.Type.Simple;
        }

        button.transition = Selectable.Transition.SpriteSwap;
        SpriteState spriteState = button.spriteState;
        spriteState.pressedSprite = AddButtonPressedSprite;
        button.spriteState = spriteState;

        TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null)
        {
            label.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Affix Management

    /// <summary>
    /// Opens the first hidden slot by setting it to 0, so its row appears with an empty input: [7,
    /// -1] becomes [7, 0]; with both slots in use nothing happens.
    /// </summary>
    private void AddAffixFilter()
    {
        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            if (_affixFilterIds[i] == EmptyAffixFilterId)
            {
                _affixFilterIds[i] = 0;
                RefreshAffixFilterUI();
                NotifyParent();
                return;
            }
        }
    }

    /// <summary>
    /// Hides only the given slot, so slot 1 can stay while slot 0 is removed: [7, 9] becomes [-1,
    /// 9].
    /// </summary>
    private void RemoveAffixFilter(int filterIdx)
    {
        _affixFilterIds[filterIdx] = EmptyAffixFilterId;
        RefreshAffixFilterUI();
        NotifyParent();
    }

    /// <summary>
    /// Redraws both rows from _affixFilterIds: hidden for -1, empty text for 0, the stat's display
    /// name for a positive id; every suggestion panel is hidden.
    /// </summary>
    private void RefreshAffixFilterUI()
    {
        EnsureAffixFilterUI();
        if (_affixFilterRoot == null
            || _affixFilterRows.Count < MaxAffixFilterCount
            || _affixSuggestionRoots.Count < MaxAffixFilterCount) { return; }

        // Closes open lists first so typed text is replaced by the saved selection before rows are
        // redrawn.
        CloseAllSuggestions();

        int active = 0;
        for (int i = 0; i < MaxAffixFilterCount; i++)
        {
            bool hasValue = _affixFilterIds[i] != EmptyAffixFilterId;
            _affixFilterRows[i].SetActive(hasValue);
            _affixSuggestionRoots[i].SetActive(false);

            if (hasValue)
            {
                active++;
                int statsId = _affixFilterIds[i];
                // SetTextWithoutNotify avoids triggering a suggestion refresh; the name falls back
                // to a direct lookup when the pool has not been built yet.
                _affixFilterInputs[i].SetTextWithoutNotify(statsId > 0 ? GetAffixDisplayText(statsId) : "");
            }
        }

        // The add button shows while fewer than two rows are open; with [7, 0] both count as
        // active and it is hidden.
        _addAffixFilterButton.gameObject.SetActive(active < MaxAffixFilterCount);
    }

    /// <summary>
    /// Fills the live pool for an item type: from the cache if present, else from the egg config
    /// alone for Egg, else by scanning equipment in the item database, then dedupes by group and
    /// caches the result.
    /// </summary>
    private void RebuildAffixPool(RuleItemType itemType)
    {
        if (_affixPoolCache.TryGetValue(itemType, out CachedAffixPool cachedPool))
        {
            // Copies out of the cache rather than aliasing it, because later rebuilds clear and
            // refill the live collections.
            _currentAffixPoolIds.Clear();
            _currentAffixDisplayTexts.Clear();
            _currentAffixPoolIds.AddRange(cachedPool.Ids);
            foreach (var displayText in cachedPool.DisplayTexts)
            {
                _currentAffixDisplayTexts[displayText.Key] = displayText.Value;
            }
            _currentAffixPoolItemType = itemType;
            _currentAffixPoolReady = true;
            return;
        }

        _currentAffixPoolIds.Clear();
        _currentAffixDisplayTexts.Clear();

        // A category mask is a combined RuleItemType whose bits select several equipment kinds at
        // once.
        bool isCategoryMask = this.GetUtility<FilterManager>().IsCategoryMask(itemType);

        if (itemType == RuleItemType.Egg)
        {
            AddEggAffixPool();
            BuildAffixDisplayTexts();
            _affixPoolCache[itemType] = new CachedAffixPool(_currentAffixPoolIds, _currentAffixDisplayTexts);
            _currentAffixPoolItemType = itemType;
            _currentAffixPoolReady = true;
            return;
        }

        EquipmentType targetEquipmentType = GetEquipmentTypeDirect(itemType);
        // A single type with no equipment mapping ends with an empty pool marked ready, so it
        // shows no suggestions and is not added to the cache.
        if (!isCategoryMask && targetEquipmentType == EquipmentType.EquipmentTypeMax)
        {
            _currentAffixPoolItemType = itemType;
            _currentAffixPoolReady = true;
            return;
        }

        List<ItemConfigSO> items = this.GetModel<GameDBModel>().ItemDB.Items;
        for (int j = 0; j < items.Count; j++)
        {
            ItemConfigSO itemConfig = items[j];
            // Only EquipmentConfigSO entries whose item type is Equipment contribute stats.
            if (itemConfig is EquipmentConfigSO equipmentConfig2 && equipmentConfig2.Type == ItemType.Equipment)
            {
                if (isCategoryMask)
                {
                    // For a mask, each equipment's rule type must share a bit with the mask;
                    // cloaks are skipped even when the mask includes them.
                    RuleItemType equipRuleType = FilterManager.GetRuleItemTypeFromEquipmentType(equipmentConfig2.EquipmentType);
                    if (equipRuleType == RuleItemType.Cloak)
                        continue;
                    if ((itemType & equipRuleType) == RuleItemType.None)
                        continue;
                }
                else if (itemType == RuleItemType.Potion)
                {
                    // Potion is handled here because the direct mapping yields only BloodPotion,
                    // while the pool must also cover magic potions.
                    if (equipmentConfig2.EquipmentType != EquipmentType.BloodPotion
                        && equipmentConfig2.EquipmentType != EquipmentType.MagicPotion)
                        continue;
                }
                else if (!IsAffixPoolConfigForEquipmentType(equipmentConfig2, targetEquipmentType))
                {
                    continue;
                }

                // Primary, prefix and suffix stats all join the pool; AddAffixId drops
                // non-positive ids and duplicates.
                AddAffixId(equipmentConfig2.PrimaryStatsID);
                AddAffixIds(equipmentConfig2.PrefixStatsModifierID);
                AddAffixIds(equipmentConfig2.SuffixStatsModifierID);
            }
        }

        // A mask including the Egg bit also gets the egg's prefix and suffix stats.
        if (isCategoryMask && (itemType & RuleItemType.Egg) != RuleItemType.None)
        {
            AddEggAffixPool();
        }

        BuildAffixDisplayTexts();
        _affixPoolCache[itemType] = new CachedAffixPool(_currentAffixPoolIds, _currentAffixDisplayTexts);
        _currentAffixPoolItemType = itemType;
        _currentAffixPoolReady = true;
    }

    /// <summary>
    /// Rebuilds only when the pool is not ready or belongs to another item type than the one set by
    /// Initialize.
    /// </summary>
    private void EnsureAffixPoolBuilt()
    {
        if (_currentAffixPoolReady && _currentAffixPoolItemType == _currentItemType)
            return;

        RebuildAffixPool(_currentItemType);
    }

    /// <summary>
    /// Adds the egg item's prefix and suffix stat ids, without a primary stat; does nothing if the
    /// egg config is not found.
    /// </summary>
    private void AddEggAffixPool()
    {
        ItemConfigSO eggConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(ItemDB.Egg);
        if (eggConfig == null)
        {
            return;
        }

        AddAffixIds(eggConfig.PrefixStatsModifierID);
        AddAffixIds(eggConfig.SuffixStatsModifierID);
    }

    /// <summary>
    /// A legendary with a base id of 0 or more is matched by its base item's equipment type;
    /// example: a legendary whose base config is a sword counts for Weapon_Sword whatever its own
    /// type is.
    /// </summary>
    private bool IsAffixPoolConfigForEquipmentType(EquipmentConfigSO equipmentConfig, EquipmentType equipmentType)
    {
        if (!equipmentConfig.IsLegendary)
        {
            return equipmentConfig.EquipmentType == equipmentType;
        }

        if (equipmentConfig.BaseEquipmentId >= 0)
        {
            EquipmentConfigSO baseConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(equipmentConfig.BaseEquipmentId) as EquipmentConfigSO;
            return baseConfig != null && baseConfig.EquipmentType == equipmentType;
        }

        return equipmentConfig.EquipmentType == equipmentType;
    }

    private void AddAffixIds(List<int> statsIds)
    {
        if (statsIds == null) return;

        for (int i = 0; i < statsIds.Count; i++)
        {
            AddAffixId(statsIds[i]);
        }
    }

    /// <summary>
    /// Keeps insertion order and uniqueness with a linear Contains check; ids of 0 or less are
    /// ignored.
    /// </summary>
    private void AddAffixId(int statsId)
    {
        if (statsId <= 0) return;
        if (!_currentAffixPoolIds.Contains(statsId))
        {
            _currentAffixPoolIds.Add(statsId);
        }
    }

    /// <summary>
    /// Uses the pool's precomputed name when present, otherwise resolves the name directly.
    /// </summary>
    private string GetAffixDisplayText(int statsId)
    {
        if (_currentAffixDisplayTexts.TryGetValue(statsId, out string displayText))
            return displayText;

        return GetAffixBaseDisplayText(statsId);
    }

    /// <summary>
    /// Keeps only the first id of each group key; with ids 10, 11, 12 where 10 and 12 share a key,
    /// the pool becomes 10, 11. An empty key falls back to "ID:" plus the id, making that id its
    /// own group.
    /// </summary>
    private void BuildAffixDisplayTexts()
    {
        List<int> displayIds = new List<int>();
        HashSet<string> seenGroups = new HashSet<string>();

        for (int i = 0; i < _currentAffixPoolIds.Count; i++)
        {
            int statsId = _currentAffixPoolIds[i];
            string groupKey = GetAffixGroupKey(statsId);
            if (string.IsNullOrEmpty(groupKey))
            {
                groupKey = "ID:" + statsId;
            }

            if (!seenGroups.Add(groupKey))
            {
                continue;
            }

            string displayText = GetAffixBaseDisplayText(statsId);
            displayIds.Add(statsId);
            // The stored name may be empty; RefreshAffixSuggestions skips ids whose label is
            // empty.
            _currentAffixDisplayTexts[statsId] = displayText;
        }

        // The pool is replaced in place with the reduced list so its order follows the first
        // occurrence of each group.
        _currentAffixPoolIds.Clear();
        _currentAffixPoolIds.AddRange(displayIds);
    }

    /// <summary>
    /// Non-positive ids get an empty key, which BuildAffixDisplayTexts turns into a per-id key.
    /// </summary>
    private string GetAffixGroupKey(int statsId)
    {
        if (statsId <= 0) return "";

        StatsModifierConfigSO stats = this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(statsId);
        return FilterManager.BuildAffixGroupKey(stats);
    }

    /// <summary>
    /// Tries four AttributeTable keys in order: the modifier name plus "_Name", the bare name, the
    /// special effect name, then the first attribute type; returns the first real translation, or
    /// "" when none is found.
    /// </summary>
    private string GetAffixBaseDisplayText(int statsId)
    {
        if (statsId <= 0) return "";

        StatsModifierConfigSO stats = this.GetSystem<ItemManageSystem>().GetStatsModifierConfig(statsId);
        if (stats == null)
        {
            return "";
        }

        string localizedKey = stats.StatsModifierName + "_Name";
        string localized = new LocalizedString("AttributeTable", localizedKey).GetLocalizedString();
        // A lookup counts only when it is non-empty, differs from its key and does not start with
        // "No translation found", which is how missing entries come back.
        if (!string.IsNullOrEmpty(localized) && localized != localizedKey && !localized.StartsWith("No translation found"))
        {
            return localized;
        }

        string nameLocalized = new LocalizedString("AttributeTable", stats.StatsModifierName).GetLocalizedString();
        if (!string.IsNullOrEmpty(nameLocalized) && nameLocalized != stats.StatsModifierName && !nameLocalized.StartsWith("No translation found"))
        {
            return nameLocalized;
        }

        if (stats.SpecialEffect != SpecialEffectType.None)
        {
            string specialKey = stats.SpecialEffect.ToString();
            string specialLocalized = new LocalizedString("AttributeTable", specialKey).GetLocalizedString();
            if (!string.IsNullOrEmpty(specialLocalized) && specialLocalized != specialKey && !specialLocalized.StartsWith("No translation found"))
            {
                return specialLocalized;
            }
        }

        if (stats.statsModifierConfig != null && stats.statsModifierConfig.Count > 0)
        {
            string attributeKey = stats.statsModifierConfig[0].AttributeType.ToString();
            string attributeLocalized = new LocalizedString("AttributeTable", attributeKey).GetLocalizedString();
            if (!string.IsNullOrEmpty(attributeLocalized) && attributeLocalized != attributeKey && !attributeLocalized.StartsWith("No translation found"))
            {
                return attributeLocalized;
            }
        }

        return "";
    }

    /// <summary>
    /// Stops any pending refresh for the slot and starts a new one; out-of-range slots and inactive
    /// objects are ignored because coroutines cannot start on inactive objects.
    /// </summary>
    private void ScheduleAffixSuggestionRefresh(int filterIdx)
    {
        if (filterIdx < 0 || filterIdx >= _affixSuggestionRefreshCoroutines.Count)
        {
            return;
        }

        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (_affixSuggestionRefreshCoroutines[filterIdx] != null)
        {
            StopCoroutine(_affixSuggestionRefreshCoroutines[filterIdx]);
        }

        _affixSuggestionRefreshCoroutines[filterIdx] = StartCoroutine(RefreshAffixSuggestionsAfterComposition(filterIdx));
    }

    /// <summary>
    /// Waits one frame and then until IME composition ends, so filtering runs on committed text
    /// rather than a partial composition.
    /// </summary>
    private IEnumerator RefreshAffixSuggestionsAfterComposition(int filterIdx)
    {
        yield return null;

        while (!string.IsNullOrEmpty(Input.compositionString))
        {
            yield return null;
        }

        // Cleared before refreshing so a later keystroke does not stop a finished coroutine.
        _affixSuggestionRefreshCoroutines[filterIdx] = null;

        if (filterIdx < _affixFilterInputs.Count && _affixFilterInputs[filterIdx] != null)
        {
            // Reads the input's current text, not the text present when the refresh was scheduled.
            RefreshAffixSuggestions(filterIdx, _affixFilterInputs[filterIdx].text);
        }
    }

    /// <summary>
    /// Rebuilds one slot's suggestion list: closes the other slot, destroys old clones, filters the
    /// pool by substring, creates options and sizes and places the panel.
    /// </summary>
    private void RefreshAffixSuggestions(int filterIdx, string text)
    {
        if (_isUpdatingView || filterIdx >= _affixSuggestionRoots.Count) { return; }

        EnsureAffixPoolBuilt();
        RectTransform suggestionRoot = _affixSuggestionRoots[filterIdx].GetComponent<RectTransform>();
        Transform contentTransform = _affixSuggestionContents[filterIdx];

        for (int i = 0; i < _affixSuggestionRoots.Count; i++)
        {
            if (i != filterIdx)
            {
                // Other slots are closed with their text restored, so only one list is open at a
                // time.
                CloseSuggestion(i, true);
            }
        }

        // Walks backwards over the children and destroys every clone, keeping the template by its
        // name.
        for (int i = contentTransform.childCount - 1; i >= 0; i--)
        {
            if (contentTransform.GetChild(i).name != "SuggestionOptionTemplate")
            {
                Destroy(contentTransform.GetChild(i).gameObject);
            }
        }
        _affixSuggestionIds[filterIdx].Clear();

        // Empty or whitespace-only text hides the list instead of listing every stat.
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()))
        {
            suggestionRoot.gameObject.SetActive(false);
            return;
        }

        // Case-insensitive substring match on the untrimmed text: "att" matches "Attack Speed",
        // but " att" with a leading space does not.
        string keyword = text.ToLowerInvariant();
        int matchCount = 0;
        float optionsHeight = 0f;
        for (int i = 0; i < _currentAffixPoolIds.Count; i++)
        {
            int statsId = _currentAffixPoolIds[i];
            string label = GetAffixDisplayText(statsId);
            if (string.IsNullOrEmpty(label) || !label.ToLowerInvariant().Contains(keyword))
            {
                continue;
            }

            // The index is taken before matchCount grows and only successful options are counted,
            // so it stays aligned with _affixSuggestionIds for this slot.
            int suggestionIdx = matchCount;
            float optionHeight;
            Button option = CreateSuggestionOption(filterIdx, label, contentTransform, out optionHeight);
            if (option == null)
            {
                continue;
            }

            option.onClick = new Button.ButtonClickedEvent();
            option.onClick.AddListener(() => SelectAffixSuggestion(filterIdx, suggestionIdx));

            _affixSuggestionIds[filterIdx].Add(statsId);
            // Spacing is added only between options: heights 26 and 52 give 26 + 2 + 52 = 80.
            if (matchCount > 0)
            {
                optionsHeight += SuggestionRowSpacing;
            }
            optionsHeight += optionHeight;
            matchCount++;
        }

        if (matchCount > 0)
        {
            if (filterIdx < _affixFilterInputs.Count && _affixFilterInputs[filterIdx] != null)
            {
                RectTransform inputRect = _affixFilterInputs[filterIdx].GetComponent<RectTransform>();
                Vector3[] inputCorners = new Vector3[4];
                inputRect.GetWorldCorners(inputCorners);
                // Slot 1 opens upward from the input's top-left corner with a bottom pivot; slot 0
                // opens downward from its bottom-left corner with a top pivot, each with a 2-unit
                // gap.
                Vector3 anchorCorner = filterIdx == 1 ? inputCorners[1] : inputCorners[0];
                Vector2 localPoint;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, anchorCorner, null, out localPoint);

                suggestionRoot.pivot = filterIdx == 1 ? new Vector2(0f, 0f) : new Vector2(0f, 1f);
                suggestionRoot.anchoredPosition = filterIdx == 1
                    ? new Vector2(localPoint.x, localPoint.y + 2f)
                    : new Vector2(localPoint.x, localPoint.y - 2f);
            }

            // The panel is capped at the maximum height while the content keeps the full height so
            // the extra rows scroll.
            float suggestionHeight = Mathf.Min(optionsHeight, SuggestionMaxHeight);

            RectTransform contentRect = contentTransform as RectTransform;
            if (contentRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
                // The explicit height is set after the forced layout pass so the computed total
                // wins.
                contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, optionsHeight);
            }

            ScrollRect scrollRect = suggestionRoot.Find("ScrollView")?.GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.scrollSensitivity = 18f;
                // Resets to the top, since the scrollbar runs bottom to top.
                scrollRect.verticalNormalizedPosition = 1f;
                // The scrollbar stays visible only when content overflows, for example 180 over
                // the 140 cap.
                scrollRect.verticalScrollbarVisibility = optionsHeight > SuggestionMaxHeight
                    ? ScrollRect.ScrollbarVisibility.Permanent
                    : ScrollRect.ScrollbarVisibility.AutoHide;
            }

            // Panel height is the capped list height plus 2; its width matches the input width
            // constant.
            suggestionRoot.sizeDelta = new Vector2(AffixInputWidth, suggestionHeight + 2f);
            suggestionRoot.gameObject.SetActive(true);
        }
        else
        {
            suggestionRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clones the slot's template, wraps the label and sets the option height to 26 per line;
    /// returns null and logs when the template is missing, and the caller then skips that match.
    /// </summary>
    private Button CreateSuggestionOption(int filterIdx, string label, Transform parent, out float optionHeight)
    {
        optionHeight = SuggestionRowHeight;
        Button optionButton = null;
        if (filterIdx >= 0
            && filterIdx < _affixSuggestionOptionTemplates.Count
            && _affixSuggestionOptionTemplates[filterIdx] != null)
        {
            optionButton = Instantiate(_affixSuggestionOptionTemplates[filterIdx], parent);
            optionButton.name = "SuggestionOption";
            optionButton.gameObject.SetActive(true);

            TextMeshProUGUI text = optionButton.GetComponentInChildren<TextMeshProUGUI>(true);
            if (text != null)
            {
                int lineCount;
                text.text = WrapSuggestionLabel(label, out lineCount);
                // Line breaks are already inserted by WrapSuggestionLabel, so automatic wrapping
                // is turned off and overflow is cut.
                text.enableWordWrapping = false;
                text.overflowMode = TextOverflowModes.Truncate;
                optionHeight = SuggestionRowHeight * Mathf.Max(1, lineCount);
                FitSuggestionOption(optionButton, text, optionHeight);
            }
        }

        if (optionButton == null)
        {
            Debug.LogError("SuggestionOptionTemplate is missing. Please author it in prefab.", this);
        }

        return optionButton;
    }

    /// <summary>
    /// Word wrapping at 18 characters is used for English and German locales, character wrapping at
    /// 8 for all others.
    /// </summary>
    private string WrapSuggestionLabel(string label, out int lineCount)
    {
        if (UseLatinWordWrap())
        {
            return WrapSuggestionLabelByWords(label, SuggestionLatinCharsPerLine, out lineCount);
        }

        return WrapSuggestionLabelByChars(label, SuggestionCharsPerLine, out lineCount);
    }

    private bool UseLatinWordWrap()
    {
        // With no selected locale the code is empty, which selects character wrapping.
        var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
        string languageCode = locale == null ? "" : locale.Identifier.Code;

        return languageCode.StartsWith("en") || languageCode.StartsWith("de");
    }

    /// <summary>
    /// Breaks every charsPerLine characters: a 10-character label with 8 per line becomes 8
    /// characters, a newline and 2 characters, with lineCount 2; '\r' is dropped and an existing
    /// '\n' restarts the count.
    /// </summary>
    private string WrapSuggestionLabelByChars(string label, int charsPerLine, out int lineCount)
    {
        lineCount = 1;
        if (string.IsNullOrEmpty(label))
        {
            return "";
        }

        StringBuilder result = new StringBuilder(label.Length + label.Length / charsPerLine);
        int currentLineChars = 0;
        for (int i = 0; i < label.Length; i++)
        {
            char c = label[i];
            if (c == '\r')
            {
                continue;
            }

            if (c == '\n')
            {
                result.Append(c);
                currentLineChars = 0;
                lineCount++;
                continue;
            }

            if (currentLineChars >= charsPerLine)
            {
                result.Append('\n');
                currentLineChars = 0;
                lineCount++;
            }

            result.Append(c);
            currentLineChars++;
        }

        return result.ToString();
    }

    /// <summary>
    /// Packs whole words into lines of at most charsPerLine: "Critical Strike Chance" at 18 gives
    /// "Critical Strike" (15) then "Chance", since 15 + 1 + 6 = 22 exceeds 18; a longer word gets
    /// its own line unbroken.
    /// </summary>
    private string WrapSuggestionLabelByWords(string label, int charsPerLine, out int lineCount)
    {
        lineCount = 1;
        if (string.IsNullOrEmpty(label))
        {
            return "";
        }

        StringBuilder result = new StringBuilder(label.Length);
        StringBuilder currentLine = new StringBuilder(charsPerLine);
        int i = 0;

        while (i < label.Length)
        {
            // Runs of whitespace collapse into one space between words, but a '\n' in them ends
            // the current line.
            while (i < label.Length && char.IsWhiteSpace(label[i]))
            {
                if (label[i] == '\n')
                {
                    AppendSuggestionLine(result, currentLine, ref lineCount);
                }
                i++;
            }

            if (i >= label.Length)
            {
                break;
            }

            int wordStart = i;
            while (i < label.Length && !char.IsWhiteSpace(label[i]))
            {
                i++;
            }
            string word = label.Substring(wordStart, i - wordStart);

            if (currentLine.Length == 0)
            {
                currentLine.Append(word);
            }
            else if (currentLine.Length + 1 + word.Length <= charsPerLine)
            {
                currentLine.Append(' ').Append(word);
            }
            else
            {
                AppendSuggestionLine(result, currentLine, ref lineCount);
                currentLine.Append(word);
            }
        }

        // The final line is appended without increasing lineCount, because lineCount already
        // starts at 1.
        if (currentLine.Length > 0)
        {
            if (result.Length > 0)
            {
                result.Append('\n');
            }
            result.Append(currentLine);
        }

        return result.ToString();
    }

    /// <summary>
    /// Adds a separator only when something precedes the line, empties the line buffer for reuse
    /// and counts one more line.
    /// </summary>
    private void AppendSuggestionLine(StringBuilder result, StringBuilder line, ref int lineCount)
    {
        if (result.Length > 0)
        {
            result.Append('\n');
        }
        result.Append(line);
        line.Length = 0;
        lineCount++;
    }

    /// <summary>
    /// Sets the option's height on both its RectTransform and LayoutElement so a layout group keeps
    /// it, then sizes the text to the option width minus 12: width 200 gives 188.
    /// </summary>
    private void FitSuggestionOption(Button option, TextMeshProUGUI text, float optionHeight)
    {
        RectTransform optionRect = option.GetComponent<RectTransform>();
        if (optionRect != null)
        {
            optionRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, optionHeight);
        }

        LayoutElement layoutElement = option.GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            layoutElement.minHeight = optionHeight;
            layoutElement.preferredHeight = optionHeight;
        }

        RectTransform textRect = text.rectTransform;
        if (textRect == null)
        {
            return;
        }

        // Falls back to the input width when the option has not been laid out yet and reports zero
        // width.
        float optionWidth = optionRect != null && optionRect.rect.width > 0f ? optionRect.rect.width : AffixInputWidth;
        float textWidth = Mathf.Max(0f, optionWidth - SuggestionTextHorizontalPadding);
        textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textWidth);
        textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, optionHeight);
    }

    /// <summary>
    /// Stores the clicked stat in the slot, shows its name without firing a new refresh, hides the
    /// list, puts the caret at the end and notifies the parent; stale indices are ignored.
    /// </summary>
    private void SelectAffixSuggestion(int filterIdx, int suggestionIdx)
    {
        if (filterIdx >= _affixSuggestionIds.Count || suggestionIdx >= _affixSuggestionIds[filterIdx].Count) return;

        int selectedStatsId = _affixSuggestionIds[filterIdx][suggestionIdx];
        _affixFilterIds[filterIdx] = selectedStatsId;
        _affixFilterInputs[filterIdx].SetTextWithoutNotify(GetAffixDisplayText(selectedStatsId));

        _affixSuggestionRoots[filterIdx].SetActive(false);
        _affixFilterInputs[filterIdx].caretPosition = _affixFilterInputs[filterIdx].text.Length;
        NotifyParent();
    }

    /// <summary>
    /// Hides the slot's list and, when asked, replaces typed text with the saved selection's name,
    /// or empty text for a 0 slot.
    /// </summary>
    private void CloseSuggestion(int filterIdx, bool restoreSavedText)
    {
        if (filterIdx < 0 || filterIdx >= _affixSuggestionRoots.Count) { return; }

        if (_affixSuggestionRoots[filterIdx] != null)
        {
            _affixSuggestionRoots[filterIdx].SetActive(false);
        }

        if (!restoreSavedText || filterIdx >= _affixFilterInputs.Count || _affixFilterInputs[filterIdx] == null)
        {
            return;
        }

        int statsId = _affixFilterIds[filterIdx];
        _affixFilterInputs[filterIdx].SetTextWithoutNotify(statsId > 0 ? GetAffixDisplayText(statsId) : "");
    }

    /// <summary>
    /// Runs a frame after editing ends: while any mouse button is held or the pointer is over the
    /// list, the list stays open so the click can reach an option; otherwise it closes and restores
    /// text.
    /// </summary>
    private IEnumerator ValidateAffixInputNextFrame(int filterIdx)
    {
        yield return null;

        if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
        {
            yield break;
        }

        if (IsPointerInsideSuggestion(filterIdx))
        {
            yield break;
        }

        CloseSuggestion(filterIdx, true);
    }

    /// <summary>
    /// On an inactive object the coroutine cannot start, so the list is closed at once, without
    /// restoring text.
    /// </summary>
    private void ValidateAffixInput(int filterIdx)
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            CloseSuggestion(filterIdx, false);
            return;
        }

        if (filterIdx < 0 || filterIdx >= _affixSuggestionRoots.Count) { return; }

        StartCoroutine(ValidateAffixInputNextFrame(filterIdx));
    }

    /// <summary>
    /// Hit-tests the mouse against the slot's visible panel using the camera that matches its
    /// canvas.
    /// </summary>
    private bool IsPointerInsideSuggestion(int filterIdx)
    {
        if (filterIdx < 0 || filterIdx >= _affixSuggestionRoots.Count || _affixSuggestionRoots[filterIdx] == null)
            return false;

        if (!_affixSuggestionRoots[filterIdx].activeInHierarchy)
            return false;

        RectTransform suggestionRect = _affixSuggestionRoots[filterIdx].GetComponent<RectTransform>();
        return suggestionRect != null && RectTransformUtility.RectangleContainsScreenPoint(
            suggestionRect,
            Input.mousePosition,
            GetEventCamera(suggestionRect));
    }

    /// <summary>
    /// Overlay canvases need no camera; other modes use the canvas camera, falling back to
    /// Camera.main.
    /// </summary>
    private Camera GetEventCamera(RectTransform rect)
    {
        Canvas canvas = rect != null ? rect.GetComponentInParent<Canvas>() : null;
        if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            return null;

        return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
    }

    /// <summary>
    /// Closes every bound slot, restoring each input to its saved selection.
    /// </summary>
    private void CloseAllSuggestions()
    {
        for (int i = 0; i < _affixSuggestionRoots.Count; i++)
        {
            CloseSuggestion(i, true);
        }
    }

    /// <summary>
    /// Passes the live id array, not a copy, to the parent panel.
    /// </summary>
    private void NotifyParent()
    {
        if (ParentDetailPanel != null)
        {
            ParentDetailPanel.OnAffixChanged(_affixFilterIds);
        }
    }

    private bool CanRuleItemTypeFilterAffix(RuleItemType itemType)
    {
        return this.GetUtility<FilterManager>().CanFilterAffix(itemType);
    }

    /// <summary>
    /// Maps a single RuleItemType to its equipment type one to one, except Potion, which maps to
    /// BloodPotion; every other value, including combined masks, returns EquipmentTypeMax to mean
    /// no mapping.
    /// </summary>
    private EquipmentType GetEquipmentTypeDirect(RuleItemType itemType)
    {
        switch (itemType)
        {
            case RuleItemType.Weapon_Sword: return EquipmentType.Weapon_Sword;
            case RuleItemType.Weapon_GiantSword: return EquipmentType.Weapon_GiantSword;
            case RuleItemType.Weapon_Spear: return EquipmentType.Weapon_Spear;
            case RuleItemType.Weapon_Wand: return EquipmentType.Weapon_Wand;
            case RuleItemType.Weapon_Staff: return EquipmentType.Weapon_Staff;
            case RuleItemType.Weapon_Bow: return EquipmentType.Weapon_Bow;
            case RuleItemType.Weapon_Crossbow: return EquipmentType.Weapon_Crossbow;
            case RuleItemType.Weapon_Hammer: return EquipmentType.Weapon_Hammer;
            case RuleItemType.Weapon_Stick: return EquipmentType.Weapon_Stick;
            case RuleItemType.Weapon_Dagger: return EquipmentType.Weapon_Dagger;
            case RuleItemType.Weapon_GiantCrossbow: return EquipmentType.Weapon_GiantCrossbow;
            case RuleItemType.Weapon_Flail: return EquipmentType.Weapon_Flail;
            case RuleItemType.Offhand_Shield: return EquipmentType.Offhand_Shield;
            case RuleItemType.Offhand_Magic: return EquipmentType.Offhand_Magic;
            case RuleItemType.Offhand_Quiver: return EquipmentType.Offhand_Quiver;
            case RuleItemType.Helmet: return EquipmentType.Helmet;
            case RuleItemType.Chest: return EquipmentType.Chest;
            case RuleItemType.Belt: return EquipmentType.Belt;
            case RuleItemType.Legs: return EquipmentType.Legs;
            case RuleItemType.Boots: return EquipmentType.Boots;
            case RuleItemType.Gloves: return EquipmentType.Gloves;
            case RuleItemType.Necklace: return EquipmentType.Necklace;
            case RuleItemType.Trinket: return EquipmentType.Trinket;
            case RuleItemType.Ring: return EquipmentType.Ring;
            case RuleItemType.Potion: return EquipmentType.BloodPotion;
            default: return EquipmentType.EquipmentTypeMax;
        }
    }

    /// <summary>
    /// Looks up a localized string and returns the fallback when the entry is missing, using the
    /// same acceptance test as GetAffixBaseDisplayText.
    /// </summary>
    private string L(string table, string key, string fallback)
    {
        string s = new UnityEngine.Localization.LocalizedString(table, key).GetLocalizedString();
        return (!string.IsNullOrEmpty(s) && s != key && !s.StartsWith("No translation found")) ? s : fallback;
    }

    /// <summary>
    /// Drops every UI reference and empties all per-slot lists together so they stay index-aligned.
    /// </summary>
    private void ResetAffixFilterUIReferences()
    {
        _affixFilterRoot = null;
        _addAffixFilterButton = null;
        _affixFilterInputs.Clear();
        _affixRemoveButtons.Clear();
        _affixFilterRows.Clear();
        _affixSuggestionRoots.Clear();
        _affixSuggestionIds.Clear();
        _affixSuggestionContents.Clear();
        _affixSuggestionOptionTemplates.Clear();
        _affixSuggestionRefreshCoroutines.Clear();
    }

    #endregion
}
