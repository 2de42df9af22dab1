/*
 * A single context menu for one inventory slot. ShowSlotFunctionView moves it to the cursor,
 * stores the slot view in Parent and turns buttons on or off by the item's config type, lock
 * state, stack size and per-item conditions. Each click handler reads the item back through
 * Parent, hands the action to ItemManageSystem and hides the menu, which also clears Parent.
 * Moving the pointer off the panel hides it too. Decomposing an item that holds support gems first
 * asks for confirmation in the modal window.
 */
using UnityEngine;
using QFramework;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using TMPro;

public class SlotFunctionView : MonoBehaviour, IPointerExitHandler, IController
{
    /// <summary>
    /// Set by Show and cleared by Hide; the click handlers read it, so they work only while the
    /// menu is shown.
    /// </summary>
    public InventorySlotView Parent;
    public GameObject EquipButton;
    public GameObject DecomposeButton;
    public GameObject SellButton;
    public GameObject SplitButton;
    
    public GameObject ModifyItemLockStageButton;
    public TextMeshProUGUI ModifyItemLockStageText;

    public static SlotFunctionView instance;
    private ItemManageSystem _ItemManageSystem;
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Cached here so the static Show can reach the system through instance.
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        this.gameObject.SetActive(false);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        HideSlotFunctionView();
    }
    public static void ShowSlotFunctionView(InventorySlotView inventorySlotView)
    {
         if (instance == null)
         {
              return;
         }
        instance.Parent = inventorySlotView;
        var v = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Input.mousePosition has screen z of 0, so the world point would sit at the camera's
        // depth; z is flattened to 0.
        v.z = 0;
        instance.gameObject.transform.position = v;
        instance.gameObject.SetActive(true);

        var item = inventorySlotView.GetInventorySlotInfo(inventorySlotView).Item;
        var cfg = instance._ItemManageSystem.GetItemConfig(item.ItemID);

        instance.EquipButton.SetActive(cfg.Type == ItemType.Equipment);
        // Short-circuiting means the Equipment cast runs only after Type is confirmed as
        // Equipment; decomposing also needs quality above Normal and an unlocked item.
        instance.DecomposeButton.SetActive(cfg.Type == ItemType.Equipment && (item as Equipment).GetQuality() > QualityType.Normal  && !item.IsLocked);
        instance.SellButton.SetActive(true);
        if (instance.SplitButton != null)
        {
            // Splitting needs an unlocked item, more than one unit in the slot and a stack size
            // above one.
            instance.SplitButton.SetActive(!item.IsLocked && inventorySlotView.GetInventorySlotInfo(inventorySlotView).Amount > 1 && cfg.MaxStackSize > 1);
        }

        // Selling is hidden for a locked item, an egg at or past its hatch threshold, or a support
        // gem, skill stone or soul stone whose id is -1.
        if ((item.ItemID == ItemDB.SupportGem && (item as SupportGem).SupportGemID == -1) ||
               (item.ItemID == ItemDB.SkillStone && (item as SkillStone).skill.SkillID == -1) ||
               (item.ItemID == ItemDB.SoulStone && (item as SkillStone).skill.SkillID == -1) ||
               (cfg.Type == ItemType.Egg && (item as Egg).CurrentHatch >= (item as Egg).HatchThreshold) ||
               item.IsLocked)
        {
            instance.SellButton.SetActive(false);
        }

        instance.ModifyItemLockStageButton.SetActive(true);
        //根据物品是否锁定来切换按钮文本
        var buttonText = instance.Parent.GetInventorySlotInfo(instance.Parent).Item.IsLocked ? "Unlock" : "Lock";
        instance.ModifyItemLockStageText.text = new LocalizedString(GameInfoTableNames.Name, buttonText).GetLocalizedString();
    }
    public static void HideSlotFunctionView()
    {
        if (instance == null)
        {
            return;
        }
        instance.Parent = null;
        instance.gameObject.SetActive(false);
    }
    public void OnClickEquip() //直接装备
    {
        var tarSlotInfo = Parent.GetInventorySlotInfo(Parent);
        var tarItem = tarSlotInfo.Item;
        InventorySlot equipSlotInfo = _ItemManageSystem.GetEquipedSlot(tarItem as Equipment);
        // Swaps only when both checks pass; the menu closes either way.
        if (_ItemManageSystem.CanSwap(tarSlotInfo,equipSlotInfo) &&
            _ItemManageSystem.CheckCanEquip(tarSlotInfo, equipSlotInfo))
        {
            _ItemManageSystem.SwitchEquipItem(tarSlotInfo,equipSlotInfo);
        }
        HideSlotFunctionView();
    }
    public void OnClickDecompose()
    {
        // The slot index and inventory type are captured as values, so the confirmation callback
        // does not depend on Parent.
        TryDecomposeItem(
            instance.Parent.GetActualSlotIdx(),
            Parent.GetInventorySlotInfo(Parent).InventoryType
        );
    }

    private void TryDecomposeItem(int slotIndex, InventoryType inventoryType)
    {
        if (_ItemManageSystem.IsItemHasSupportGem(Parent.GetInventorySlotInfo(Parent)))
        {
            SystemManager.instance.ModalWindow.ShowWindow(
                "",
            new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.IsDecomposeItemWithSupportGems).GetLocalizedString(),
            null,
            new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.ModalWindowYes).GetLocalizedString(),
            new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.ModalWindowNo).GetLocalizedString(),
            "",
            () => {
                DecomposeItem(slotIndex, inventoryType);
                SystemManager.instance.ModalWindow.ClosePanel();
            },
            () => {
                SystemManager.instance.ModalWindow.ClosePanel();
            },
            null
            );
        }
        else
        {
            DecomposeItem(slotIndex, inventoryType);
        }
    }

    private void DecomposeItem(int slotIndex, InventoryType inventoryType)
    {
        // CanDecomposeItem fills these through ref; when it succeeds, one unit of the item is
        // consumed and productAmount of the generated item goes into the main inventory.
        int decomposeItemId = -1;
        int productAmount = 0;
        var item = instance._ItemManageSystem.GetInventory(inventoryType).Slots[slotIndex].Item as Equipment;
        if (_ItemManageSystem.CanDecomposeItem(item, ref decomposeItemId, ref productAmount))
        {
            _ItemManageSystem.ConsumeItem(slotIndex, inventoryType, 1);
            _ItemManageSystem.AddItem(_ItemManageSystem.GenerateItem(decomposeItemId, 1, 1), productAmount, InventoryType.Inventory);
        }
        // In the confirmation path this runs only after Yes; choosing No just closes the modal
        // window.
        HideSlotFunctionView();
    }
    public void OnClickSell()
    {
        var slotInfo = Parent.GetInventorySlotInfo(Parent);
        _ItemManageSystem.ConfirmSellItem(slotInfo);
        HideSlotFunctionView();
    }
    public void OnClickSplit()
    {
        // The split view opens only if its static Instance exists, and the menu hides in either
        // case.
        InventorySplitView.Instance?.Open(Parent.GetInventorySlotInfo(Parent));
        HideSlotFunctionView();
    }

    public void OnClickModifyItemLock()
    {
        var slotInfo = Parent.GetInventorySlotInfo(Parent);
        // Lock state is changed by the system; the next Show reads it to pick the Lock or Unlock
        // label.
        _ItemManageSystem.ModifyItemLockedStage(slotInfo);
        HideSlotFunctionView();
    }
}
