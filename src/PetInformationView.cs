/*
 * Drives a single pet details panel for one inventory slot. It shows the pet's portrait, name,
 * level, experience, stats, properties, radar chart, skills and passives, and a training sub-panel
 * where material items add training progress and pending training choices can be applied.
 * ShowPetInformation is the entry point: it activates the panel, records the slot and inventory
 * type, and sets the player model's observed pet. InitPetInformation then fills every view,
 * including the training panel and the pooled stat rows of the more-info tab. Framework events
 * repeat that fill while a pet is observed, and OnDisable closes the sub-panels and clears the
 * slot and the observed pet.
 */
using System;
using DG.Tweening;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Pool;
using UnityEngine.UI;

public class PetInformationView : MonoBehaviour, IController
{
    /// <summary>
    /// -1 means no slot is shown. ShowPetInformation sets it and OnDisable resets it. Together with
    /// InventoryType it is the key PetSystem.GetPetStats uses, so stats always come from the slot
    /// rather than from the Pet object passed around.
    /// </summary>
    public int SlotIndex = -1;
    public InventoryType InventoryType;

    /// <summary>
    /// Set by the first Awake, and any later copy destroys its own GameObject. The static entry
    /// point and most instance methods go through this reference instead of this.
    /// </summary>
    public static PetInformationView instance;

    //宠物头像
    public Image PetDisplayImage;

    //宠物名字Text
    public TextMeshProUGUI PetNameText;

    public TextMeshProUGUI PetLevelText;
    public TextMeshProUGUI PetExpText;

    //宠物额外数据文本
    public PetPropertyEntryView[] PetPropertyEntries;

    //宠物属性样式
    public PetAttributeRadarChart PetAttributeRadarChart;
    public SwitchBtn PetMoreInfoBtn;
    public SwitchBtn PetTrainingBtn;

    //宠物技能图标
    public SkillSlotView[] SkillSlotViews;
    public GameObject[] SkillSlotViewRoots;
    public PetSkillBranchView[] PetSkillBranchViews;
    public StatsEntryView[] PetStatsEntryViews;
    public Image PetExpImage;
    public Image PetPassiveDisplay;
    public Image PetAdditionalPassiveDisplay;
    public TextMeshProUGUI PetTrainingLevelText;
    public Image PetTrainingProgressImage;
    public TextMeshProUGUI PetTrainingProgressText;
    public TextMeshProUGUI PetTrainingPointText;
    public Button PetTrainingProgressButton;
    public Button PetTrainingCloseButton;
    public GameObject PetTrainingMaterialPanel;
    public Button PetTrainingMaterialCancelButton;
    public Button[] PetTrainingMaterialButtons;
    public Image[] PetTrainingMaterialIcons;
    public TextMeshProUGUI[] PetTrainingMaterialTexts;
    public GameObject[] PetTrainingMaterialMasks;
    public Button NewStatsButton;
    public GameObject PetTrainingChoicePanel;
    public Button[] PetTrainingChoiceButtons;
    public TextMeshProUGUI[] PetTrainingChoiceTexts;
    public Button PetTrainingChoiceCancelButton;
    public Transform PetTrainingResultContent;
    public GameObject PetTrainingResultTemplate;
    public RectTransform PetTrainingBackground;
    public RectTransform PetTrainingBorder;
    /// <summary>
    /// These count labels are found by name in BindPetTrainingPanel and may stay null;
    /// SetTrainingCountText skips null labels.
    /// </summary>
    TextMeshProUGUI _petTrainingGrowthCountText;
    TextMeshProUGUI _petTrainingPropertyCountText;
    TextMeshProUGUI _petTrainingPassiveCountText;
    /// <summary>
    /// The pet whose choices the choice panel is showing, or null while that panel is hidden.
    /// RefreshPetTrainingPanel compares it by reference to close choices that belong to a different
    /// pet.
    /// </summary>
    Pet _petWithOpenTrainingChoices;
    /// <summary>
    /// The fields below hold the layout baseline in the panel's local space. It is captured once,
    /// on the first UpdatePetTrainingResultLayout, and every later layout is computed from these
    /// originals, so repeated refreshes do not add up shifts.
    /// </summary>
    bool _petTrainingLayoutInitialized;
    Vector2 _newStatsButtonBasePosition;
    float _petTrainingBackgroundTop;
    float _petTrainingBackgroundBottom;
    float _petTrainingBorderTop;
    float _petTrainingBorderBottom;

    [Header("宠物详细信息面板")]
    public TextMeshProUGUI PetMoreInfoText;

    public Image PetMoreDisplayImage;
    public GameObject PetMoreInformationView;
    public GameObject PetTrainingPanel;
    public GameObject PetStatsPrefab;
    public Transform PetStatsObjectsRoot;
    public ScrollRect SkillScrollRect;
    /// <summary>
    /// Pool of stat rows parented under PetStatsObjectsRoot. InitPetMoreInformation releases the
    /// active ones and takes new ones on each refresh.
    /// </summary>
    public IObjectPool<GameObject> PetStatsPrefabPool;
    private ItemManageSystem _ItemManageSystem;
    private PlayerModel _PlayerModel;
    private BuffSystem _BuffSystem;

    /// <summary>
    /// Stats the more-info tab may list. A row is created only for a stat whose value for the pet
    /// is non-zero.
    /// </summary>
    private static readonly StatsType[] InitlizedUnitStats =
    {
        StatsType.MagicDmg_Percent,
        StatsType.PhysicalDmg_Percent,
        StatsType.BaseAtkDmg_Percent,
        StatsType.CastAtkDmg_Percent,
        StatsType.BlockDmgReduction_Percent,
        StatsType.DamageTaken_Percent,
        StatsType.HPRegenPerSec_TenTimes,
        StatsType.MPRegenPerSec_TenTimes,
        StatsType.ShieldRegenSpeedUp_Percent,
        StatsType.MpRegenEnhance_Percent,
        StatsType.HpRegenEnhance_Percent,
        StatsType.LifeSteal_Percent,
        StatsType.ManaSteal_Percent,
        StatsType.PhysicalDmgReduction_Percent,
        StatsType.MagicDmgReduction_Percent,
        StatsType.AllDamage_Percent,
        StatsType.BlockRate_Percent,
        StatsType.Thorns,
        StatsType.FireEffectEnhance_Percent,
        StatsType.IceEffectEnhance_Percent,
        StatsType.ThunderEffectEnhance_Percent,
        StatsType.DarkEffectEnhance_Percent
    };

    public IArchitecture GetArchitecture()
    {
        // The architecture behind every GetSystem, GetModel and RegisterEvent call in this class.
        return GameCore.Interface;
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PlayerModel = this.GetModel<PlayerModel>();
        _BuffSystem = this.GetSystem<BuffSystem>();
        // The two switch buttons act as exclusive tabs, so turning one on turns the other off.
        // PetTrainingBtn is optional, so every use of it is null-checked.
        PetMoreInfoBtn.SetOnAction = () =>
        {
            if (PetTrainingBtn != null) PetTrainingBtn.SetOff();
            PetMoreInformationView.gameObject.SetActive(true);
        };
        PetMoreInfoBtn.SetOffAction = () => { PetMoreInformationView.gameObject.SetActive(false); };
        if (PetTrainingBtn != null)
        {
            PetTrainingBtn.SetOnAction = () =>
            {
                PetMoreInfoBtn.SetOff();
                if (PetTrainingPanel != null) PetTrainingPanel.SetActive(true);
            };
            PetTrainingBtn.SetOffAction = () =>
            {
                if (PetTrainingPanel != null) PetTrainingPanel.SetActive(false);
            };
        }

        // Bind before hiding so the training sub-panels start closed. The panel itself is hidden
        // at the end of Awake until ShowPetInformation activates it.
        if (PetTrainingPanel != null) PetTrainingPanel.SetActive(false);
        BindPetTrainingPanel();
        // Pool callbacks: CreateItem spawns inactive rows under the stats root, OnGet and
        // OnRelease toggle them active, and OnDestroyItem destroys them.
        PetStatsPrefabPool = new ObjectPool<GameObject>(CreateItem, OnGet, OnRelease, OnDestroyItem,
            collectionCheck: true, defaultCapacity: 10, maxSize: 10000);
        gameObject.SetActive(false);
    }


    private void Start()
    {
        // Start runs only when the object first becomes active, so these subscriptions begin with
        // the first ShowPetInformation and end when the GameObject is destroyed. Each handler does
        // nothing while no pet is observed.
        this.RegisterEvent<LevelUpEvent>(e =>
        {
            if (_PlayerModel.CurrentObservePet == null) return;
            InitPetInformation(_PlayerModel.CurrentObservePet);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<PetExpModifyEvent>(e =>
        {
            if (_PlayerModel.CurrentObservePet == null) return;
            // Cast to float before dividing so that, for example, 30 of 120 exp gives 0.25 instead
            // of integer 0.
            PetExpImage.fillAmount = (float)_PlayerModel.CurrentObservePet.Level.CurExp /
                                     _PlayerModel.CurrentObservePet.Level.CurRequiedExp;
            instance.PetExpText.text = GetPetExpStr();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<PetTrainingModifyEvent>(e =>
        {
            // Only a change to the very pet on display, compared by reference, refreshes the
            // panel.
            if (_PlayerModel.CurrentObservePet == null ||
                !ReferenceEquals(_PlayerModel.CurrentObservePet, e.Pet)) return;
            RefreshPetPassiveDisplays(e.Pet);
            InitPetInformation(e.Pet);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<TalentTreeSetEvent>(e =>
        {
            if (_PlayerModel.CurrentObservePet == null) return;
            InitPetInformation(_PlayerModel.CurrentObservePet);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    void OnDisable()
    {
        // Closes both tabs, the material picker and the choice panel, so the next show starts from
        // the summary view.
        PetMoreInfoBtn.SetOff();
        if (PetTrainingBtn != null) PetTrainingBtn.SetOff();
        else if (PetTrainingPanel != null) PetTrainingPanel.SetActive(false);
        if (PetTrainingMaterialPanel != null) PetTrainingMaterialPanel.SetActive(false);
        HidePetTrainingChoices();
        // The slot lock is released when the panel closes, except while the game state is
        // StartScreen.
        if (GameCore.GameState.Value != GameStates.StartScreen)
        {
            // Same argument order as in ShowPetInformation (new slot, old slot, new inventory
            // type, old inventory type), with -1 as the new slot.
            _ItemManageSystem.ModifyLockedSlotIndex(-1, SlotIndex, InventoryType.Inventory, this.InventoryType);
        }

        // Cleared so the event handlers stop refreshing, and so the next ShowPetInformation passes
        // -1 as the old slot.
        SlotIndex = -1;
        _PlayerModel.CurrentObservePet = null;
    }

    /// <summary>
    /// Precondition: Awake has set instance and the slot holds a Pet; with the as cast, any other
    /// item yields null. The old slot and inventory type are captured before being overwritten so
    /// the lock call receives both the previous and the new values.
    /// </summary>
    public static void ShowPetInformation(int slotIndex, InventoryType inventoryType)
    {
        instance.gameObject.SetActive(true);
        var oldSlotIndex = instance.SlotIndex;
        instance.SlotIndex = slotIndex;
        InventoryType oldInventoryType = instance.InventoryType;
        instance.InventoryType = inventoryType;
        instance._PlayerModel.CurrentObservePet =
            instance._ItemManageSystem.GetInventory(instance.InventoryType).Slots[instance.SlotIndex].Item as Pet;
        instance._ItemManageSystem.ModifyLockedSlotIndex(instance.SlotIndex, oldSlotIndex, instance.InventoryType,
            oldInventoryType);
        // Reads the same slot again; this is the object just stored as CurrentObservePet.
        var pet = instance._ItemManageSystem.GetInventory(inventoryType).Slots[instance.SlotIndex].Item as Pet;
        instance.PetExpImage.fillAmount = (float)pet.Level.CurExp / pet.Level.CurRequiedExp;
        instance.RefreshPetPassiveDisplays(pet);
        instance.InitPetInformation(pet);
    }

    void RefreshPetPassiveDisplays(Pet pet)
    {
        // -1 stands for no buff. The additional display gets a real id only when
        // HasAdditionalPassiveBuff is true.
        SetPetPassiveDisplay(PetPassiveDisplay, pet != null ? pet.PassiveBuffID : -1);
        int additionalPassiveBuffId = pet != null && pet.HasAdditionalPassiveBuff ? pet.AdditionalPassiveBuffID : -1;
        SetPetPassiveDisplay(PetAdditionalPassiveDisplay, additionalPassiveBuffId);
    }

    void SetPetPassiveDisplay(Image display, int passiveBuffId)
    {
        if (display == null) return;
        // For -1 the sprite is cleared and the image hidden. Otherwise the icon comes from the
        // buff's scriptable object.
        display.sprite = passiveBuffId == -1 ? null : _BuffSystem.GetBuffSO(passiveBuffId).Icon;
        display.gameObject.SetActive(passiveBuffId != -1);
    }

    public void InitPetInformation(Pet pet)
    {
        // Stats are looked up by SlotIndex and InventoryType, not from the pet argument, so both
        // fields must already point at this pet's slot.
        var petStats = this.GetSystem<PetSystem>().GetPetStats(SlotIndex, this.InventoryType);
        //设置宠物信息
        var petConfig = instance._ItemManageSystem.GetItemConfig(pet.ItemID) as PetConfigSO;
        //设置宠物头像
        instance.PetDisplayImage.sprite = petConfig.ItemIcon;
        //设置宠物名字
        instance.PetNameText.text =
            new LocalizedString("ItemTable", pet.ItemName + "_Name").GetLocalizedString();
        //设置宠物等级
        instance.PetLevelText.text = "Lv:" + pet.Level.CurLevel;
        // GetPetExpStr reads CurrentObservePet, not the pet argument.
        instance.PetExpText.text = GetPetExpStr();
        // Also rebuilds the training results and resizes the training background.
        instance.RefreshPetTrainingPanel(pet);
        //设置宠物状态
        for (int i = 0; i < PetStatsEntryViews.Length; i++)
        {
            PetStatsEntryViews[i].SetUnitStats(petStats, PetStatsEntryViews[i].StatsType);
        }

        // The first PetProperties.Length entries are filled and shown, and the rest are hidden.
        // With 4 entries and 2 properties, entries 0 and 1 show and entries 2 and 3 hide. Extra
        // properties beyond the entry count are not shown.
        for (int i = 0; i < instance.PetPropertyEntries.Length; i++)
        {
            if (i < pet.PetProperties.Length)
            {
                instance.PetPropertyEntries[i].SetPetProperty(pet.PetProperties[i], 1);
                instance.PetPropertyEntries[i].gameObject.SetActive(true);
            }
            else
            {
                instance.PetPropertyEntries[i].gameObject.SetActive(false);
            }
        }

        //设置宠物属性图
        instance.PetAttributeRadarChart.SetPetAttributeRadarChart(pet.PetStatsGrowthLevels);
        // Each skill slot's root is shown only if its icon is active after refreshing.
        // SkillSlotViewRoots must be at least as long as SkillSlotViews.
        for (int i = 0; i < SkillSlotViews.Length; i++)
        {
            SkillSlotViews[i].RefreshSkillData();
            SkillSlotViewRoots[i].SetActive(SkillSlotViews[i].SkillIcon.gameObject.activeSelf);
        }

        for (int i = 0; i < PetSkillBranchViews.Length; i++)
        {
            // Each branch view receives the pet and its own index.
            PetSkillBranchViews[i].ShowPetSkillView(pet, i);
        }

        // Must run after the portrait is set above, because the more-info header copies that
        // sprite.
        instance.InitPetMoreInformation(pet);
    }

    public void InitPetMoreInformation(Pet pet)
    {
        var petStats = this.GetSystem<PetSystem>().GetPetStats(SlotIndex, this.InventoryType);

        // Only active rows are released. Inactive children are already in the pool, and with
        // collectionCheck on, releasing them again would throw.
        for (int i = 0; i < PetStatsObjectsRoot.childCount; i++)
        {
            if (PetStatsObjectsRoot.GetChild(i).gameObject.activeSelf)
                PetStatsPrefabPool.Release(PetStatsObjectsRoot.GetChild(i).gameObject);
        }

        //设置宠物头像
        instance.PetMoreDisplayImage.sprite = instance.PetDisplayImage.sprite;
        //设置宠物名字
        instance.PetMoreInfoText.text =
            new LocalizedString("ItemTable", pet.ItemName + "_Name").GetLocalizedString() + "   " + "Lv:" +
            pet.Level.CurLevel;
        // Takes one pooled row for each listed stat with a non-zero value and binds it to that
        // stat.
        foreach (var statsType in InitlizedUnitStats)
        {
            if (petStats.GetStatsValue(statsType) != 0)
            {
                PetStatsPrefabPool.Get().GetComponent<StatsEntryView>().SetUnitStats(petStats, statsType);
            }
        }
    }

    /// <summary>
    /// Requires CurrentObservePet. The ExpHelp pattern receives current and required exp as its two
    /// arguments.
    /// </summary>
    public string GetPetExpStr()
    {
        return new LocalizedString("GameInfoTable", "ExpHelp").GetLocalizedString(
            _PlayerModel.CurrentObservePet.Level.CurExp, _PlayerModel.CurrentObservePet.Level.CurRequiedExp);
    }

    /// <summary>
    /// Switching through the tab button runs its on-action. Scroll position 1 puts the skill list
    /// at its top.
    /// </summary>
    public void ShowPetMoreInfoPanel()
    {
        if (PetTrainingBtn != null) PetTrainingBtn.SetOff();
        if (PetMoreInfoBtn != null) PetMoreInfoBtn.SetOn();
        else PetMoreInformationView.SetActive(true);
        SkillScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Opens the material picker only while the rules still allow more progress; otherwise it shows
    /// the PetTrainingLevelMax hint.
    /// </summary>
    public void ShowTrainingMaterialPanel()
    {
        if (_PlayerModel.CurrentObservePet == null) return;
        if (!PetCultivationRules.CanAddTrainingProgress(_PlayerModel.CurrentObservePet.TrainingProgress))
        {
            ShowPetTrainingHint("PetTrainingLevelMax");
            return;
        }

        if (PetTrainingMaterialPanel != null) PetTrainingMaterialPanel.SetActive(true);
        RefreshTrainingMaterialButtons();
    }

    /// <summary>
    /// The button index selects both the material item id and the progress it grants, and an index
    /// outside the id list is ignored. If PetSystem rejects the addition, the hint uses the rules'
    /// reject key, or PetTrainingMaterialNotEnough when that key is empty.
    /// </summary>
    public void SelectTrainingMaterial(int index)
    {
        if (_PlayerModel.CurrentObservePet == null) return;
        var itemIds = PetCultivationRules.GetTrainingMaterialItemIds();
        if (index < 0 || index >= itemIds.Length) return;
        int itemId = itemIds[index];
        int progress = PetCultivationRules.GetTrainingMaterialProgressByIndex(index);
        if (!this.GetSystem<PetSystem>().AddPetTrainingProgress(_PlayerModel.CurrentObservePet, itemId, progress))
        {
            string rejectKey = PetCultivationRules.GetTrainingProgressRejectKey(_PlayerModel.CurrentObservePet.TrainingProgress);
            ShowPetTrainingHint(string.IsNullOrEmpty(rejectKey) ? "PetTrainingMaterialNotEnough" : rejectKey);
            return;
        }

        // Holding either Control key keeps the picker open so several materials can be used in a
        // row.
        if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)) HideTrainingMaterialPanel();
        RefreshPetTrainingPanel(_PlayerModel.CurrentObservePet);
    }

    public void HideTrainingMaterialPanel()
    {
        // Also hides the item tooltip, so none stays on screen after the picker closes.
        CommonToolTip<ItemConfigSO>.HideToolTip();
        if (PetTrainingMaterialPanel != null) PetTrainingMaterialPanel.SetActive(false);
    }

    /// <summary>
    /// Choice data is normalized before choices are fetched or created. NewStatsButton shows only
    /// while pending choices exist, and an open choice panel for a different pet is closed.
    /// </summary>
    void RefreshPetTrainingPanel(Pet pet)
    {
        if (pet == null) return;
        var petSystem = this.GetSystem<PetSystem>();
        petSystem.NormalizeTrainingChoiceData(pet);
        var choices = petSystem.GetOrCreateTrainingChoices(pet);
        if (NewStatsButton != null) NewStatsButton.gameObject.SetActive(choices.Count > 0);
        if (PetTrainingChoicePanel != null && PetTrainingChoicePanel.activeSelf &&
            !ReferenceEquals(_petWithOpenTrainingChoices, pet))
        {
            HidePetTrainingChoices();
        }

        // Results are rebuilt before layout because the layout depends on the row count and on the
        // NewStatsButton visibility set above.
        int resultCount = RefreshPetTrainingResults(pet);
        UpdatePetTrainingResultLayout(resultCount);
        if (PetTrainingLevelText != null)
        {
            // The training level is shown against 3, the top level this method treats as full.
            PetTrainingLevelText.text = new LocalizedString("GameInfoTable", "PetTrainingLevel")
                .GetLocalizedString(pet.TrainingProgress.Level, 3);
        }

        if (PetTrainingProgressImage != null)
        {
            int required = PetCultivationRules.GetRequiredTrainingProgress(pet.TrainingProgress.Level);
            // At level 3 or above the bar is full; otherwise progress is divided by the
            // requirement, so 40 of 100 gives 0.4.
            float amount = pet.TrainingProgress.Level >= 3
                ? 1f
                : (float)pet.TrainingProgress.Progress / required;
            SetTrainingProgressFill(amount);
        }

        if (PetTrainingProgressText != null)
        {
            // At the top level the text shows required/required, so it reads as complete.
            int required = PetCultivationRules.GetRequiredTrainingProgress(pet.TrainingProgress.Level);
            PetTrainingProgressText.text = new LocalizedString("GameInfoTable", "PetTrainingProgress")
                .GetLocalizedString(
                    pet.TrainingProgress.Level >= 3
                        ? required
                        : pet.TrainingProgress.Progress,
                    required
                );
        }

        if (PetTrainingPointText != null)
        {
            // Shows available training points out of 3.
            PetTrainingPointText.text = new LocalizedString("GameInfoTable", "PetTrainingPointInfo")
                .GetLocalizedString(
                    PetCultivationRules.GetAvailableTrainingPointCount(pet.TrainingProgress),
                    3);
        }

        // Counts are shown against fixed maxima: 2 growth, 1 property, 1 passive.
        SetTrainingCountText(_petTrainingGrowthCountText, pet.TrainingProgress.GrowthCount, 2);
        SetTrainingCountText(_petTrainingPropertyCountText, pet.TrainingProgress.PropertyCount, 1);
        SetTrainingCountText(_petTrainingPassiveCountText, pet.TrainingProgress.PassiveCount, 1);
        // Runs last so the buttons reflect the progress after any change.
        RefreshTrainingMaterialButtons();
    }

    /// <summary>
    /// Walks the indices present in both the button array and the id list. A button is interactable
    /// only with an observed pet, room for more progress and at least one item owned. The mask
    /// depends on the item amount alone. The optional arrays are length- and null-checked per
    /// element.
    /// </summary>
    void RefreshTrainingMaterialButtons()
    {
        if (PetTrainingMaterialButtons == null) return;
        var itemIds = PetCultivationRules.GetTrainingMaterialItemIds();
        for (int i = 0; i < PetTrainingMaterialButtons.Length && i < itemIds.Length; i++)
        {
            int itemId = itemIds[i];
            var config = _ItemManageSystem.GetItemConfig(itemId);
            int amount = _ItemManageSystem.GetMaterialAmount(itemId);
            bool interactable = _PlayerModel.CurrentObservePet != null &&
                                PetCultivationRules.CanAddTrainingProgress(_PlayerModel.CurrentObservePet
                                    .TrainingProgress) && amount > 0;
            if (PetTrainingMaterialButtons[i] != null)
                PetTrainingMaterialButtons[i].interactable = interactable;
            if (PetTrainingMaterialMasks != null && i < PetTrainingMaterialMasks.Length &&
                PetTrainingMaterialMasks[i] != null)
                PetTrainingMaterialMasks[i].SetActive(amount <= 0);
            if (PetTrainingMaterialIcons != null && i < PetTrainingMaterialIcons.Length &&
                PetTrainingMaterialIcons[i] != null && config != null)
                PetTrainingMaterialIcons[i].sprite = config.ItemIcon;
            if (PetTrainingMaterialTexts != null && i < PetTrainingMaterialTexts.Length &&
                PetTrainingMaterialTexts[i] != null)
                PetTrainingMaterialTexts[i].text = amount.ToString();
        }
    }

    /// <summary>
    /// Inspector references win; missing ones are looked up by exact name with a depth-first search
    /// under PetTrainingPanel. Without a training panel nothing is bound.
    /// </summary>
    void BindPetTrainingPanel()
    {
        if (PetTrainingPanel == null) return;
        PetTrainingProgressImage = PetTrainingProgressImage != null
            ? PetTrainingProgressImage
            : FindChildComponent<Image>(PetTrainingPanel.transform, "PetTrainingProgressFill");
        PetTrainingProgressText = PetTrainingProgressText != null
            ? PetTrainingProgressText
            : FindChildComponent<TextMeshProUGUI>(PetTrainingPanel.transform, "PetTrainingProgressText");
        PetTrainingPointText = PetTrainingPointText != null
            ? PetTrainingPointText
            : FindChildComponent<TextMeshProUGUI>(PetTrainingPanel.transform, "PetTrainingPointText");
        PetTrainingProgressButton = PetTrainingProgressButton != null
            ? PetTrainingProgressButton
            : FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingProgressButton");
        PetTrainingCloseButton = PetTrainingCloseButton != null
            ? PetTrainingCloseButton
            : FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingCloseButton");
        PetTrainingMaterialPanel = PetTrainingMaterialPanel != null
            ? PetTrainingMaterialPanel
            : FindChild(PetTrainingPanel.transform, "PetTrainingMaterialPanel")?.gameObject;
        PetTrainingMaterialCancelButton = PetTrainingMaterialCancelButton != null
            ? PetTrainingMaterialCancelButton
            : FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingMaterialCancelButton");
        // All three labels share one child name, so each search starts at its own train button. A
        // missing button gives a null root and therefore a null label.
        _petTrainingGrowthCountText = FindChildComponent<TextMeshProUGUI>(
            FindChild(PetTrainingPanel.transform, "TrainGrowthButton"), "PetTrainingCountText (1)");
        _petTrainingPropertyCountText = FindChildComponent<TextMeshProUGUI>(
            FindChild(PetTrainingPanel.transform, "TrainPropertyButton"), "PetTrainingCountText (1)");
        _petTrainingPassiveCountText = FindChildComponent<TextMeshProUGUI>(
            FindChild(PetTrainingPanel.transform, "TrainPassiveButton"), "PetTrainingCountText (1)");
        // The fallback arrays always hold three entries, named 0 to 2. Any entry may be null if
        // its object is not found.
        if (PetTrainingMaterialButtons == null || PetTrainingMaterialButtons.Length == 0)
        {
            PetTrainingMaterialButtons = new[]
            {
                FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingMaterialButton0"),
                FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingMaterialButton1"),
                FindChildComponent<Button>(PetTrainingPanel.transform, "PetTrainingMaterialButton2")
            };
        }

        if (PetTrainingMaterialIcons == null || PetTrainingMaterialIcons.Length == 0)
        {
            PetTrainingMaterialIcons = new[]
            {
                FindChildComponent<Image>(PetTrainingPanel.transform, "PetTrainingMaterialIcon0"),
                FindChildComponent<Image>(PetTrainingPanel.transform, "PetTrainingMaterialIcon1"),
                FindChildComponent<Image>(PetTrainingPanel.transform, "PetTrainingMaterialIcon2")
            };
        }

        if (PetTrainingMaterialTexts == null || PetTrainingMaterialTexts.Length == 0)
        {
            PetTrainingMaterialTexts = new[]
            {
                FindChildComponent<TextMeshProUGUI>(PetTrainingPanel.transform, "PetTrainingMaterialText0"),
                FindChildComponent<TextMeshProUGUI>(PetTrainingPanel.transform, "PetTrainingMaterialText1"),
                FindChildComponent<TextMeshProUGUI>(PetTrainingPanel.transform, "PetTrainingMaterialText2")
            };
        }

        if (PetTrainingMaterialMasks == null || PetTrainingMaterialMasks.Length == 0)
        {
            PetTrainingMaterialMasks = new[]
            {
                FindChild(PetTrainingPanel.transform, "PetTrainingMaterialMask0")?.gameObject,
                FindChild(PetTrainingPanel.transform, "PetTrainingMaterialMask1")?.gameObject,
                FindChild(PetTrainingPanel.transform, "PetTrainingMaterialMask2")?.gameObject
            };
        }

        // Removing before adding keeps a single listener even if binding runs more than once.
        if (PetTrainingProgressButton != null)
        {
            PetTrainingProgressButton.onClick.RemoveListener(ShowTrainingMaterialPanel);
            PetTrainingProgressButton.onClick.AddListener(ShowTrainingMaterialPanel);
        }

        if (PetTrainingCloseButton != null)
        {
            PetTrainingCloseButton.onClick.RemoveListener(ClosePetTrainingPanel);
            PetTrainingCloseButton.onClick.AddListener(ClosePetTrainingPanel);
        }

        if (PetTrainingMaterialCancelButton != null)
        {
            PetTrainingMaterialCancelButton.onClick.RemoveListener(HideTrainingMaterialPanel);
            PetTrainingMaterialCancelButton.onClick.AddListener(HideTrainingMaterialPanel);
        }

        if (NewStatsButton != null)
        {
            NewStatsButton.onClick.RemoveListener(ShowPetTrainingChoices);
            NewStatsButton.onClick.AddListener(ShowPetTrainingChoices);
        }

        if (PetTrainingChoiceCancelButton != null)
        {
            PetTrainingChoiceCancelButton.onClick.RemoveListener(HidePetTrainingChoices);
            PetTrainingChoiceCancelButton.onClick.AddListener(HidePetTrainingChoices);
        }

        // Only the first two choice buttons are wired, to fixed indices 0 and 1.
        if (PetTrainingChoiceButtons != null && PetTrainingChoiceButtons.Length >= 2)
        {
            PetTrainingChoiceButtons[0].onClick.RemoveListener(SelectPetTrainingChoice0);
            PetTrainingChoiceButtons[0].onClick.AddListener(SelectPetTrainingChoice0);
            PetTrainingChoiceButtons[1].onClick.RemoveListener(SelectPetTrainingChoice1);
            PetTrainingChoiceButtons[1].onClick.AddListener(SelectPetTrainingChoice1);
        }

        HidePetTrainingChoices();
        if (PetTrainingMaterialPanel != null) PetTrainingMaterialPanel.SetActive(false);
        // The index copy gives each lambda its own value; capturing i would leave every button
        // using the loop's final value. RemoveAllListeners clears only listeners added at runtime.
        for (int i = 0; PetTrainingMaterialButtons != null && i < PetTrainingMaterialButtons.Length; i++)
        {
            if (PetTrainingMaterialButtons[i] == null) continue;
            int index = i;
            PetTrainingMaterialButtons[i].onClick.RemoveAllListeners();
            PetTrainingMaterialButtons[i].onClick.AddListener(() => SelectTrainingMaterial(index));
        }
    }

    /// <summary>
    /// Shows one button per pending choice and hides any button beyond choices.Count. The panel
    /// opens only if at least one choice exists. PetTrainingChoiceTexts must cover every shown
    /// button.
    /// </summary>
    public void ShowPetTrainingChoices()
    {
        var pet = _PlayerModel.CurrentObservePet;
        if (pet == null || PetTrainingChoicePanel == null) return;
        var choices = this.GetSystem<PetSystem>().GetOrCreateTrainingChoices(pet);
        for (int i = 0; i < PetTrainingChoiceButtons.Length; i++)
        {
            bool hasChoice = i < choices.Count;
            PetTrainingChoiceButtons[i].gameObject.SetActive(hasChoice);
            if (hasChoice) PetTrainingChoiceTexts[i].text = GetPetTrainingChoiceText(choices[i]);
        }

        // Recorded so that a later refresh for another pet closes these choices.
        _petWithOpenTrainingChoices = pet;
        PetTrainingChoicePanel.SetActive(choices.Count > 0);
    }

    public void SelectPetTrainingChoice(int index)
    {
        var pet = _PlayerModel.CurrentObservePet;
        // If ApplyTrainingChoice returns false, nothing changes and the panel stays open.
        if (pet == null || !this.GetSystem<PetSystem>().ApplyTrainingChoice(pet, index)) return;
        HidePetTrainingChoices();
        RefreshPetTrainingPanel(pet);
    }

    public void HidePetTrainingChoices()
    {
        if (PetTrainingChoicePanel != null) PetTrainingChoicePanel.SetActive(false);
        _petWithOpenTrainingChoices = null;
    }

    void SelectPetTrainingChoice0()
    {
        SelectPetTrainingChoice(0);
    }

    void SelectPetTrainingChoice1()
    {
        SelectPetTrainingChoice(1);
    }

    /// <summary>
    /// Every child except the template is hidden at once and then destroyed, since Destroy only
    /// takes effect later in the frame. One row is cloned per applied choice with non-empty text,
    /// and skipped choices are not counted. The list is hidden when no row is created.
    /// </summary>
    int RefreshPetTrainingResults(Pet pet)
    {
        if (PetTrainingResultContent == null || PetTrainingResultTemplate == null) return 0;
        PetTrainingResultTemplate.SetActive(false);
        for (int i = PetTrainingResultContent.childCount - 1; i >= 0; i--)
        {
            var child = PetTrainingResultContent.GetChild(i);
            if (child.gameObject == PetTrainingResultTemplate) continue;
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        int resultCount = 0;
        foreach (var choice in pet.AppliedTrainingChoices)
        {
            string text = GetPetTrainingChoiceText(choice);
            if (string.IsNullOrEmpty(text)) continue;
            var resultObject = Instantiate(PetTrainingResultTemplate, PetTrainingResultContent, false);
            resultObject.GetComponentInChildren<TextMeshProUGUI>(true).text = text;
            resultObject.SetActive(true);
            resultCount++;
        }

        PetTrainingResultContent.gameObject.SetActive(resultCount > 0);
        return resultCount;
    }

    /// <summary>
    /// Height is vertical padding plus row height times the count plus spacing between rows. With
    /// padding 10, rows 30 high, spacing 5 and 3 rows: 10 + 90 + 10 = 110. Zero rows give 0.
    /// </summary>
    float GetPetTrainingResultListHeight(int resultCount)
    {
        if (resultCount <= 0) return 0f;
        var template = PetTrainingResultTemplate.GetComponent<RectTransform>();
        var layoutGroup = PetTrainingResultContent.GetComponent<VerticalLayoutGroup>();
        return layoutGroup.padding.vertical + template.rect.height * resultCount +
               layoutGroup.spacing * (resultCount - 1);
    }

    void UpdatePetTrainingResultLayout(int resultCount)
    {
        // Every layout object must be present; otherwise the layout is left untouched.
        if (NewStatsButton == null || PetTrainingResultContent == null || PetTrainingResultTemplate == null ||
            PetTrainingBackground == null || PetTrainingBorder == null || PetTrainingPanel == null) return;
        var panel = PetTrainingPanel.transform as RectTransform;
        var resultContent = PetTrainingResultContent as RectTransform;
        var newStatsButton = NewStatsButton.GetComponent<RectTransform>();
        if (!_petTrainingLayoutInitialized)
        {
            _newStatsButtonBasePosition = newStatsButton.anchoredPosition;
            _petTrainingBackgroundTop = GetRectTopInPanel(PetTrainingBackground, panel);
            _petTrainingBackgroundBottom = GetRectBottomInPanel(PetTrainingBackground, panel);
            _petTrainingBorderTop = GetRectTopInPanel(PetTrainingBorder, panel);
            _petTrainingBorderBottom = GetRectBottomInPanel(PetTrainingBorder, panel);
            _petTrainingLayoutInitialized = true;
        }

        float resultListHeight = GetPetTrainingResultListHeight(resultCount);
        // The list gets its exact height, and NewStatsButton moves down from its original position
        // by that amount, so 110 puts it 110 units below its base.
        resultContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, resultListHeight);
        newStatsButton.anchoredPosition =
            new Vector2(_newStatsButtonBasePosition.x, _newStatsButtonBasePosition.y - resultListHeight);
        // Finds the lowest bottom, in panel space, among the visible progress button, result list
        // and NewStatsButton. If none is visible, the layout is left as is.
        float lowestContentBottom = float.PositiveInfinity;
        if (PetTrainingProgressButton != null && PetTrainingProgressButton.gameObject.activeSelf)
        {
            lowestContentBottom = GetRectBottomInPanel(PetTrainingProgressButton.GetComponent<RectTransform>(), panel);
        }

        if (PetTrainingResultContent.gameObject.activeSelf)
        {
            lowestContentBottom = Mathf.Min(lowestContentBottom, GetRectBottomInPanel(resultContent, panel));
        }

        if (NewStatsButton.gameObject.activeSelf)
        {
            lowestContentBottom = Mathf.Min(lowestContentBottom, GetRectBottomInPanel(newStatsButton, panel));
        }

        if (float.IsPositiveInfinity(lowestContentBottom)) return;

        // The background keeps its original top and ends 20 units below the lowest content. The
        // border keeps its original top and its bottom moves by the same amount: a background
        // bottom going from -300 to -350 is an offset of 50, so a border bottom at -320 becomes
        // -370.
        const float bottomPadding = 20f;
        float backgroundBottom = lowestContentBottom - bottomPadding;
        float backgroundOffset = _petTrainingBackgroundBottom - backgroundBottom;
        SetRectTopAndBottomInPanel(
            PetTrainingBackground, panel, _petTrainingBackgroundTop, backgroundBottom);
        SetRectTopAndBottomInPanel(
            PetTrainingBorder, panel,
            _petTrainingBorderTop, _petTrainingBorderBottom - backgroundOffset);
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in order; index 1 is
    /// the top-left, converted into the panel's local y.
    /// </summary>
    static float GetRectTopInPanel(RectTransform rectTransform, RectTransform panel)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return panel.InverseTransformPoint(corners[1]).y;
    }

    /// <summary>
    /// Index 0 is the bottom-left corner.
    /// </summary>
    static float GetRectBottomInPanel(RectTransform rectTransform, RectTransform panel)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return panel.InverseTransformPoint(corners[0]).y;
    }

    /// <summary>
    /// Scales the rect's own height by the ratio of target to current panel-space height, so
    /// differing parent scales are handled. If the rect is 100 high but measures 200 in the panel,
    /// a target of 300 makes it 150. A zero current height returns early to avoid dividing by it.
    /// </summary>
    static void SetRectTopAndBottomInPanel(
        RectTransform rectTransform, RectTransform panel, float top, float bottom)
    {
        float currentHeight = GetRectTopInPanel(rectTransform, panel) -
                              GetRectBottomInPanel(rectTransform, panel);
        if (Mathf.Approximately(currentHeight, 0f)) return;

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            rectTransform.rect.height * (top - bottom) / currentHeight);
        // After resizing, the top is measured again and the remaining panel-space gap is converted
        // into the parent's space before being added to anchoredPosition.
        float shiftInPanel = top - GetRectTopInPanel(rectTransform, panel);
        var shiftInPanelVector = panel.TransformVector(0f, shiftInPanel, 0f);
        float shiftInParent =
            rectTransform.parent.InverseTransformVector(shiftInPanelVector).y;
        rectTransform.anchoredPosition += new Vector2(0f, shiftInParent);
    }

    /// <summary>
    /// Growth text uses the growth type's enum name plus a suffix, and the label for the new level.
    /// Property text uses the property's name. Passive text is produced only for ids
    /// IsPetPassiveBuff accepts. Rejected passives and unknown types return an empty string, which
    /// RefreshPetTrainingResults skips.
    /// </summary>
    string GetPetTrainingChoiceText(PetTrainingChoice choice)
    {
        switch (choice.Type)
        {
            case PetTrainingType.Growth:
            {
                string growthName = new LocalizedString("GameInfoTable",
                        ((PetStatsGrowthType)choice.GrowthIndex) + "_PetAttrGrowthName")
                    .GetLocalizedString();
                return new LocalizedString("GameInfoTable", "PetTrainingResultGrowth").GetLocalizedString(
                    growthName, PetCultivationRules.GetPetStatsGrowthLabel(choice.NewGrowthLevel));
            }
            case PetTrainingType.Property:
            {
                string propertyName = new LocalizedString("GameInfoTable", choice.Property + "_PetPropName")
                    .GetLocalizedString();
                return new LocalizedString("GameInfoTable", "PetTrainingResultProperty")
                    .GetLocalizedString(propertyName);
            }
            case PetTrainingType.Passive:
            {
                if (!BattleManageSystem.IsPetPassiveBuff(choice.PassiveBuffId)) return string.Empty;
                string passiveName = new LocalizedString("BuffTable",
                        _BuffSystem.GetBuffSO(choice.PassiveBuffId).Config.BuffName + "_Name")
                    .GetLocalizedString();
                return new LocalizedString("GameInfoTable", "PetTrainingResultPassive")
                    .GetLocalizedString(passiveName);
            }
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Going through the switch button runs its off-action. The fallback requires PetTrainingPanel
    /// to be set.
    /// </summary>
    private void ClosePetTrainingPanel()
    {
        if (PetTrainingBtn != null) PetTrainingBtn.SetOff();
        else PetTrainingPanel.SetActive(false);
    }

    /// <summary>
    /// Pre-order depth-first search, with the root itself checked first. Returns the first exact
    /// name match or null.
    /// </summary>
    Transform FindChild(Transform root, string childName)
    {
        if (root.name == childName) return root;
        for (int i = 0; i < root.childCount; i++)
        {
            var child = FindChild(root.GetChild(i), childName);
            if (child != null) return child;
        }

        return null;
    }

    /// <summary>
    /// A null root, a missing child or a missing component each give null.
    /// </summary>
    T FindChildComponent<T>(Transform root, string childName) where T : Component
    {
        if (root == null) return null;
        var child = FindChild(root, childName);
        return child == null ? null : child.GetComponent<T>();
    }

    void SetTrainingCountText(TextMeshProUGUI text, int count, int max)
    {
        if (text != null) text.text = count + "/" + max;
    }

    /// <summary>
    /// Sets fillAmount and also stretches the rect from the left edge across the clamped fraction
    /// of its parent, with offsets zeroed. At 0.4 the rect spans the left 40%. Values outside 0 to
    /// 1 are clamped first.
    /// </summary>
    void SetTrainingProgressFill(float amount)
    {
        float clampedAmount = Mathf.Clamp01(amount);
        PetTrainingProgressImage.fillAmount = clampedAmount;
        var rect = PetTrainingProgressImage.rectTransform;
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(clampedAmount, 1f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    void ShowTrainFailedHint(Pet pet, PetTrainingType type)
    {
        // Falls back to PetTrainingEffectUnavailable when the rules give no specific reason.
        string reason = PetCultivationRules.GetTrainingEffectRejectKey(pet.TrainingProgress, type);
        if (string.IsNullOrEmpty(reason)) reason = "PetTrainingEffectUnavailable";
        ShowPetTrainingHint(reason);
    }

    void ShowPetTrainingHint(string key)
    {
        // Modal with the localized message and a confirm label; both callbacks just close the
        // window.
        SystemManager.instance.ModalWindow.ShowWindow("",
            new LocalizedString("GameInfoTable", key).GetLocalizedString(), null,
            new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "",
            () => { SystemManager.instance.ModalWindow.ClosePanel(); },
            () => { SystemManager.instance.ModalWindow.ClosePanel(); });
    }

    public void ClosePetInfoPanel()
    {
        // Hiding triggers OnDisable, which resets the slot and the observed pet.
        instance.gameObject.SetActive(false);
    }

    public void ShowPetPassiveHint()
    {
        // Describes the observed pet's main passive using the BuffName + "_Desc" key.
        CommonToolTip<string>.ShowToolTip(
            new LocalizedString("BuffTable",
                _BuffSystem.GetBuffSO(_PlayerModel.CurrentObservePet.PassiveBuffID).Config.BuffName + "_Desc")
                .GetLocalizedString());
    }

    public void ShowPetAdditionalPassiveHint()
    {
        // Returns without a tooltip when no pet is observed or it has no additional passive.
        if (_PlayerModel.CurrentObservePet == null || !_PlayerModel.CurrentObservePet.HasAdditionalPassiveBuff) return;
        int buffId = _PlayerModel.CurrentObservePet.AdditionalPassiveBuffID;
        CommonToolTip<string>.ShowToolTip(
            new LocalizedString("BuffTable", _BuffSystem.GetBuffSO(buffId).Config.BuffName + "_Desc")
                .GetLocalizedString());
    }

    public void HidePetPassiveHint()
    {
        CommonToolTip<string>.HideToolTip();
    }

    GameObject CreateItem()
    {
        // New rows are created inactive under the stats root, which is how InitPetMoreInformation
        // later finds them among that root's children.
        GameObject go = Instantiate(PetStatsPrefab, PetStatsObjectsRoot, false);
        go.SetActive(false);
        return go;
    }

    // 获取对象（从池中）
    void OnGet(GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    // 释放对象（返回池中）
    void OnRelease(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    // 销毁对象（池清空时）
    void OnDestroyItem(GameObject gameObject)
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Clear runs OnDestroyItem for the rows still in the pool.
        PetStatsPrefabPool.Clear();
    }
}
