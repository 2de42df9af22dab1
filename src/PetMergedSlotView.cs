/*
 * Shows the pet placed in one merge slot of the pet shop. PetShopInfo.PetIndexs maps each merge
 * slot to an Inventory slot index, with -1 meaning empty. The icon changes only through
 * PetMergedSlotModifyEvent, while hover, drag, right-click and disabling act on the pet and write
 * back through PetSystem.SetPet. The shared MouseOverPetMergedSlotIndex records which merge slot
 * the pointer is over, so a pet dragged out and released anywhere but its own slot is removed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QFramework;

/// <summary>
/// 合成位置宠物发生改变的事件
/// </summary>
public struct PetMergedSlotModifyEvent
{
    /// <summary>
    /// Merge slot the event concerns; each view ignores events for other indices.
    /// </summary>
    public int PetMergedSlotIndex;
    /// <summary>
    /// Inventory slot index of the new pet, or -1 to clear the slot.
    /// </summary>
    public int ModifiedSlotIndex;
    public PetMergedSlotModifyEvent(int petMergedSlotIndex, int modifiedSlotIndex)
    {
        PetMergedSlotIndex = petMergedSlotIndex;
        ModifiedSlotIndex = modifiedSlotIndex;
    }
}

/// <summary>
/// 合成宠物的槽
/// </summary>
public class PetMergedSlotView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IController,
    IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    /// <summary>
    /// Index into PetShopInfo.PetIndexs, read without bounds checks, so it must be within that
    /// array.
    /// </summary>
    public int MergeSlotIndex; //合成的序号
    public Image PetDispaly;
    #region 系统和数据声明
    PlayerModel _PlayerModel;
    PetSystem _PetSystem;
    ItemManageSystem _ItemManageSystem;
    public enum RightClickAction
    {
        None,
        ShowDetails,
        ReturnToBag
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _PetSystem = this.GetSystem<PetSystem>();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        KeepPetDisplayAboveSpriteBackground();
    }
    #endregion

    void Start()
    {
        this.RegisterEvent<PetMergedSlotModifyEvent>((e) =>
        {
            if (e.PetMergedSlotIndex != MergeSlotIndex) return;

            // The icon object is activated first and hidden again only when the slot is cleared.
            PetDispaly.gameObject.SetActive(true);

            if (e.ModifiedSlotIndex == -1)
            {
                PetDispaly.sprite = null;
                PetDispaly.gameObject.SetActive(false);
            }
            else
            {
                // The icon comes from the item in that slot of Inventory 0.
                PetDispaly.sprite = _ItemManageSystem.GetItemConfig(_ItemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[e.ModifiedSlotIndex].Item.ItemID).ItemIcon;
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    #region 事件
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Recorded so OnEndDrag can tell whether the drag was released over this same slot.
        _PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex = MergeSlotIndex;

        if (_PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex] != -1)
        {
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(_ItemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[_PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex]].Item, InventoryType.Inventory));
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        _PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex = -1;
        CommonToolTip<ItemInstruction>.HideToolTip();
    }

    /// <summary>
    /// Disabling resets the hover index and sends any placed pet back through SetPet(-1).
    /// </summary>
    public void OnDisable()
    {
        _PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex = -1;

        if (_PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex] != -1)
        {
            _PetSystem.SetPet(MergeSlotIndex, -1);
        }
    }

    /// <summary>
    /// Releasing over its own slot keeps the pet. Anywhere else, another merge slot included, the
    /// hover index differs (exit reset it to -1, or another slot's enter set its own), so the pet
    /// is cleared here.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (_PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex] == -1) return;

        //1.关闭拖动显示
        DragDisplay.HideDragDisplay();
        //2.方便处理拖动到自己格子
        if (_PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex == MergeSlotIndex) return;
        //3.处理数据
        _PetSystem.SetPet(MergeSlotIndex, -1);
    }

    public void OnDrag(PointerEventData eventData)
    {
        //显示正在拖动的图标
        if (DragDisplay.instance.gameObject.activeSelf)
        {
            // The drag icon follows the mouse converted to world space with z set to 0, and only
            // while the display is active.
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePosition.z = 0;
            DragDisplay.instance.gameObject.transform.position = mousePosition;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only a filled slot starts a drag; OnEndDrag repeats the check so an empty slot's drag
        // changes nothing.
        if (_PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex] == -1) return;
        //显示正在拖动的图标,告诉玩家正在拖动的图标是什么
        DragDisplay.ShowDragDisplay(PetDispaly.sprite, null, null, "");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int petIndex = _PlayerModel.PetShopInfo.PetIndexs[MergeSlotIndex];
        // Only right-clicks on a filled slot go on to the modifier check.
        if (eventData.button != PointerEventData.InputButton.Right || petIndex == -1) return;

        var action = ResolveRightClickAction(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl),
            Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        if (action == RightClickAction.ReturnToBag)
        {
            _PetSystem.SetPet(MergeSlotIndex, -1);
        }
        else if (action == RightClickAction.ShowDetails)
        {
            PetInformationView.ShowPetInformation(petIndex, InventoryType.Inventory);
        }
    }
    #endregion

    /// <summary>
    /// Ctrl beats Shift: with both held the pet returns to the bag; with neither the click does
    /// nothing.
    /// </summary>
    public static RightClickAction ResolveRightClickAction(bool controlPressed, bool shiftPressed)
    {
        if (controlPressed)
        {
            return RightClickAction.ReturnToBag;
        }

        if (shiftPressed)
        {
            return RightClickAction.ShowDetails;
        }

        return RightClickAction.None;
    }

    /// <summary>
    /// Same sorting setup as the material slot, and in both branches the icon stops catching
    /// raycasts, so the slot itself receives hover, drag and clicks.
    /// </summary>
    private void KeepPetDisplayAboveSpriteBackground()
    {
        if (PetDispaly == null) return;

        bool hasSpriteRenderer = false;
        int maxSortingOrder = 0;
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            hasSpriteRenderer = true;
            maxSortingOrder = Mathf.Max(maxSortingOrder, spriteRenderer.sortingOrder + 1);
        }

        Canvas petCanvas = PetDispaly.GetComponent<Canvas>();
        if (!hasSpriteRenderer)
        {
            if (petCanvas != null)
            {
                Destroy(petCanvas);
            }
            PetDispaly.raycastTarget = false;
            return;
        }

        if (petCanvas == null)
        {
            petCanvas = PetDispaly.gameObject.AddComponent<Canvas>();
        }
        petCanvas.overrideSorting = true;
        petCanvas.sortingLayerName = "UI";
        petCanvas.sortingOrder = maxSortingOrder;
        PetDispaly.raycastTarget = false;
    }
}
