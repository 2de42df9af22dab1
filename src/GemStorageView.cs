/*
 * Shows the gem repository as fixed groups. Refresh sums each group's amounts from the
 * GemRepository slots, and enables a button when any slot in its group is positive, available and
 * unlocked. Clicking a button withdraws by group. Dragging picks a concrete source through
 * GetWithdrawableGem and withdraws into the inventory slot the gem is dropped on. _dragSource and
 * _dragItem are set in OnBeginDrag and cleared by CancelDrag when the drag ends or the view is
 * disabled.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 宝石仓库 UI：按 GetGemGroup 分配的格子，显示指定类型宝石（同类不同等级合并显示）的合计件数。
/// </summary>
public class GemStorageView : MonoBehaviour, IController, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// 各格的数量文本，下标即宝石分组。
    /// </summary>
    public TMP_Text[] Quantities;

    /// <summary>
    /// 与 Quantities 同顺序的按钮数组，每格点击后从仓库取出该格当前显示品类的一颗回背包（须每格绑定 Button）。
    /// </summary>
    public Button[] Slots;

    /// <summary>
    /// Non-null only during this view's drag. It also marks that this view owns the drag display.
    /// </summary>
    private InventorySlot _dragSource;
    private Item _dragItem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// 进入宝石仓库界面时打开开关；同时刷新 UI 显示仓库内各类型宝石数量。
    /// </summary>
    private void OnEnable()
    {
        var model = this.GetModel<PlayerModel>();
        model.IsOnGemRepository = true;
        model.IsOnStoneRepository = false;

        Refresh();
    }

    /// <summary>
    /// 退出宝石仓库界面时关闭开关。
    /// </summary>
    private void OnDisable()
    {
        CancelDrag();
        this.GetModel<PlayerModel>().IsOnGemRepository = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Refuses to start while a batch selection, a skill pick or another drag display is
        // active, so an existing drag is never taken over.
        if (eventData.button != PointerEventData.InputButton.Left
            || InventoryBatchView.IsSelecting
            || DragDisplay.instance == null
            || DragDisplay.instance.MouseData.IsPickingSkill
            || DragDisplay.instance.gameObject.activeSelf)
        {
            return;
        }

        GameObject hit = eventData.pointerPressRaycast.gameObject;
        if (hit == null)
        {
            return;
        }

        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        if (!itemManageSystem.CanAdjust())
        {
            return;
        }

        // FindIndex gives -1 when the press was not on any button. That value is still passed on,
        // and only a null result stops the drag.
        int slotIndex = System.Array.FindIndex(
            Slots,
            button => hit.transform.IsChildOf(button.transform));

        InventorySlot source = itemManageSystem.GetWithdrawableGem(slotIndex);
        if (source == null)
        {
            return;
        }

        _dragSource = source;
        _dragItem = source.Item;
        // Marks the gesture as not a click, so releasing it does not also fire the button's
        // onClick withdraw.
        eventData.eligibleForClick = false;
        CommonToolTip<ItemInstruction>.HideToolTip();

        // The badge shows the item's level. Any item that is not a SkillStone is cast to
        // SupportGem, so the source must be one of the two.
        string amountText = _dragItem is SkillStone skillStone
            ? skillStone.skill.Level.ToString()
            : ((SupportGem)_dragItem).GemLevel.ToString();

        DragDisplay.ShowDragDisplay(itemManageSystem.GetItemSlotSprite(_dragItem), null, null, amountText);
        // Positions the display at the pointer right away instead of waiting for the first move.
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_dragSource == null
            || DragDisplay.instance == null
            || !DragDisplay.instance.gameObject.activeSelf)
        {
            return;
        }

        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        Vector3 position = camera.ScreenToWorldPoint(eventData.position);
        position.z = 0f;
        DragDisplay.instance.transform.position = position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The finally block runs CancelDrag on every early return and even if WithdrawGem throws.
        try
        {
            if (_dragSource == null
                || eventData.button != PointerEventData.InputButton.Left
                || DragDisplay.instance == null
                || !DragDisplay.instance.gameObject.activeSelf)
            {
                return;
            }

            GameObject releaseTarget = eventData.pointerCurrentRaycast.gameObject;
            InventorySlotView slotView = releaseTarget == null
                ? null
                : releaseTarget.GetComponentInParent<InventorySlotView>();
            // Only a drop on an active slot view of the main Inventory withdraws anything. Any
            // other drop just cancels.
            if (slotView == null
                || !slotView.isActiveAndEnabled
                || slotView.Parent == null
                || slotView.Parent.InventoryType != InventoryType.Inventory)
            {
                return;
            }

            this.GetSystem<ItemManageSystem>()
                .WithdrawGem(_dragSource, _dragItem, slotView.GetInventorySlotInfo(slotView));
        }
        finally
        {
            CancelDrag();
        }
    }

    private void CancelDrag()
    {
        // Hides the display only when this view started the drag, so a display owned elsewhere
        // survives OnDisable.
        if (_dragSource != null)
        {
            DragDisplay.HideDragDisplay();
        }

        _dragSource = null;
        _dragItem = null;
    }

    private void Start()
    {
        for (int i = 0; i < Slots.Length; i++)
        {
            // Copying i into a local gives each listener its own group instead of the loop's final
            // value.
            int group = i;
            Slots[i].onClick.AddListener(() => this.GetSystem<ItemManageSystem>().WithdrawGem(group));
        }

        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            if (e.InventoryType == InventoryType.GemRepository || e.InventoryType == InventoryType.Inventory)
                Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// 刷新仓库界面：每个按钮各显示一种宝石类型（按 GetGemGroup 分配），并显示该类型在仓库中的总数。
    /// 仅遍历 GemRepository 格子，不遍历背包。
    /// </summary>
    private void Refresh()
    {
        // Group indices from GetGemGroup and the length of Quantities must both stay below 43.
        var totalByGroup = new long[43];
        var hasAvailableByGroup = new bool[43];
        var gemRepository = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.GemRepository);
        foreach (var slot in gemRepository.Slots)
        {
            int g = ItemManageSystem.GetGemGroup(slot.Item);
            if (g >= 0)
            {
                totalByGroup[g] += slot.Amount;
                // Enabled if any slot qualifies. For example, a locked slot of 3 plus an available
                // slot of 1 shows 4 and keeps the button enabled.
                hasAvailableByGroup[g] |= slot.Amount > 0
                    && slot.IsAvaliable
                    && !slot.IsLocked
                    && !slot.Item.IsLocked;
            }
        }

        // Quantities and Slots are indexed together, so Slots needs at least as many entries.
        for (int i = 0; i < Quantities.Length; i++)
        {
            Quantities[i].text = totalByGroup[i].ToString();
            Slots[i].interactable = hasAvailableByGroup[i];
        }
    }
}
