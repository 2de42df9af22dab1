/*
 * Runs the pet expedition panel. It reads save data and PetSystem to show the stored rewards, the
 * unlocked expedition slots and the combined properties of the pets in the expedition inventory.
 * It also drives a progress bar whose fill, bubbles and dragon marker follow the offline minutes
 * against the hour limit. OnEnable skips its refreshes until Start has set _PetSystem, so Start
 * does the first full render and later re-enables redo it. Events for reward changes and for
 * expedition inventory changes re-render the matching parts, and Update recomputes the bar every
 * frame.
 */
using System;
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;

public class PetExpeditionView : MonoBehaviour,IController
{
    public InventoryView PetExpeditionInventoryView;
    public Image LockedImage;
    //继续时间奖励物体
    public GameObject ExpeditionRewardObject;
    //继续时间奖励父物体
    public Transform ExpeditionRewardRoot;
    public Transform ExpeditionPropertyRoot;
    public PetPropertyEntryView ExpeditionPropertyTemplate;
    public TextMeshProUGUI NoExpeditionPropertiesText;
    public GameObject RewardInfoPanel;
    public TextMeshProUGUI PossibleRewardsText;
    public TextMeshProUGUI RewardLimitText;
    public Transform LittleDragon;
    public SpriteRenderer ProgressBar;
    public SpriteRenderer ProgressLiquid; // 进度条液体部分
    public SpriteMask ProgressMask;       // 进度条遮罩，用于展示液体/气泡范围
    public ParticleSystem ProgressBubbles; // 进度条中的气泡效果
    public Button StartExpeditionButton;
    public Button EndExpeditionButton;
    public GameObject ExpeditionInteractionMask;

    /// <summary>
    /// Null until Start runs; OnEnable and the locale handler use this to skip work that needs the
    /// system.
    /// </summary>
    PetSystem _PetSystem;
    /// <summary>
    /// Left edge and full-width right edge of the mask, in its parent's local units. They are
    /// measured once, because resizing the mask changes its scale and position and would corrupt a
    /// later measurement.
    /// </summary>
    bool _ProgressMaskBoundsCached;
    float _ProgressMaskLeftX;
    float _ProgressMaskMaxRightX;
    /// <summary>
    /// Property entries built by RefreshExpeditionInfo, which destroys and rebuilds them on every
    /// refresh.
    /// </summary>
    readonly List<PetPropertyEntryView> _ExpeditionPropertyEntries = new List<PetPropertyEntryView>();

    void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a disabled panel ignores locale changes.
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;

        // On the first enable, OnEnable runs before Start, so this is skipped and Start does the
        // refresh instead.
        if (_PetSystem != null)
        {
            RefreshLocalizedContent();
            RefreshPetExpeditionState();
            UpdateLittleDragon();
        }
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    void Start()
    {
        _PetSystem = this.GetSystem<PetSystem>();
        // These handlers are removed only when the GameObject is destroyed, not on disable, so
        // they also run while the panel is hidden.
        this.RegisterEvent<PetExpeditoinRewardModifyEvent>(e =>
        {
            ShowPetExpeditionRewards();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            // Only changes to the expedition inventory affect the property summary.
            if (e.InventoryType != InventoryType.PetExpedition) return;
            RefreshExpeditionInfo();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
        ShowPetExpeditionRewards();
        ShowPetExpeditionSlots();


        var gameData = this.GetModel<GameCoreModel>();
        // Offline minutes are cleared when no rewards are stored, so the bar starts empty in that
        // case.
        if (gameData.GameSaveData.OfflineMinutes != 0 && gameData.GameSaveData.PetExpeditionRewards.Count == 0)
        {
            gameData.GameSaveData.OfflineMinutes = 0;   
        }
        RefreshLocalizedContent();
        RefreshPetExpeditionState();
        UpdateLittleDragon();
        
    }
    /// <summary>
    /// The progress visuals are recomputed every frame rather than in response to an event.
    /// </summary>
    void Update()
    {
        UpdateLittleDragon();
    }

    
    void UpdateLittleDragon()
    {
        if (_PetSystem == null || LittleDragon == null) return;

        var gameData = this.GetModel<GameCoreModel>();
        int currentMinutes = gameData.GameSaveData.OfflineMinutes;
        int maxHours = _PetSystem.GetOfflineLimitHours();

        UpdateLittleDragonProgressEffect(currentMinutes, maxHours);
        AlignLittleDragonToProgressMask();
    }

    /// <summary>
    /// Example: 90 minutes with a 3-hour limit gives 90 / 180 = 0.5. With a 4-unit span the width
    /// is 2, the x scale is 2 divided by the sprite width, and the centre sits at left + 1. The
    /// mask therefore grows rightwards from a fixed left edge.
    /// </summary>
    void UpdateLittleDragonProgressEffect(int currentMinutes, int maxHours)
    {
        if (ProgressMask == null || ProgressMask.sprite == null || ProgressBubbles == null) return;

        CacheProgressMaskBounds();
        
        // Mathf.Max keeps the divisor at least 60, so a limit of 0 or less cannot divide by zero.
        float progress = currentMinutes / ((float)Mathf.Max(1, maxHours) * 60);
        float currentWidth = CalculateProgressWidth(_ProgressMaskMaxRightX - _ProgressMaskLeftX, progress);
        
        var scale = ProgressMask.transform.localScale;
        scale.x = currentWidth / ProgressMask.sprite.bounds.size.x;
        ProgressMask.transform.localScale = scale;
        
        var mask = ProgressMask.transform.localPosition;
        mask.x = _ProgressMaskLeftX + currentWidth / 2f;
        ProgressMask.transform.localPosition = mask;

        var emission = ProgressBubbles.emission;
        // Bubbles emit only while some fill is showing. At zero width, any remaining particles are
        // cleared so none linger over an empty bar.
        bool shouldEmit = currentWidth > 0f;
        emission.enabled = shouldEmit;

        if (shouldEmit)
        {
            if (!ProgressBubbles.isPlaying)
                ProgressBubbles.Play();
        }
        else
        {
            if (ProgressBubbles.particleCount > 0)
                ProgressBubbles.Clear();
        }
    }

    /// <summary>
    /// The mask's sprite bounds are scaled and offset by its current local position. Min and max
    /// keep left below right even with a negative scale. This must run before the first resize,
    /// which it does because UpdateLittleDragonProgressEffect calls it first.
    /// </summary>
    void CacheProgressMaskBounds()
    {
        if (_ProgressMaskBoundsCached) return;

        Bounds maskBounds = ProgressMask.sprite.bounds;
        float maskCenterX = ProgressMask.transform.localPosition.x;
        float maskScaleX = ProgressMask.transform.localScale.x;
        float worldCenterLeft = maskCenterX + maskBounds.min.x * maskScaleX;
        float worldCenterRight = maskCenterX + maskBounds.max.x * maskScaleX;

        _ProgressMaskLeftX = Mathf.Min(worldCenterLeft, worldCenterRight);
        _ProgressMaskMaxRightX = Mathf.Max(worldCenterLeft, worldCenterRight);
        _ProgressMaskBoundsCached = true;
    }

    /// <summary>
    /// A negative span gives 0, and progress is clamped to 0..1, so minutes beyond the limit fill
    /// the bar exactly.
    /// </summary>
    static float CalculateProgressWidth(float maxWidth, float progress)
    {
        return Mathf.Max(0f, maxWidth) * Mathf.Clamp01(progress);
    }

    /// <summary>
    /// Called after the mask is resized, so the dragon sits at the current right edge of the fill.
    /// </summary>
    void AlignLittleDragonToProgressMask()
    {
        if (LittleDragon == null || LittleDragon.parent == null || ProgressMask == null || ProgressMask.sprite == null) return;

        var position = LittleDragon.localPosition;
        position.x = GetProgressMaskRightXInParent(ProgressMask, LittleDragon.parent);
        LittleDragon.localPosition = position;
    }

    /// <summary>
    /// The sprite's max corner is moved to world space and then into the parent's local space, so
    /// this works when the dragon and the mask have different parents.
    /// </summary>
    static float GetProgressMaskRightXInParent(SpriteMask mask, Transform parent)
    {
        Vector3 rightPoint = mask.transform.TransformPoint(mask.sprite.bounds.max);
        return parent.InverseTransformPoint(rightPoint).x;
    }

    /// <summary>
    /// The confirm button calls AddPetExpeditionSlotAmount, which checks gold again itself, so
    /// confirming without enough gold changes nothing.
    /// </summary>
    public void UnlockPetExpeditionSlot()
    {
        SystemManager.instance.ModalWindow.ShowWindow(
            "",
            new LocalizedString("GameInfoTable","IsUnlockSlotWithMoney")
                .GetLocalizedString(_PetSystem.GetUnlockPetExpeditionSlotCost()),
            null,
            new LocalizedString("GameInfoTable","ModalWindowConfirm").GetLocalizedString(),
            "",
            "",
            () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
                AddPetExpeditionSlotAmount();
            },
            () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            });
    }

    public void AddPetExpeditionSlotAmount()
    {
        var itemMangerSystem = this.GetSystem<ItemManageSystem>();
        var cost = _PetSystem.GetUnlockPetExpeditionSlotCost();
        // Returns silently when gold is short, before any gold or slot count changes.
        if (!itemMangerSystem.CheckGoldIsEnough(cost)) return;
        
        itemMangerSystem.ModifySharedCurrency(SharedCurrencyType.Gold,-cost);
        
        var gameSaveData = this.GetModel<GameCoreModel>().GameSaveData;
        gameSaveData.UnlockedPetExpeditionSlotAmount++;
        // Re-rendered so the lock image moves to the new boundary slot.
        ShowPetExpeditionSlots();
    }

    /// <summary>
    /// The same timestamp is used for the reward update and the reset. Progress resets only when
    /// collecting succeeds.
    /// </summary>
    public void GetRewards()
    {
        var now = DateTime.Now;
        _PetSystem.UpdatePetExpeditionRewards(now);

        if (_PetSystem.GetPetExpeditionRewards())
        {
            _PetSystem.ResetPetExpeditionProgress(now);
        }
        ShowPetExpeditionRewards();
        UpdateLittleDragon();
    }

    public void StartPetExpedition()
    {
        var startTime = DateTime.Now;
        // On failure an informational modal is shown; both of its buttons only close it, and the
        // state is not refreshed.
        if (!_PetSystem.StartPetExpedition(startTime))
        {
            SystemManager.instance.ModalWindow.ShowWindow(
                "",
                new LocalizedString("GameInfoTable","PetExpeditionTeamEmpty")
                    .GetLocalizedString(),null,
                new LocalizedString("GameInfoTable","ModalWindowConfirm").GetLocalizedString(), "", "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                });
            return;
        }

        RefreshPetExpeditionState();

        UpdateLittleDragon();
    }

    public void EndPetExpedition()
    {
        var endTime = DateTime.Now;
        // The expedition is stopped first and rewards collected afterwards. The progress reset
        // uses the same endTime, and only when collecting returns true.
        _PetSystem.StopPetExpedition(endTime);
        if (_PetSystem.GetPetExpeditionRewards())
        {
            _PetSystem.ResetPetExpeditionProgress(endTime);
        }
        RefreshPetExpeditionState();
        ShowPetExpeditionRewards();
        UpdateLittleDragon();
    }

    /// <summary>
    /// One flag drives all four objects: the dragon, interaction mask and end button are shown when
    /// active, the start button when inactive. The null checks let any of them be left unassigned.
    /// </summary>
    void RefreshPetExpeditionState()
    {
        var isActive = this.GetModel<GameCoreModel>().GameSaveData.IsPetExpeditionActive;

        if (LittleDragon != null)
        {
            LittleDragon.gameObject.SetActive(isActive);
        }

        if (ExpeditionInteractionMask != null)
        {
            ExpeditionInteractionMask.SetActive(isActive);
        }

        if (StartExpeditionButton != null)
        {
            StartExpeditionButton.gameObject.SetActive(!isActive);
        }

        if (EndExpeditionButton != null)
        {
            EndExpeditionButton.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// The info is rebuilt only when the panel opens, never when it closes.
    /// </summary>
    public void ToggleRewardInfo()
    {
        var shouldShow = !RewardInfoPanel.activeSelf;
        if (shouldShow)
        {
            RefreshExpeditionInfo();
        }

        RewardInfoPanel.SetActive(shouldShow);
    }

    public void ShowPetExpeditionRewards()
    {
        // Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay stable
        // during this loop. The new rewards are added alongside the old children until then.
        for (var i = 0; i < ExpeditionRewardRoot.childCount; i++)
        {
            Destroy(ExpeditionRewardRoot.GetChild(i).gameObject);
        }
        
        var gameSaveData = this.GetModel<GameCoreModel>().GameSaveData;
        
        // One reward object is created per stored reward, in list order.
        for (var i = 0; i < gameSaveData.PetExpeditionRewards.Count; i++)
        {
            var slot= Instantiate(ExpeditionRewardObject, ExpeditionRewardRoot);
            var rewardItem = this.GetModel<GameCoreModel>().GameSaveData.PetExpeditionRewards[i];
            slot.GetComponent<PetExpeditionRewardView>()
                .ShowExpeditionReward(this.GetSystem<ItemManageSystem>().GetItemSlotSprite(rewardItem.Item),
                    rewardItem.Amount);
        }
    }

    void OnSelectedLocaleChanged(Locale locale)
    {
        // Before Start there is no PetSystem, so locale changes are ignored.
        if (_PetSystem == null) return;

        RefreshLocalizedContent();
    }

    void RefreshLocalizedContent()
    {
        // Passing true includes inactive children, so hidden texts are also updated.
        var localizedTexts = GetComponentsInChildren<LocalizedTmpText>(true);
        foreach (var localizedText in localizedTexts)
        {
            localizedText.RefreshText();
        }

        RefreshExpeditionInfo();
    }

    void RefreshExpeditionInfo()
    {
        // counts is indexed by the integer value of PetProperty, which is why the index is cast
        // back to the enum below.
        var properties = GetCurrentExpeditionProperties(out var petCount);
        var counts = PetCultivationRules.CountExpeditionProperties(properties);
        var propertyEntryCount = 0;

        for (var i = 0; i < _ExpeditionPropertyEntries.Count; i++)
        {
            Destroy(_ExpeditionPropertyEntries[i].gameObject);
        }

        _ExpeditionPropertyEntries.Clear();

        // Properties with a zero count get no entry. Each entry is named after its enum value and
        // activated, since it is cloned from the template.
        for (var i = 0; i < counts.Length; i++)
        {
            var amount = counts[i];
            if (amount == 0) continue;

            var entry = Instantiate(ExpeditionPropertyTemplate, ExpeditionPropertyRoot);
            entry.name = ((PetProperty)i).ToString();
            entry.gameObject.SetActive(true);
            entry.SetPetProperty((PetProperty)i, amount);
            _ExpeditionPropertyEntries.Add(entry);
            propertyEntryCount++;
        }

        // The placeholder shows only when no property had a non-zero count.
        NoExpeditionPropertiesText.gameObject.SetActive(propertyEntryCount == 0);

        // With no pets, a fixed message is shown. Otherwise the localized category names are
        // joined with " · ".
        if (petCount == 0)
        {
            PossibleRewardsText.text = new LocalizedString("GameInfoTable",
                "PetExpeditionNoPossibleRewards").GetLocalizedString();
        }
        else
        {
            var categoryKeys = PetCultivationRules.GetExpeditionRewardCategoryKeys(properties);
            var categories = new string[categoryKeys.Length];
            for (var i = 0; i < categoryKeys.Length; i++)
            {
                categories[i] = new LocalizedString("GameInfoTable", categoryKeys[i]).GetLocalizedString();
            }

            PossibleRewardsText.text = string.Join(" · ", categories);
        }

        // The hour limit is passed as the format argument of the localized string.
        RewardLimitText.text = new LocalizedString("GameInfoTable","PetExpeditionRewardLimit")
            .GetLocalizedString(_PetSystem.GetOfflineLimitHours());
    }

    /// <summary>
    /// Only slots holding a Pet count. A pet with null properties still raises petCount but adds no
    /// properties.
    /// </summary>
    List<PetProperty> GetCurrentExpeditionProperties(out int petCount)
    {
        var properties = new List<PetProperty>();
        petCount = 0;

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var expeditionInventory = itemManageSystem.GetInventory(InventoryType.PetExpedition);
        foreach (var slot in expeditionInventory.Slots)
        {
            if (slot.Item is not Pet pet) continue;

            petCount++;
            if (pet.PetProperties != null)
            {
                properties.AddRange(pet.PetProperties);
            }
        }

        return properties;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Slots 0 and 1 are never touched. Example: with 3 unlocked, slots 2 and 3 are shown with the
    /// lock image on slot 3, and slots 4 and above are hidden. Below 2, or at or above the slot
    /// count, the lock image stays hidden.
    /// </summary>
    public void ShowPetExpeditionSlots()
    {
        var unlockedAmount = this.GetSystem<PetSystem>().GetUnlockedPetExpeditionSlotAmount();
        // Hidden first, so it reappears only if the loop reaches the slot equal to the unlocked
        // amount.
        LockedImage.gameObject.SetActive(false);
        for (var i = 2; i < PetExpeditionInventoryView.InventorySlotViews.Length; i++)
        {
            if (i <= unlockedAmount)
            {
                if (i == unlockedAmount)
                {
                    LockedImage.transform.SetParent(PetExpeditionInventoryView.InventorySlotViews[i].transform);
                    LockedImage.transform.localPosition = Vector3.zero;
                    LockedImage.gameObject.SetActive(true);
                }
                PetExpeditionInventoryView.InventorySlotViews[i].ShowItem();
                PetExpeditionInventoryView.InventorySlotViews[i].gameObject.SetActive(true);
            }
            else
            {
                PetExpeditionInventoryView.InventorySlotViews[i].gameObject.SetActive(false);
            }
        }
    }
}
