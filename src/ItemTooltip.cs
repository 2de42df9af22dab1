/*
 * Fills a hover tooltip for one inventory item. SetContent first hides every section through
 * ResetTip, then writes the name, icon, quality and stats lines that all items share, then
 * switches on the item's configured type to fill and reveal the matching section: equipment, skill
 * stone, support gem, craft material, egg, pet, ticket or litter. For equipment not shown from the
 * Equipment or Potion inventory, it looks up the worn item in the same slot and keeps it in
 * _EquipedEquipment so a second compare panel can be drawn. Two input actions set the shared flags
 * _IsShowDetailInfo and _IsShowCompareInfo, which redraw the stats lines in detailed form or show
 * and hide that compare panel. The systems cached in Start must be set before SetContent runs.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// The content is an ItemInstruction carrying the Item and the InventoryType it is shown from; that
/// InventoryType decides which action hints appear and whether the worn-item lookup runs.
/// </summary>
public class ItemTooltip : CommonToolTip<ItemInstruction>
{
    /// <summary>
    /// Optional: SetContent checks it for null, so a tooltip prefab without this object still
    /// works.
    /// </summary>
    [Header("Guidance / permanent item purpose")]
    public GameObject CraftGuidanceHint;

    public TextMeshProUGUI ItemNameText;
    public Image ItemIcon;
    public Image QualityIcon;
    /// <summary>
    /// Indexed by the integer value of the item's quality enum, so it needs one sprite per quality
    /// value, in enum order; a quality past the end throws.
    /// </summary>
    public Sprite[] QualitySprites;
    /// <summary>
    /// Written by every ShowBaseInformation call and read by the switch in SetContent.
    /// ShowEquipedEquipmentInfo also calls ShowBaseInformation, so after a compare redraw it holds
    /// the worn item's type.
    /// </summary>
    public ItemType CurrentItemType;
    public TextMeshProUGUI ItemDescriptionText;

    public GameObject BaseInfoObject;

    /// <summary>
    /// Besides showing or hiding the stats block, its active state decides whether the detail
    /// action redraws the hovered item's stats at all.
    /// </summary>
    public GameObject StatsEntryRoot;

    public GameObject PrefixEntryRoot;
    /// <summary>
    /// Filled by ItemManageSystem.ShowStatsEntrys from the item's prefix entries; the suffix array
    /// below works the same way.
    /// </summary>
    public TextMeshProUGUI[] PrefixStatsEntryTexts;

    public GameObject SuffixEntryRoot;
    public TextMeshProUGUI[] SuffixStatsEntryTexts;

    public GameObject StatsEntryInfoHint;
    /// <summary>
    /// Shown only for items in the Inventory, and only when an open panel gives the item a
    /// shift-right-click action.
    /// </summary>
    public GameObject ShiftRCHint;

    public GameObject QuickLockHint;

    public TextMeshProUGUI ChaosStatsText;
    public GameObject ChaosHint;

    [Header("Equipment")]
    public GameObject EquipmentInfo;
    public EquipmentInformation EquipmentInformation;
    /// <summary>
    /// Marks the hovered item as already worn; shown when the tooltip comes from the Equipment or
    /// Potion inventory.
    /// </summary>
    public GameObject EquipedTipObject;

    /// <summary>
    /// Visible only when a worn item was found in the same slot, so the compare action has
    /// something to show.
    /// </summary>
    public GameObject CompareInfoHint;

    // 披风
    public GameObject CloakInfoRoot;
    public Slider CloakExpProgress;
    public TextMeshProUGUI CloakLevelText;
    public GameObject CloakHint;
    /// <summary>
    /// Shown only while a cloak devour target is selected (DevourEquipIndex not -1) and the item
    /// can be devoured.
    /// </summary>
    public GameObject RCDevourHint;

    public TextMeshProUGUI CloakEXPSourceText;


    [Header("SkillStone/SupportStone")]
    public GameObject StoneInfo;
    public TextMeshProUGUI StoneLevelText;
    public TextMeshProUGUI StoneSkillHint;
    public TextMeshProUGUI SupportGemRequireTags;
    public GameObject SupportGemRequireTagsRoot;

    [Header("Skill Stone")]
    public GameObject SkillInfo;
    public GameObject SupportGemIconInfo;
    public TextMeshProUGUI SkillNameText;
    public Image SkillIcon;
    public TextMeshProUGUI SkillDescriptionText;
    public SupportGemInformation SupportGemInformation;
    public GameObject EquipmentRequireRoot;
    public TextMeshProUGUI EquipmentRequirementText;

    [Header("CraftMaterial")]
    public TextMeshProUGUI CraftMaterialFragmentText;
    public GameObject CurrencyHintRoot;

    [Header("Egg")]
    public GameObject EggInfo;
    public TextMeshProUGUI EggHatchHintText;
    public TextMeshProUGUI EggHatchProgressText;
    public Slider HatchProgressSlider;

    [Header("Ticket")]
    public GameObject TicketInfo;
    public TextMeshProUGUI MonsterLevelText;
    public TextMeshProUGUI MonsterTypeText;

    [Header("Pet")]
    public GameObject PetInfo;
    public TextMeshProUGUI PetLevelText;
    public TextMeshProUGUI PetPropertyText;
    public TextMeshProUGUI PetMoreInfoHint;
    public TextMeshProUGUI PetGrowthText;

    [Header("ItemRequirement")]
    public RequirementInfo RequirementInfo;

    /// <summary>
    /// The fields from here down mirror the main panel for the compare panel, which shows the worn
    /// item in the same slot as the hovered one.
    /// </summary>
    [Header("EquipedEquipment")]
    public EquipmentInformation EquipedEquipmentInformation;
    public Image EquipedEquipmentIcon;
    public Image EquipedQualityIcon;
    public TextMeshProUGUI equipedEquipmentDescriptionText;
    public TextMeshProUGUI EquipedEquipmentNameText;
    public GameObject EquipedEquipmentRoot;

    public GameObject EquipmentSkillInfo;
    public GameObject EquipmentSupportGemIconInfo;
    public TextMeshProUGUI EquipmentSkillNameText;
    public TextMeshProUGUI EquipmentSkillDescriptionText;
    public SupportGemInformation EquipmentSupportGemInfo;
    public Image EquipmentSkillIcon;
    public RequirementInfo EquipmentRequireInfo;

    public GameObject EquipedPrefixEntryRoot;
    public GameObject EquipedSuffixEntryRoot;
    public TextMeshProUGUI[] EquipmentPrefixStatsEntryTexts;
    public TextMeshProUGUI[] EquipmentSuffixStatsEntryTexts;

    public GameObject EquipedStatsEntryInfoHint;

    public TextMeshProUGUI EquipedChaosStatsText;
    public GameObject EquipChaosHint;

    /// <summary>
    /// The worn item found in the hovered item's slot. It is null for non-equipment, for items
    /// already worn, and for empty slots, and ResetTip clears it on every SetContent.
    /// </summary>
    private Equipment _EquipedEquipment;

    private ItemManageSystem _ItemManageSystem;

    private SkillSystem _SkillSystem;

    /// <summary>
    /// Created and enabled in Awake, then unsubscribed, disabled and disposed in OnDestroy; it
    /// drives the detail and compare actions.
    /// </summary>
    private GameInputAction inputActions;
    /// <summary>
    /// The hovered item. The input handlers read it, so they redraw whatever SetContent last
    /// showed.
    /// </summary>
    private Item _Content;

    /// <summary>
    /// True while the detail action is held. SetContent and the compare panel pass it on, so a
    /// tooltip opened while the key is down draws detailed stats at once.
    /// </summary>
    private bool _IsShowDetailInfo = false;
    /// <summary>
    /// True while the compare action is held. ShowEquipedEquipmentInfo draws the compare panel only
    /// when this is set and a worn item exists.
    /// </summary>
    private bool _IsShowCompareInfo = false;

    /// <summary>
    /// Builds the input actions here rather than in Start, so the handlers are bound and enabled
    /// before any content is set.
    /// </summary>
    private void Awake()
    {
        // Runs the base tooltip's own Awake setup before the input actions are bound.
        base.Awake();

        inputActions = new GameInputAction();

        // 按下 Alt 显示详细信息
        inputActions.ItemToolTip.DetailInfo.started += OnAltPressed;
        inputActions.ItemToolTip.DetailInfo.canceled += OnAltReleased;

        // 按住 Shift 显示对比信息
        inputActions.ItemToolTip.CompareInfo.started += OnShiftPressed;
        inputActions.ItemToolTip.CompareInfo.canceled += OnShiftReleased;

        // 启用输入系统
        inputActions.Enable();
    }

    /// <summary>
    /// Caches the two systems that almost every SetContent step uses; SetContent called before this
    /// would fail on the null _ItemManageSystem.
    /// </summary>
    public override void Start()
    {
        base.Start();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _SkillSystem = this.GetSystem<SkillSystem>();
    }

    /// <summary>
    /// Rebuilds the whole tooltip for one item. The order matters: reset, base info (which sets
    /// CurrentItemType), inventory hints, prefix, suffix and chaos stats, quality, then the
    /// type-specific section chosen by CurrentItemType.
    /// </summary>
    public override void SetContent(ItemInstruction content)
    {
        // Every section is hidden first, so the later steps only switch on what this item needs,
        // and nothing from the previous item stays visible.
        ResetTip();
        if (CraftGuidanceHint != null)
            CraftGuidanceHint.SetActive(GuidanceSettings.Current != null && GuidanceSettings.Current.PermanentHints && (content.Item is Potion || content.Item is Egg));
        _Content = content.Item;
        // The configured type decides both the compare hiding here and, through
        // ShowBaseInformation, the switch below.
        ItemConfigSO config = _ItemManageSystem.GetItemConfig(_Content.ItemID);
        // ResetTip leaves the compare panel and hint alone, so they are hidden here for any
        // non-equipment item; for equipment, the switch decides.
        if(config.Type != ItemType.Equipment)
        {
            HideGameObject(EquipedEquipmentRoot);
            HideGameObject(CompareInfoHint);
        }
        // Must run before the switch, because it writes CurrentItemType, the value the switch
        // reads.
        ShowBaseInformation(ItemIcon, ItemNameText, _Content, ChaosHint);
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        // Action hints apply only to items in the player's Inventory, not to worn equipment or
        // potions.
        if (content.InventoryType == InventoryType.Inventory)
        {
            // These panel checks run in sequence and each one overwrites the hint, so when several
            // panels are open the last matching check wins; Chest or Shop always ends with the
            // hint shown.
            if (playerModel.ActivePanelSet.Contains(UIPanelType.BlackSmith))
            {
                ShiftRCHint.SetActive(this.GetSystem<CraftSystem>().CanCraftItemInMode(content.Item, playerModel.CraftInfo.CurrentCraftMode));
            }

            if(playerModel.ActivePanelSet.Contains(UIPanelType.SkillBook))
            {
                // The cast to SkillStone runs only after the type check passes, because && stops
                // early; an empty stone (SkillID -1) gets no hint.
                ShiftRCHint.SetActive(GameCore.GameState.Value == GameStates.MainScreen && config.Type == ItemType.SkillStone && (content.Item as SkillStone).skill.SkillID != -1);
            }

            if(playerModel.ActivePanelSet.Contains(UIPanelType.PetShop))
            {
                ShiftRCHint.SetActive(config.Type == ItemType.Pet);
            }

            if (playerModel.ActivePanelSet.Contains(UIPanelType.Chest) || playerModel.ActivePanelSet.Contains(UIPanelType.Shop))
            {
                ShiftRCHint.SetActive(true);
            }

            if (playerModel.CloakInfo.DevourEquipIndex != -1)
            {
                RCDevourHint.SetActive(_ItemManageSystem.CanDevourEquipment(content.Item));
            }
        }
        IHasPrefix prefixHaser = content.Item as IHasPrefix;
        // The root is shown only when the list has at least one entry, but the texts are still
        // filled whenever the item has prefixes at all.
        PrefixEntryRoot.SetActive(prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0);
        if (prefixHaser != null)
        {
            _ItemManageSystem.ShowStatsEntrys(PrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _Content, _IsShowDetailInfo);
        }

        IHasSuffix suffixHaser = content.Item as IHasSuffix;
        SuffixEntryRoot.SetActive(suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0);
        if (suffixHaser != null)
        {
            _ItemManageSystem.ShowStatsEntrys(SuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _Content, _IsShowDetailInfo);
        }


        // ResetTip sets this text to empty, so an item without chaos stats shows nothing here.
        if(_Content.ChaosStats != null)
        {
            ChaosStatsText.text = _ItemManageSystem.GetStatsEntryString(_Content.ChaosStats,StatsPositionType.Chaos, _Content,_IsShowDetailInfo);
        }
            

        // Items without quality keep the icon hidden, as ResetTip left it.
        IHasQuality qualityHaser = content.Item as IHasQuality;
        if (qualityHaser != null)
        {
            QualityIcon.sprite = QualitySprites[(int)qualityHaser.GetQuality()];
            QualityIcon.gameObject.SetActive(true);
        }

            // First guess at the stats root, true when any prefix or suffix exists; the Equipment
            // case overwrites it with a wider rule.
            StatsEntryRoot.SetActive((prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0) || (suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0));

        StatsEntryInfoHint.SetActive((prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0) || (suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0));

        // Item types with no case here, and types whose case is skipped, show only the base name,
        // icon and stats set above.
        switch (CurrentItemType)
        {
            case ItemType.Equipment:
                Equipment equipment = _Content as Equipment;
                // An item shown from the Equipment or Potion inventory is itself the worn one, so
                // no lookup runs and _EquipedEquipment stays null from ResetTip, which keeps the
                // compare hint hidden.
                if (content.InventoryType == InventoryType.Equipment || content.InventoryType == InventoryType.Potion)
                {
                    EquipedTipObject.SetActive(true);
                }else
                {
                    // The slot type's integer value is used directly as the index into the
                    // Equipment inventory's Slots.
                    int slotIdx = (int)this.GetUtility<ItemUtils>().GetEquipmentSlotType(equipment.EquipmentType);
                    Item equiped;
                    // The range check compares raw enum values, so it covers every EquipmentType
                    // declared between BloodPotion and MagicPotion.
                    if ((int)equipment.EquipmentType >= (int)EquipmentType.BloodPotion && (int)equipment.EquipmentType <= (int)EquipmentType.MagicPotion)
                    {
                        // Potions live in the Potion inventory rather than the
                        // Equipment inventory, so the slot-type value is shifted down by 13 to
                        // index that inventory's Slots. This relies on those slot types coming
                        // right after the equipment slot types in order; reordering that enum
                        // moves the index.
                        slotIdx = (int)this.GetUtility<ItemUtils>().GetEquipmentSlotType(equipment.EquipmentType) - 13;
                        // Index into the Potion inventory's Slots.
                        equiped = _ItemManageSystem.GetInventory(InventoryType.Potion).Slots[slotIdx].Item;
                    }
                    else
                    {
                        // The slot may be empty, in which case Item is null and no compare panel
                        // is offered.
                        equiped = _ItemManageSystem.GetInventory(InventoryType.Equipment).Slots[slotIdx].Item;
                    }
                    // A slot holding something that is not Equipment also yields null through the
                    // as cast.
                    _EquipedEquipment = equiped == null ? null : equiped as Equipment;
                }
       
                CompareInfoHint.SetActive(_EquipedEquipment != null);


                // Compares raw enum values, so every EquipmentType declared at or after Trinket
                // always gets the stats block, as does any item with a primary stat (StatsID not
                // -1), even without prefixes or suffixes.
                StatsEntryRoot.SetActive((int)equipment.EquipmentType >= (int)EquipmentType.Trinket || equipment.PrimaryStats.StatsID != -1 || (prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0) || (suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0));
                _ItemManageSystem.ShowEquipmentInfo(EquipmentInformation, equipment, _IsShowDetailInfo);
                // The config lookup is cast to EquipmentConfigSO, so an equipment item's config
                // must be of that type for the requirements to be read.
                ShowRequirementInfo(RequirementInfo, _ItemManageSystem.GetEquipmentAttributeRequirements(_ItemManageSystem.GetItemConfig(equipment.ItemID) as EquipmentConfigSO, equipment), _ItemManageSystem.GetEquipmentLevelRequirement(equipment));

                EquipmentInfo.SetActive(true);
                // A skill with SkillID -1 counts as no skill, the same rule used for skill stones.
                if (equipment.EquipmentSkill != null && equipment.EquipmentSkill.SkillID != -1)
                {
                    SkillConfigSO skillConfig = _SkillSystem.GetSkillConfig(equipment.EquipmentSkill.SkillID);
                    SkillIcon.sprite = skillConfig.SkillIcon;
                    // Heading has the form "<skill name>  Lv:<RealLevel>".
                    SkillNameText.text = new LocalizedString("SkillTable", skillConfig.SkillName + "_Name").GetLocalizedString()+ "  Lv:" + equipment.EquipmentSkill.RealLevel.ToString();
                    SkillDescriptionText.text = _SkillSystem.GetSkillInfo(equipment.EquipmentSkill);
                    SkillInfo.SetActive(true);
                    // Shows two more support gem slots than ItemManageSystem reports for this
                    // equipment; a count of 1 unlocks 3 slots.
                    ShowSupportGemIcons(SupportGemInformation, equipment.EquipmentSkill, _ItemManageSystem.GetEquipmentSkillSupportGemSlotsCount(equipment) + 2);
                    SupportGemIconInfo.SetActive(true);
                }
                
                if (equipment.EquipmentType == EquipmentType.Cloak)
                {
                    Cloak cloak = equipment as Cloak;

                    // Fill ratio of current over required exp; 30 exp of 120 fills the slider to
                    // 0.25. Integer exp is cast to float so the division keeps its fraction.
                    CloakExpProgress.value = (float)cloak.Exp / (float)cloak.GetRequiredExp();
                    // Level 7 or higher reads "Lv. max"; below that the number is shown, for
                    // example "Lv. 3".
                    CloakLevelText.text = "Lv. " + (cloak.Level >= 7 ? "max" : cloak.Level.ToString());
                    CloakEXPSourceText.text = new LocalizedString("GameInfoTable",cloak.GetExpSource()).GetLocalizedString();

                    CloakInfoRoot.SetActive(true);
                    // The cloak hint appears only for a cloak still in the Inventory.
                    CloakHint.SetActive(content.InventoryType == InventoryType.Inventory);
                }
                // Draws the compare panel right away if the compare action is already held;
                // otherwise it only keeps the panel hidden.
                ShowEquipedEquipmentInfo();
                break;
            case ItemType.SkillStone:
                ShowSkillStoneInfo(_Content as SkillStone);
                break;
            case ItemType.SupportGem:
                ShowSupportGemInfo(_Content as SupportGem);
                break;
            case ItemType.CraftCurrency:
                ShowCraftMaterialInfo(_Content as CraftMaterial, false);
                // The right-click hint needs both an Inventory item and a currency that
                // CraftSystem allows to be right-clicked.
                CurrencyHintRoot.SetActive(content.InventoryType == InventoryType.Inventory && this.GetSystem<CraftSystem>().CanRightClickCurrency(_Content.ItemID));
                break;
            case ItemType.CraftFragment:
                ShowCraftMaterialInfo(_Content as CraftMaterial, true);
                break;
            case ItemType.Egg:
                ShowEggInfo(_Content as Egg);
                break;
            case ItemType.Pet:
                ShowPetInfo(_Content as Pet);
                break;
            case ItemType.Ticket:
                ShowTicketInfo(_Content as MassarceTicket);
                break;
            case ItemType.Litter:
                // Litter shows only its localized description, looked up by the item's name plus
                // "_Desc".
                ItemDescriptionText.text = new LocalizedString("ItemTable", content.Item.ItemName + "_Desc").GetLocalizedString();
                ItemDescriptionText.gameObject.SetActive(true);
                break;
        }

    }

    /// <summary>
    /// Shared by the main panel and the compare panel: the caller passes which icon, name text and
    /// chaos hint to fill. It also writes CurrentItemType from the item's config.
    /// </summary>
    public void ShowBaseInformation(Image itemIcon, TextMeshProUGUI itemNameText, Item equipment, GameObject chaosHint)
    {
        ItemConfigSO config = _ItemManageSystem.GetItemConfig(equipment.ItemID);
        CurrentItemType = config.Type;
        // The name loads asynchronously and the callback writes it when the lookup completes,
        // which may be after this method returns; the other texts here are filled at once.
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("ItemTable", config.ItemName + "_Name").Completed += (handle) =>
        { 
            itemNameText.text = handle.Result;
        };
        // The slot sprite comes from ItemManageSystem, not straight from the config, so it matches
        // how the item is drawn in its slot.
        itemIcon.sprite = _ItemManageSystem.GetItemSlotSprite(equipment);

        chaosHint.gameObject.SetActive(equipment.IsChaos);
    }

    /// <summary>
    /// An empty stone (SkillID -1) shows only its level, description and stone hint. A filled stone
    /// shows the skill panel, its support gem slots, equipment and attribute requirements, and
    /// hides the base info block.
    /// </summary>
    public void ShowSkillStoneInfo(SkillStone skillStone)
    {
        // Stops early, so none of the skill config, support gem or requirement code runs for an
        // empty stone.
        if (skillStone.skill.SkillID == -1)
        {
            StoneLevelText.text = skillStone.skill.RealLevel.ToString();
            ItemDescriptionText.text = new LocalizedString("ItemTable", skillStone.ItemName + "_Desc").GetLocalizedString();

            StoneSkillHint.gameObject.SetActive(true);
            ItemDescriptionText.gameObject.SetActive(true);
            StoneInfo.SetActive(true);

            return;
        }

        SkillConfigSO skillConfig = _SkillSystem.GetSkillConfig(skillStone.skill.SkillID);
        StoneLevelText.text = skillStone.skill.RealLevel.ToString();
        SkillIcon.sprite = skillConfig.SkillIcon;
        SkillNameText.text = new LocalizedString("SkillTable", skillConfig.SkillName + "_Name").GetLocalizedString() + "  Lv:" + skillStone.skill.RealLevel.ToString();
        SkillDescriptionText.text = _SkillSystem.GetSkillInfo(skillStone.skill);
        // A stone unlocks two more support gem slots than its SkillStoneLevel; level 1 shows 3
        // unlocked slots.
        ShowSupportGemIcons(SupportGemInformation, skillStone.skill, skillStone.SkillStoneLevel + 2);

        ItemDescriptionText.gameObject.SetActive(false);
        SkillInfo.SetActive(true);
        SupportGemIconInfo.SetActive(true);
        // The base info block is hidden for filled stones; ResetTip turns it on again for the next
        // item.
        BaseInfoObject.SetActive(false);
        

        // Shown only when the skill demands certain equipment types; an empty array leaves the row
        // hidden, as ResetTip left it.
        if(skillConfig.EquipmentRequirements.Length > 0)
        {
            EquipmentRequireRoot.SetActive(true);
            string equipmentNames = "";

            foreach (EquipmentType equipment in skillConfig.EquipmentRequirements)
            {
                equipmentNames += new LocalizedString("ItemTable",equipment.ToString()).GetLocalizedString()+", ";
            }
            // Each name is followed by ", ", so the trailing comma and space are trimmed: "A, B, "
            // becomes "A, B".
            equipmentNames = equipmentNames.TrimEnd(' ', ',');
            // Red when the player does not meet the equipment requirement, plain otherwise.
            if (this.GetSystem<ItemManageSystem>().IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements))
            {
                EquipmentRequirementText.text = equipmentNames;
            }
            else
            {
                EquipmentRequirementText.text = "<color=Red>"+equipmentNames+"</color>";
            }
        }

        // Requirements use skill.Level, while the displayed level texts use RealLevel.
        ShowRequirementInfo(RequirementInfo, _ItemManageSystem.GetSkillStoneAttributeRequirements(skillConfig, skillStone.skill.Level), _ItemManageSystem.GetSkillStoneLevelRequirement(skillStone.skill.Level));

    }

    /// <summary>
    /// Works like ShowSkillStoneInfo: an empty gem (SupportGemID -1) shows only level, description
    /// and hint; a filled one shows its icon, name, description and required tags.
    /// </summary>
    public void ShowSupportGemInfo(SupportGem supportGem)
    {
        if (supportGem.SupportGemID == -1)
        {
            StoneLevelText.text = supportGem.GemLevel.ToString();
            ItemDescriptionText.text = new LocalizedString("ItemTable", supportGem.ItemName + "_Desc").GetLocalizedString();
            StoneSkillHint.gameObject.SetActive(true);
            ItemDescriptionText.gameObject.SetActive(true);
            StoneInfo.SetActive(true);
            return;
        }

        SupportGemConfigSO supportGemConfig = _SkillSystem.GetSupportGemConfig(supportGem.SupportGemID);
        StoneLevelText.text = supportGem.GemLevel.ToString();
        SkillIcon.sprite = supportGemConfig.SupportGemIcon;
        SkillNameText.text = new LocalizedString("SkillTable", supportGemConfig.SupportGemName + "_Name").GetLocalizedString();
        SkillDescriptionText.text = new LocalizedString("SkillTable", supportGemConfig.SupportGemName + "_Desc").GetLocalizedString();
        ItemDescriptionText.gameObject.SetActive(false);
        // Lists the skill tags a skill needs for this gem to support it, as formatted by
        // SkillSystem.
        SupportGemRequireTags.text = _SkillSystem.GetSkillTags(supportGemConfig.RequireTag);
        SupportGemRequireTagsRoot.gameObject.SetActive(true);
        SkillInfo.SetActive(true);

        // As with skill stones, the base block is hidden here and turned back on by ResetTip.
        BaseInfoObject.SetActive(false);
    }

    /// <summary>
    /// Both currencies and fragments show the description; for a fragment it is overwritten with a
    /// compose recipe.
    /// </summary>
    public void ShowCraftMaterialInfo(CraftMaterial craftMaterial, bool isFragment)
    {
        ItemDescriptionText.text = new LocalizedString("ItemTable", craftMaterial.ItemName + "_Desc").GetLocalizedString();
        ItemDescriptionText.gameObject.SetActive(true);
        if (isFragment)
        {
            CraftMaterialConfigSO fragmentConfig = _ItemManageSystem.GetItemConfig(craftMaterial.ItemID) as CraftMaterialConfigSO;
            ItemConfigSO baseItemConfig = _ItemManageSystem.GetItemConfig(fragmentConfig.ComposedItemId);
            // Builds "<amount><fragment name>=>1<result name>"; with ComposeRequiredAmount 10 and
            // names A and B it reads "10A=>1B". The config must be a CraftMaterialConfigSO.
            ItemDescriptionText.text = fragmentConfig.ComposeRequiredAmount.ToString() + new LocalizedString("ItemTable", craftMaterial.ItemName + "_Name").GetLocalizedString() + "=>1" + new LocalizedString("ItemTable", baseItemConfig.ItemName + "_Name").GetLocalizedString();
        }
    }

    public void ShowEggInfo(Egg egg)
    {
        ItemDescriptionText.text = new LocalizedString("ItemTable", egg.ItemName + "_Desc").GetLocalizedString();
        ItemDescriptionText.gameObject.SetActive(true);
        HatchProgressSlider.maxValue = egg.HatchThreshold;
        HatchProgressSlider.value = egg.CurrentHatch;
        // The shown count is capped at the threshold: CurrentHatch 120 with threshold 100 reads
        // "100/100".
        EggHatchProgressText.text = (egg.CurrentHatch >= egg.HatchThreshold ? egg.HatchThreshold : egg.CurrentHatch).ToString() + "/" + egg.HatchThreshold.ToString();
        // Once hatch progress reaches the threshold, the hint changes from the kill-monsters text
        // to the right-click-to-hatch text.
        EggHatchHintText.text = egg.CurrentHatch >= egg.HatchThreshold ? new LocalizedString("GameInfoTable","RightClickToHatchEgg").GetLocalizedString() : new LocalizedString("GameInfoTable", "KillMonsterIncreaseEggHatchValue").GetLocalizedString();
        EggInfo.SetActive(true);
    }

    public void ShowTicketInfo(MassarceTicket ticket)
    {
        MonsterLevelText.text = ticket.EnemyLevel.ToString();
        MonsterTypeText.text = new LocalizedString("GameInfoTable", ticket.MonsterType.ToString() + "_Name").GetLocalizedString();
        ItemDescriptionText.text = new LocalizedString("ItemTable", ticket.ItemName + "_Desc").GetLocalizedString();
        ItemDescriptionText.gameObject.SetActive(true);
        TicketInfo.SetActive(true);
    }

    /// <summary>
    /// Fills level, description, growth summary and the list of pet properties, then shows the pet
    /// section and its more-info hint.
    /// </summary>
    public void ShowPetInfo(Pet pet)
    {
        // The growth text is optional, so prefabs without it skip the whole growth block.
        if(PetGrowthText != null)
        {
            PetGrowthText.text = InventoryBatchView.Localize("PetGrowthSummary",
                PetCultivationRules.CountSGrowth(pet.PetStatsGrowthLevels));
            // Always writes six lines, one per PetStatsGrowthType value 0 to 5; a missing or
            // shorter growth array shows "—" for the missing indexes.
            for (int i = 0; i < 6; i++)
            {
                string sl = pet.PetStatsGrowthLevels != null && i < pet.PetStatsGrowthLevels.Length
                    ? PetCultivationRules.GetPetStatsGrowthLabel(pet.PetStatsGrowthLevels[i])
                    : "—";
                PetGrowthText.text += "\n" + new LocalizedString("GameInfoTable",
                    ((PetStatsGrowthType)i).ToString() + "_PetAttrGrowthName").GetLocalizedString() + "  " + sl;
            }
        }

        PetLevelText.text = pet.Level.CurLevel.ToString();
        ItemDescriptionText.text = new LocalizedString("ItemTable", pet.ItemName + "_Desc").GetLocalizedString();
        ItemDescriptionText.gameObject.SetActive(true);
        // Default text for a pet with no properties, replaced below when the array has entries.
        PetPropertyText.text = new LocalizedString("GameInfoTable", "NoPetProperty").GetLocalizedString();

        // Names are joined with ", "; three properties give "A, B, C".
        if (pet.PetProperties != null && pet.PetProperties.Length > 0)
        {
            string petProperties = new LocalizedString("GameInfoTable", pet.PetProperties[0].ToString() + "_PetPropName").GetLocalizedString();

            for (int i = 1; i < pet.PetProperties.Length; i++)
            {
                petProperties += ", " + new LocalizedString("GameInfoTable", pet.PetProperties[i].ToString() + "_PetPropName").GetLocalizedString();
            }
            PetPropertyText.text = petProperties;
        }
        PetInfo.SetActive(true);
        PetMoreInfoHint.gameObject.SetActive(true);
    }

    /// <summary>
    /// Used for the hovered item and for the worn item in the compare panel; the caller picks which
    /// RequirementInfo widgets to fill.
    /// </summary>
    public void ShowRequirementInfo(RequirementInfo requirementInfo, AttributeRequirement[] attributeRequirements, int LevelRequiremnt)
    {
        // An empty attribute list hides the attribute row entirely.
        if (attributeRequirements.Length > 0)
        {

            // Builds "<attribute> <value>" for each entry, joined with ", ".
            string requireString = new LocalizedString("AttributeTable",attributeRequirements[0].AttributeType.ToString()).GetLocalizedString() + " " + attributeRequirements[0].RequiredValue.ToString();
            for (int i = 1; i < attributeRequirements.Length; i++)
            {
                requireString += ", " + new LocalizedString("AttributeTable", attributeRequirements[i].AttributeType.ToString()).GetLocalizedString() + " " + attributeRequirements[i].RequiredValue.ToString();
            }
            // The whole string turns red when the attribute requirements are not met; no single
            // entry is marked alone.
            if (_ItemManageSystem.IsMeetAttributeRequirements(attributeRequirements))
            {
                requirementInfo.AttributeRequireText.text = requireString;
            }else
            {
                requirementInfo.AttributeRequireText.text = "<color=red>" + requireString + "</color>";
            }
            requirementInfo.AttrRequirementRoot.SetActive(true);
        }
        else
        {
            requirementInfo.AttrRequirementRoot.SetActive(false);
        }
        // The level turns red when it is above the player's level from PlayerLevelQuery.
        if(LevelRequiremnt > this.SendQuery(new PlayerLevelQuery()) )
        {
            requirementInfo.LevelRequireText.text = "<color=red>"+LevelRequiremnt.ToString()+"</color>";
        }else
        {
            requirementInfo.LevelRequireText.text = LevelRequiremnt.ToString();
        }
        // The text is always written, but the row stays hidden when the requirement is exactly 1.
        requirementInfo.LevelRequirementRoot.SetActive(LevelRequiremnt != 1);
    }

    /// <summary>
    /// Draws the support gem slots for a skill: the first slotAmount borders unlocked, each showing
    /// its gem icon if a gem sits there. slotAmount must not exceed the icon arrays or the skill's
    /// SupportGems slots, or indexing throws.
    /// </summary>
    private void ShowSupportGemIcons(SupportGemInformation supportGemInformation , SkillInstance skill , int slotAmount)
    {
        // All borders start as locked; this loop takes its bound from SupportGemIcons, so
        // SupportGemBorderIcons must be at least as long.
        for(int i = 0;i < supportGemInformation.SupportGemIcons.Length;i++)
        {
            supportGemInformation.SupportGemBorderIcons[i].sprite = supportGemInformation.LockedSupportGemIcon;
        }
        // Only the first slotAmount icons are updated here; with 3 slots and 6 icons, indexes 3 to
        // 5 keep their locked borders from the loop above.
        for(int i = 0; i < slotAmount; i++)
        {
            supportGemInformation.SupportGemBorderIcons[i].sprite = supportGemInformation.UnlockedSupportGemIcon;
            if (skill.SupportGems.Slots[i].Item != null)
            {
                supportGemInformation.SupportGemIcons[i].sprite = _SkillSystem.GetSupportGemConfig((skill.SupportGems.Slots[i].Item as SupportGem).SupportGemID).SupportGemIcon;
                supportGemInformation.SupportGemIcons[i].gameObject.SetActive(true);
            }
            else
            {
                supportGemInformation.SupportGemIcons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Puts the tooltip back in its empty state: clears both item references and chaos texts, hides
    /// every optional section and hint, and turns the base info block on again.
    /// </summary>
    private void ResetTip()
    {
        _Content = null;
        _EquipedEquipment = null;
        ChaosStatsText.text = "";
        EquipedChaosStatsText.text = "";
        HideGameObject(ItemDescriptionText.gameObject);
        HideGameObject(EquipmentInformation.PotionFill.gameObject);
        HideGameObject(EquipmentInfo);
        HideGameObject(QualityIcon.gameObject);
        HideGameObject(StoneInfo);
        HideGameObject(SkillInfo);
        HideGameObject(StoneSkillHint.gameObject);
        HideGameObject(SupportGemIconInfo);
        HideGameObject(CraftMaterialFragmentText.gameObject);
        HideGameObject(EggInfo);
        HideGameObject(PetMoreInfoHint.gameObject);
        HideGameObject(TicketInfo);
        HideGameObject(PetInfo);
        HideGameObject(RequirementInfo.AttrRequirementRoot);
        HideGameObject(RequirementInfo.LevelRequirementRoot);
        HideGameObject(EquipedEquipmentInformation.PotionFill.gameObject);
        HideGameObject(EquipedTipObject);
        HideGameObject(SupportGemRequireTagsRoot.gameObject);
        HideGameObject(EquipmentRequireRoot);
        HideGameObject(ShiftRCHint);
        HideGameObject(EquipmentInformation.EquipmentRequireHint.gameObject);
        HideGameObject(EquipedEquipmentInformation.EquipmentRequireHint.gameObject);
        HideGameObject(EquipmentInformation.TrinketHint);
        HideGameObject(EquipedEquipmentInformation.TrinketHint);
        HideGameObject(CurrencyHintRoot);
        HideGameObject(CloakInfoRoot);
        HideGameObject(CloakHint);
        HideGameObject(RCDevourHint);


        EquipmentInformation.EquipmentBaseAttributeText.text = "";
        // Skill and support stones hide this block, so it is turned on again here for the next
        // item.
        BaseInfoObject.SetActive(true);
    }

    /// <summary>
    /// Calls SetActive only when the object is active, so objects already hidden get no extra call.
    /// The parameter hides the component's own gameObject property.
    /// </summary>
    private void HideGameObject(GameObject gameObject)
    {
        if(gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches to detailed stats and redraws the prefix and suffix lines of the hovered item and,
    /// if the compare panel is open, of the worn item.
    /// </summary>
    private void OnAltPressed(InputAction.CallbackContext context)
    {
        // The detail flag is set only when the stats block is showing; otherwise the flag stays
        // unchanged.
        if (StatsEntryRoot.activeSelf)
        {
            _IsShowDetailInfo = true;
            IHasPrefix prefixHaser = _Content as IHasPrefix;
            if (prefixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(PrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _Content, _IsShowDetailInfo);
            }

            IHasSuffix suffixHaser = _Content as IHasSuffix;
            if (suffixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(SuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _Content, _IsShowDetailInfo);
            }
        }
        

        // The worn item's stats are redrawn with whatever _IsShowDetailInfo currently holds.
        if(EquipedEquipmentRoot.activeSelf )
        {  
            IHasPrefix prefixHaser = _EquipedEquipment;
            if (prefixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(EquipmentPrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _EquipedEquipment, _IsShowDetailInfo);
            }

            IHasSuffix suffixHaser = _EquipedEquipment;
            if (suffixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(EquipmentSuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _EquipedEquipment, _IsShowDetailInfo);
            }
        }
        
    }
    /// <summary>
    /// Clears the detail flag whatever is showing, then redraws both panels in brief form.
    /// </summary>
    private void OnAltReleased(InputAction.CallbackContext context)
    {
        _IsShowDetailInfo = false;
        if (StatsEntryRoot.activeSelf)
        {
            IHasPrefix prefixHaser = _Content as IHasPrefix;
            if (prefixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(PrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _Content, _IsShowDetailInfo);
            }

            IHasSuffix suffixHaser = _Content as IHasSuffix;
            if (suffixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(SuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _Content, _IsShowDetailInfo);
            }
        }
        
        // Also checks that a worn item exists before redrawing the compare panel.
        if (EquipedEquipmentRoot.activeSelf && _EquipedEquipment != null)
        {
            IHasPrefix prefixHaser = _EquipedEquipment;
            if (prefixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(EquipmentPrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _EquipedEquipment, _IsShowDetailInfo);
            }

            IHasSuffix suffixHaser = _EquipedEquipment;
            if (suffixHaser != null)
            {
                _ItemManageSystem.ShowStatsEntrys(EquipmentSuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _EquipedEquipment, _IsShowDetailInfo);
            }
        }
    }

    /// <summary>
    /// Compare applies only to equipment, so the flag is set only while the equipment section is
    /// showing.
    /// </summary>
    private void OnShiftPressed(InputAction.CallbackContext context)
    {
        if (EquipmentInfo.activeSelf)
        {
            _IsShowCompareInfo = true;
            ShowEquipedEquipmentInfo();
        }
    }
    /// <summary>
    /// Clears the compare flag whatever is showing; the panel is hidden only when the equipment
    /// section is open.
    /// </summary>
    private void OnShiftReleased(InputAction.CallbackContext context)
    {
        _IsShowCompareInfo = false;
        if (EquipmentInfo.activeSelf)
        {
            HideGameObject(EquipedEquipmentRoot);
        }
    }

    /// <summary>
    /// Draws the compare panel for the worn item, or hides it when there is none or the compare
    /// action is not held. It shares ShowBaseInformation, ShowRequirementInfo and
    /// ShowSupportGemIcons with the main panel.
    /// </summary>
    public void ShowEquipedEquipmentInfo()
    {
        // Both conditions are needed: SetContent calls this for all equipment, but the panel
        // should appear only while the compare action is held.
        if ( _EquipedEquipment == null || !_IsShowCompareInfo)
        {
            HideGameObject(EquipedEquipmentRoot);
            return;
        }

        EquipmentConfigSO equipmentConfig = _ItemManageSystem.GetItemConfig(_EquipedEquipment.ItemID) as EquipmentConfigSO;
        // This call overwrites CurrentItemType with the worn item's type.
        ShowBaseInformation(EquipedEquipmentIcon, EquipedEquipmentNameText, _EquipedEquipment, EquipChaosHint);

        _ItemManageSystem.ShowEquipmentInfo(EquipedEquipmentInformation, _EquipedEquipment, _IsShowDetailInfo);

        ShowRequirementInfo(EquipmentRequireInfo, _ItemManageSystem.GetEquipmentAttributeRequirements(equipmentConfig, _EquipedEquipment), _ItemManageSystem.GetEquipmentLevelRequirement(_EquipedEquipment));

        // Uses the same QualitySprites array as the main panel, indexed by the worn item's
        // quality.
        EquipedQualityIcon.sprite = QualitySprites[(int)(_EquipedEquipment.Quality)];

        IHasPrefix prefixHaser = _EquipedEquipment;
        EquipedPrefixEntryRoot.SetActive(prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0);
        if (prefixHaser != null)
        {
            _ItemManageSystem.ShowStatsEntrys(EquipmentPrefixStatsEntryTexts, prefixHaser.GetPrefixStatsEntries(), StatsPositionType.Prefix, _EquipedEquipment, _IsShowDetailInfo);
        }

        IHasSuffix suffixHaser = _EquipedEquipment;
        EquipedSuffixEntryRoot.SetActive(suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0);
        if (suffixHaser != null)
        {
            _ItemManageSystem.ShowStatsEntrys(EquipmentSuffixStatsEntryTexts, suffixHaser.GetSuffixStatsEntries(), StatsPositionType.Suffix, _EquipedEquipment, _IsShowDetailInfo);
        }

        if (_EquipedEquipment.ChaosStats != null)
        {
            EquipedChaosStatsText.text = _ItemManageSystem.GetStatsEntryString(_EquipedEquipment.ChaosStats, StatsPositionType.Chaos, _EquipedEquipment,_IsShowDetailInfo);
        }


        EquipedStatsEntryInfoHint.SetActive((prefixHaser != null && prefixHaser.GetPrefixStatsEntries().Count > 0) || (suffixHaser != null && suffixHaser.GetSuffixStatsEntries().Count > 0));


        // Hidden first so a worn item without a skill does not keep the previous skill panel.
        EquipmentSkillInfo.SetActive(false);
        if (_EquipedEquipment.EquipmentSkill != null && _EquipedEquipment.EquipmentSkill.SkillID != -1)
        {
            SkillConfigSO skillConfig = _SkillSystem.GetSkillConfig(_EquipedEquipment.EquipmentSkill.SkillID);
            EquipmentSkillIcon.sprite = skillConfig.SkillIcon;
            EquipmentSkillNameText.text = new LocalizedString("SkillTable", skillConfig.SkillName + "_Name").GetLocalizedString() + "  Lv:" + _EquipedEquipment.EquipmentSkill.RealLevel.ToString();
            EquipmentSkillDescriptionText.text = _SkillSystem.GetSkillInfo(_EquipedEquipment.EquipmentSkill);

            EquipmentSkillInfo.SetActive(true);
            ShowSupportGemIcons(EquipmentSupportGemInfo, _EquipedEquipment.EquipmentSkill, _ItemManageSystem.GetEquipmentSkillSupportGemSlotsCount(_EquipedEquipment) + 2);

        }
        // Shown last, after all its parts are filled.
        EquipedEquipmentRoot.SetActive(true);
    }

    /// <summary>
    /// Undoes Awake in reverse: disables the actions, removes the four handlers and frees the
    /// action asset before the base cleanup runs.
    /// </summary>
    void OnDestroy()
    {
        inputActions.Disable();
        inputActions.ItemToolTip.DetailInfo.started -= OnAltPressed;
        inputActions.ItemToolTip.DetailInfo.canceled -= OnAltReleased;
        inputActions.ItemToolTip.CompareInfo.started -= OnShiftPressed;
        inputActions.ItemToolTip.CompareInfo.canceled -= OnShiftReleased;
        inputActions?.Dispose(); // 释放资源
        base.OnDestroy();
    }
}
