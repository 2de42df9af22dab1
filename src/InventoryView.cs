/*
 * Shows one inventory-like container, chosen by InventoryType, as a row of slot views. Start wires
 * each slot view to this parent and subscribes to architecture events. Slot modifications are
 * mapped from model slot indices to view indices, and tier-hide or sale-preview events redraw the
 * slots. Repository and Inventory views show one page of the model at a time. The current page
 * lives in PlayerModel and is changed through SwitchInventoryIdx from the toggles. SupportGem
 * views show a number of slots that depends on the skill-stone level. A capacity label counts
 * occupied slots in the batch range and refreshes on page switches, slot changes, enable and
 * locale changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using MoreMountains.Tools;
using QFramework;
using DG.Tweening;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class InventoryView : MonoBehaviour, IController
{
    public int CurrentInventoryIdx;
    public ToggleEntry[] InventoryToggles;
    public InventorySlotView[] InventorySlotViews;
    public InventoryType InventoryType;
    public TMP_Text CapacityText;

    private ItemManageSystem _ItemManageSystem;

    private PlayerModel _PlayerModel;


    public void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        // Every slot view re-evaluates its sale highlight whenever a sale preview is raised.
        this.RegisterEvent<InventorySalePreviewEvent>(_ => { foreach (var v in InventorySlotViews) { v.RefreshSaleHighlight(); } }).UnRegisterWhenGameObjectDestroyed(this.gameObject);
        for (int i = 0; i < InventorySlotViews.Length; i++)
        {
            InventorySlotViews[i].SlotIdx = i;
            InventorySlotViews[i].Parent = this;
            // Only MergedEgg views adjust display sorting, once per slot at startup.
            if (InventoryType == InventoryType.MergedEgg) KeepSlotDisplayAboveSpriteBackground(InventorySlotViews[i]);
            if (InventorySlotViews[i].gameObject.activeSelf)
            {
                InventorySlotViews[i].ShowItem();
            }
        }


        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            // Runs before the type filter, so a SupportGem view rebuilds its gem slots on a
            // modification of any inventory type.
            if (InventoryType == InventoryType.SupportGem)
            {
                ShowGemSlots();
            }
            if (e.InventoryType != InventoryType) return;
            RefreshCapacity();
            if (InventoryType == InventoryType.Repository)
            {
                // Repository pages hold 80 slots. With CurRepositoryIdx 2 the page covers 160 to
                // 239, so slot 175 maps to view 15. Slots on other pages are ignored.
                if (e.SlotIdx >= _PlayerModel.CurRepositoryIdx * 80 && e.SlotIdx < (_PlayerModel.CurRepositoryIdx + 1) * 80)
                {
                    InventorySlotViews[e.SlotIdx - _PlayerModel.CurRepositoryIdx * 80].ShowItem();
                    if (e.IsSetSlot)
                    {
                        InventorySlotViews[e.SlotIdx - _PlayerModel.CurRepositoryIdx * 80].PlaySlotModifySound();
                    }
                }
            }
            else if (InventoryType == InventoryType.Inventory)
            {
                // Inventory pages hold 50 slots. With CurInventoryIdx 1, slot 63 maps to view 13.
                if (e.SlotIdx >= _PlayerModel.CurInventoryIdx * 50 && e.SlotIdx < (_PlayerModel.CurInventoryIdx + 1) * 50)
                {
                    InventorySlotViews[e.SlotIdx - _PlayerModel.CurInventoryIdx * 50].ShowItem();
                    if (e.IsSetSlot)
                    {
                        InventorySlotViews[e.SlotIdx - _PlayerModel.CurInventoryIdx * 50].PlaySlotModifySound();
                    }
                }
            }
            else
            {
                // Other types are not paged, so the model slot index is used directly as the view
                // index.
                InventorySlotViews[e.SlotIdx].ShowItem();
                if (e.IsSetSlot)
                {
                    InventorySlotViews[e.SlotIdx].PlaySlotModifySound();
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        this.RegisterEvent<LevelUpEvent>(e =>
        {
            // Only the player's level-ups matter, since the skill-stone level decides how many gem
            // slots show.
            if(e.DeployUnitType != DeployUnitType.Player) return;
            if (InventoryType == InventoryType.SupportGem)
            {
                ShowGemSlots();
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        this.RegisterEvent<TierHideEvent>(evt =>
        {
            for (int i = 0; i < InventorySlotViews.Length; i++)
            {
                InventorySlotViews[i].ShowItem();
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        if (InventoryType == InventoryType.SupportGem)
        {
            ShowGemSlots();
        }

        for (int i = 0; i < InventoryToggles.Length; i++)
        {
            // Each toggle switches this view to its page through SwitchInventoryIdx.
            InventoryToggles[i].OnToggle = SwitchInventoryIdx;
        }

        if (InventoryType == InventoryType.StoneRepository)
        {
            // StoneRepository has no stored page and always starts on page 0, which also sets the
            // stone-repository flag.
            SwitchInventoryIdx(0);
        }

        if (InventoryType == InventoryType.Repository)
        {
            // Selects the toggle for the page already stored in PlayerModel.
            InventoryToggles[this.GetModel<PlayerModel>().CurRepositoryIdx].Toggle.isOn = true;
        }
        if (InventoryType == InventoryType.Inventory)
        {
            InventoryToggles[this.GetModel<PlayerModel>().CurInventoryIdx].Toggle.isOn = true;
        }

        RefreshCapacity();
    }

    public void ShowGemSlots()
    {
        // Leaves the slots unchanged when a pet-skill inventory has no observed pet, or when
        // inventory 18 has no trinket.
        if ((_ItemManageSystem.IsPetSkillInventory(CurrentInventoryIdx) && this.GetModel<PlayerModel>().CurrentObservePet == null)
            || CurrentInventoryIdx == 18 && this.GetModel<PlayerModel>().Trinket == null)
        {
            return;
        }
        for (int i = 0; i < InventorySlotViews.Length; i++)
        {
            InventorySlotViews[i].SetActive(false);
        }
        var level = _ItemManageSystem.GetSkillStoneLevel(CurrentInventoryIdx);
        // Shows level + 2 slots, so skill-stone level 1 shows the first 3 slots and the rest stay
        // hidden.
        for (int i = 0; i < level + 2; i++)
        {
            InventorySlotViews[i].SetActive(true);
            InventorySlotViews[i].ShowItem();
        }
    }

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // OnEnable can run before Start has fetched the system, so the refresh is skipped until
        // then.
        if (_ItemManageSystem != null) RefreshCapacity();
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale _)
    {
        RefreshCapacity();
    }

    void RefreshCapacity()
    {
        if (CapacityText == null || _ItemManageSystem == null) return;
        // Counts occupied slots in the batch range [min, max) of inventory 0. With min 0, max 50
        // and 12 items, it passes 12 and a capacity of 50 to the localized text.
        _ItemManageSystem.GetBatchRange(InventoryType, false, out var min, out var max);
        int count = 0;
        var slots = _ItemManageSystem.GetInventory(InventoryType, 0).Slots;
        for (int i = min; i < max; i++)
        {
            if (slots[i].Item != null) count++;
        }
        CapacityText.text = InventoryBatchView.Localize("CapacityShortcut", count, max - min);
    }
    public void SwitchInventoryIdx(int idx)
    {
        // A toggle can call this before Start has fetched the model, so the model is fetched here
        // if needed.
        if (_PlayerModel == null) _PlayerModel = this.GetModel<PlayerModel>();
        // These flags record which repository panel is active. Leaving either repository view
        // clears the gem flag.
        if (InventoryType == InventoryType.Repository || InventoryType == InventoryType.StoneRepository)
        {
            _PlayerModel.IsOnGemRepository = false;
        }
        if (InventoryType == InventoryType.StoneRepository)
        {
            _PlayerModel.IsOnStoneRepository = true;
        }
        if (InventoryType == InventoryType.Repository)
        {
            _PlayerModel.IsOnStoneRepository = false;
            _PlayerModel.CurRepositoryIdx = idx;
        }
        if (InventoryType == InventoryType.Inventory)
        {
            _PlayerModel.CurInventoryIdx = idx;
        }
        RefreshCapacity();
        // Redraws every slot, since each view now maps to a different model slot.
        for (int i = 0; i < InventorySlotViews.Length; i++)
        {
            InventorySlotViews[i].ShowItem();
        }
    }

    /// <summary>
    /// Supplies the architecture that the GetModel, GetSystem and RegisterEvent extensions resolve
    /// against.
    /// </summary>
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    // Draws the item display above the sprites of the slot and keeps it from catching raycasts.
    private void KeepSlotDisplayAboveSpriteBackground(InventorySlotView slotView)
    {
        if (slotView == null || slotView.ItemDisplay == null) return;

        bool foundSprite = false;
        // Takes one more than the highest sprite sorting order. Sprites at orders 3 and 5 give 6,
        // so the display draws above both.
        int maxSortingOrder = 0;
        foreach (var spriteRenderer in slotView.GetComponentsInChildren<SpriteRenderer>(true))
        {
            foundSprite = true;
            maxSortingOrder = Mathf.Max(maxSortingOrder, spriteRenderer.sortingOrder + 1);
        }

        var canvas = slotView.ItemDisplay.GetComponent<Canvas>();
        if (!foundSprite)
        {
            // Without sprites no override is needed, so any existing nested canvas is removed.
            if (canvas != null) Destroy(canvas);
            slotView.ItemDisplay.raycastTarget = false;
            return;
        }

        // A nested canvas with overrideSorting lets this display use its own order on the UI
        // sorting layer.
        if (canvas == null) canvas = slotView.ItemDisplay.gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingLayerName = "UI";
        canvas.sortingOrder = maxSortingOrder;
        slotView.ItemDisplay.raycastTarget = false;
    }
}
