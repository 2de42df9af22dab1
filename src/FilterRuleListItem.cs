/*
 * Drives one row of the filter rule list. It finds its child widgets by fixed path names and wires
 * the select, enable, copy and delete buttons to callbacks on the owning FilterPanelView. It fills
 * the title and detail text from a FilterRule. Initialize supplies the parent and Bind supplies
 * the index and state. Because the click lambdas read _parent and _ruleIndex only when clicked,
 * both can be set after Awake has bound the layout. Every label passes through L, which falls back
 * to built-in English when a localization entry is missing.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class FilterRuleListItem : MonoBehaviour, IController
{
    /// <summary>
    /// Sprites for the normal and the pressed or checked look of each button. A null normal or
    /// checked sprite leaves the image's current sprite in place.
    /// </summary>
    [Header("Button Sprites")]
    public Sprite EnableButtonSprite;
    public Sprite EnableButtonCheckedSprite;
    public Sprite CopyButtonSprite;
    public Sprite CopyButtonPressedSprite;
    public Sprite DeleteButtonSprite;
    public Sprite DeleteButtonPressedSprite;

    private FilterPanelView _parent;
    private Image _background;
    private Image _accent;
    private Image _enableButtonImage;
    private Button _selectButton;
    private Button _enableButton;
    private Image _enableIcon;
    private TextMeshProUGUI _title;
    private TextMeshProUGUI _detail;
    private CanvasGroup _contentCanvas;
    /// <summary>
    /// Position of the rule in the parent's list; every parent callback receives this index.
    /// </summary>
    private int _ruleIndex;
    /// <summary>
    /// Local copy of the rule's Enabled flag, flipped by the enable button between calls to Bind.
    /// </summary>
    private bool _enabled;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        // Bind assumes this binding succeeded; after a failure the cached references are null and
        // Bind would dereference them.
        if (!TryBindPrefabLayout())
        {
            Debug.LogError("Filter rule list item prefab layout is missing. Please author RuleItemTemplate in prefab.", this);
        }
    }

    public void Initialize(FilterPanelView parent)
    {
        _parent = parent;
    }

    public void Bind(FilterRule rule, int index, bool selected)
    {
        _ruleIndex = index;
        _enabled = rule.Enabled;

        RefreshEnableButtonSprite(rule.Enabled);
        // Disabled rules stay visible but dimmed to 48% opacity; enabled rules are fully opaque.
        _contentCanvas.alpha = rule.Enabled ? 1f : 0.48f;
        _title.text = BuildTitle(rule);
        _detail.text = BuildDetail(rule);
        SetSelected(selected);
    }

    public void SetSelected(bool selected)
    {
        _accent.gameObject.SetActive(selected);
    }

    /// <summary>
    /// Rebinding replaces every button's listeners, so calling this repeatedly does not stack
    /// handlers.
    /// </summary>
    public void RebuildEditablePrefabLayout()
    {
        TryBindPrefabLayout();
    }

    private bool TryBindPrefabLayout()
    {
        _background = GetComponent<Image>();
        _selectButton = GetComponent<Button>();
        _accent = transform.Find("SelectedAccent")?.GetComponent<Image>();
        _enableButton = transform.Find("EnableButton")?.GetComponent<Button>();
        _enableButtonImage = transform.Find("EnableButton")?.GetComponent<Image>();
        _enableIcon = transform.Find("EnableButton/EnableIcon")?.GetComponent<Image>();
        _title = transform.Find("Summary/Title")?.GetComponent<TextMeshProUGUI>();
        _detail = transform.Find("Summary/Detail")?.GetComponent<TextMeshProUGUI>();
        _contentCanvas = transform.Find("Summary")?.GetComponent<CanvasGroup>();

        // Only these references are required. The copy and delete buttons are optional, and
        // _enableButtonImage is guarded where it is used.
        if (_background == null || _selectButton == null || _accent == null || _enableButton == null || _enableIcon == null || _title == null || _detail == null || _contentCanvas == null)
        {
            ResetCachedReferences();
            return false;
        }

        // A fresh event discards listeners set in the inspector or by an earlier bind before the
        // row's own handler is added.
        _selectButton.onClick = new Button.ButtonClickedEvent();
        _selectButton.onClick.AddListener(() => _parent?.SelectRule(_ruleIndex));

        _enableButton.onClick = new Button.ButtonClickedEvent();
        _enableButton.onClick.AddListener(OnToggleEnabled);
        ConfigureButtonSprite(_enableButton, _enableButtonImage, EnableButtonSprite, EnableButtonCheckedSprite, false);

        var copyButton = transform.Find("CopyButton")?.GetComponent<Button>();
        if (copyButton != null)
        {
            copyButton.onClick = new Button.ButtonClickedEvent();
            copyButton.onClick.AddListener(() => _parent?.DuplicateRule(_ruleIndex));
            ConfigureButtonSprite(copyButton, copyButton.targetGraphic as Image, CopyButtonSprite, CopyButtonPressedSprite, true);
            HideButtonLabel(copyButton.transform);
        }

        var deleteButton = transform.Find("DeleteButton")?.GetComponent<Button>();
        if (deleteButton != null)
        {
            deleteButton.onClick = new Button.ButtonClickedEvent();
            deleteButton.onClick.AddListener(() => _parent?.DeleteRule(_ruleIndex));
            ConfigureButtonSprite(deleteButton, deleteButton.targetGraphic as Image, DeleteButtonSprite, DeleteButtonPressedSprite, true);
            HideButtonLabel(deleteButton.transform);
        }

        // The enable state is shown by swapping the button sprite, so the separate icon stays
        // hidden.
        if (_enableIcon != null)
        {
            _enableIcon.gameObject.SetActive(false);
        }

        // The accent stays hidden until Bind or SetSelected turns it on.
        _accent.gameObject.SetActive(false);
        return true;
    }

    private void ResetCachedReferences()
    {
        _background = null;
        _accent = null;
        _enableButtonImage = null;
        _selectButton = null;
        _enableButton = null;
        _enableIcon = null;
        _title = null;
        _detail = null;
        _contentCanvas = null;
    }

    /// <summary>
    /// Updates the local flag and sprite at once, then reports to the parent. The dimming and title
    /// change only on the next Bind.
    /// </summary>
    private void OnToggleEnabled()
    {
        _enabled = !_enabled;
        RefreshEnableButtonSprite(_enabled);
        _parent?.ToggleRuleEnabled(_ruleIndex, _enabled);
    }

    private string BuildTitle(FilterRule rule)
    {
        // The normalized copy is read below, so the text reflects the normalized type and values.
        this.GetUtility<FilterManager>().NormalizeRule(ref rule);
        var baseName = GetSubTypeName(rule.ItemType);

        // The disabled suffix takes precedence, so a disabled Cloak rule reads "<name> - Disabled"
        // with no attribute.
        if (!rule.Enabled)
        {
            return baseName + " - " + L("GameInfoTable", "FilterRuleDisabled", "Disabled");
        }

        if (rule.ItemType == RuleItemType.Cloak)
        {
            return baseName + " - " + GetCloakAttribute(rule.Quality);
        }

        return baseName;
    }

    private string BuildDetail(FilterRule rule)
    {
        this.GetUtility<FilterManager>().NormalizeRule(ref rule);

        // Cloak rules ignore quality, tier and affixes and always show the same all/all text.
        if (rule.ItemType == RuleItemType.Cloak)
        {
            return L("ItemTable", "AllQuality", "All Quality") + " - " + L("GameInfoTable", "ItemFilterAll", "All");
        }

        // Zero means "all" for both quality and tier. With fallbacks in an English locale, Quality
        // 2 and Tier 5 give "Rare+ - T5+".
        var qualityText = rule.Quality == 0 ? L("ItemTable", "AllQuality", "All Quality") : GetQuality(rule.Quality) + GetAtLeastSuffix();
        var tierText = rule.Tier == 0 ? L("GameInfoTable", "ItemFilterAll", "All") : "T" + rule.Tier.ToString() + GetAtLeastSuffix();
        var affixCount = 0;

        // Only positive ids are counted. For example, {3, 0, 7} counts 2 and adds " - 2 affix". A
        // null or all-zero array adds no affix segment.
        if (rule.AffixFilterIds != null)
        {
            for (var index = 0; index < rule.AffixFilterIds.Length; index++)
            {
                if (rule.AffixFilterIds[index] > 0)
                {
                    affixCount++;
                }
            }
        }

        if (affixCount <= 0)
        {
            return qualityText + " - " + tierText;
        }

        return qualityText + " - " + tierText + " - " + affixCount.ToString() + L("GameInfoTable", "AffixUnit", " affix");
    }

    private string GetSubTypeName(RuleItemType itemType)
    {
        itemType = FilterManager.NormalizeRuleItemType(itemType);
        // A category mask stands for several item types, so it is labelled "All" instead of one
        // type name.
        if (new FilterManager().IsCategoryMask(itemType))
        {
            return L("GameInfoTable", "ItemFilterAll", "All");
        }

        // Egg uses a dedicated table key. Other types use the enum name as both the key and the
        // fallback text.
        var itemTypeName = itemType == RuleItemType.Egg ? "Egg_Name" : itemType.ToString();
        return L("ItemTable", itemTypeName, itemType.ToString());
    }

    private string GetQuality(int quality)
    {
        var qualityNames = new[]
        {
            "AllQuality",
            "Normal",
            "Rare",
            "Epic",
            "Legend"
        };

        // Index 0 maps to the all-quality label, although BuildDetail handles 0 before calling.
        // Out-of-range values show the raw number, e.g. 7 becomes "7".
        if (quality < 0 || quality >= qualityNames.Length)
        {
            return quality.ToString();
        }

        return L("ItemTable", qualityNames[quality], qualityNames[quality]);
    }

    private string GetCloakAttribute(int value)
    {
        if (value == 0)
        {
            return L("GameInfoTable", "ItemFilterAll", "All");
        }

        // Value 4 is a combined Strength / Intelligence choice. Values 1 to 3 map to single
        // entries of the array below, and other values show as numbers.
        if (value == 4)
        {
            return L("AttributeTable", "Strength", "Strength") + " / " + L("AttributeTable", "Intelligence", "Intelligence");
        }

        var attributeNames = new[]
        {
            "",
            "Strength",
            "Intelligence",
            "Dexterity"
        };

        if (value <= 0 || value >= attributeNames.Length)
        {
            return value.ToString();
        }

        return L("AttributeTable", attributeNames[value], attributeNames[value]);
    }

    /// <summary>
    /// Uses the Chinese "and above" suffix when the selected locale code starts with "zh".
    /// Otherwise, or with no locale selected, it uses "+".
    /// </summary>
    private string GetAtLeastSuffix()
    {
        return UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale != null
               && UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code.StartsWith("zh")
            ? "及以上"
            : "+";
    }

    /// <summary>
    /// Looks the entry up synchronously. It returns the fallback when the result is empty, just
    /// echoes the key, or is the text starting "No translation found".
    /// </summary>
    private string L(string table, string key, string fallback)
    {
        var localized = new LocalizedString((TableReference)table, (TableEntryReference)key).GetLocalizedString();
        return string.IsNullOrEmpty(localized) || localized == key || localized.StartsWith("No translation found")
            ? fallback
            : localized;
    }

    private void RefreshEnableButtonSprite(bool enabled)
    {
        if (_enableButtonImage == null)
        {
            return;
        }

        // A missing sprite asset leaves the previous sprite showing rather than blanking the
        // image.
        var sprite = enabled ? EnableButtonCheckedSprite : EnableButtonSprite;
        if (sprite != null)
        {
            _enableButtonImage.sprite = sprite;
        }

        if (_enableIcon != null)
        {
            _enableIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forces a white, aspect-preserving image. Copy and delete use sprite swap, while the enable
    /// button keeps colour tint, so its pressed sprite is stored but not shown. SpriteState is a
    /// struct, so it is copied, edited and assigned back.
    /// </summary>
    private static void ConfigureButtonSprite(Button button, Image image, Sprite normalSprite, Sprite pressedSprite, bool useSpriteSwap)
    {
        if (button == null || image == null)
        {
            return;
        }

        if (normalSprite != null)
        {
            image.sprite = normalSprite;
        }

        image.color = Color.white;
        image.preserveAspect = true;

        button.transition = useSpriteSwap ? Selectable.Transition.SpriteSwap : Selectable.Transition.ColorTint;
        var spriteState = button.spriteState;
        spriteState.pressedSprite = pressedSprite;
        button.spriteState = spriteState;
    }

    /// <summary>
    /// Tries the legacy label name first, then the TextMeshPro one, and hides whichever exists.
    /// </summary>
    private static void HideButtonLabel(Transform button)
    {
        var label = button.Find("Text");
        if (label == null)
        {
            label = button.Find("Text (TMP)");
        }

        if (label != null)
        {
            label.gameObject.SetActive(false);
        }
    }
}
