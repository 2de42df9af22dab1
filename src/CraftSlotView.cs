/*
 * Slot in the crafting view that shows either the item chosen for crafting or the chosen material,
 * picked by CraftItemType. Pointer enter and exit on the item slot keep
 * CraftInfo.IsMouseOverCraftItem current. OnEndDrag reads that flag, or IsMouseOverCraftMaterial
 * for the material slot, to clear the item or material when a drag ends elsewhere. A right click
 * clears the item from either slot kind, and UpdateDisplayImage redraws the icon, potion fill,
 * skill icons and quality frame from CraftInfo.
 */
using System.Buffers;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QFramework;


public struct CraftItemModifyEvent
{
    public int ItemInfo;
    public InventoryType InventoryType;
    public CraftItemType CraftItemType;

    /// <summary>
    /// inventoryType defaults to InventoryType.Inventory, so callers naming only the item value and
    /// craft type target the main inventory.
    /// </summary>
    public CraftItemModifyEvent(int itemInfo, CraftItemType craftItemType, InventoryType inventoryType = global::InventoryType.Inventory)
    {
        ItemInfo = itemInfo;
        CraftItemType = craftItemType;
        InventoryType = inventoryType;
    }
}

public class CraftSlotView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler, IBeginDragHandler, IDragHandler, IPointerClickHandler
{
    public Image DisplayImage;
    public CraftItemType CraftItemType;
    public CraftView Parent;
    public Image QualityImage;
    public Sprite[] QualitySprites;

    public Image PotionFill;
    public Image SkillGemDisplay;
    public Image SkillDisplay;

    protected ItemManageSystem _ItemManageSystem;
    protected CraftSystem _CraftSystem;
    protected PlayerModel _PlayerModel;
    private SkillSystem _SkillSystem;


    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Services are fetched once at wake; every handler below relies on them.
    /// </summary>
    protected void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _CraftSystem = this.GetSystem<CraftSystem>();
        _PlayerModel = this.GetModel<PlayerModel>();
        _SkillSystem = this.GetSystem<SkillSystem>();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (CraftItemType == CraftItemType.Item)
        {
            // Set before the no-item check so the flag stays correct even over an empty slot;
            // OnEndDrag depends on it.
            _PlayerModel.CraftInfo.IsMouseOverCraftItem = true;
        }

        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return;
        }

        Item item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        if (item != null && item.ItemID != -1)
        {
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(item, InventoryType.Inventory));
        }

    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (CraftItemType == CraftItemType.Item)
        {
            _PlayerModel.CraftInfo.IsMouseOverCraftItem = false;
        }
        CommonToolTip<ItemInstruction>.HideToolTip();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return;
        }

        // No drag image appears for either slot kind unless an item is selected; unassigned skill
        // images pass null sprites.
        DragDisplay.ShowDragDisplay(
            DisplayImage.sprite,
            SkillGemDisplay == null ? null : SkillGemDisplay.sprite,
            SkillDisplay == null ? null : SkillDisplay.sprite, "");
    }

    public void OnEndDrag(PointerEventData eventData)
    {

        // Hidden first so the drag image goes away on every path out of this method.
        DragDisplay.HideDragDisplay();

        // Releasing an item drag anywhere but over the item slot removes the crafting item; while
        // the pointer is over the item slot the flag is true and the item stays.
        if (CraftItemType == CraftItemType.Item && !_PlayerModel.CraftInfo.IsMouseOverCraftItem)
        {
            _CraftSystem.ModifyCraftItem(-1, _PlayerModel.CraftInfo.craftItemInventoryType, false);
            return;
        }

        if (CraftItemType == CraftItemType.Material && !_PlayerModel.CraftInfo.IsMouseOverCraftMaterial)
        {
            // Both the inventory material and the stone upgrade material are cleared, since the
            // slot may hold either kind.
            _CraftSystem.ModifyCraftMaterial(null);
            _CraftSystem.ModifyStoneUpgradeCraftMaterial(-1);
            return;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Moves only while the drag image is shown, which OnBeginDrag skips when no item is
        // selected.
        if (DragDisplay.instance.gameObject.activeSelf)
        {
            // The mouse position is converted through the main camera and z is then set to 0, so
            // the drag image sits on the z = 0 plane rather than at the camera's depth.
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            position.z = 0;
            DragDisplay.instance.gameObject.transform.position = position;
        }
    }

    /// <summary>
    /// Everything is hidden and the skill sprites cleared first, so each early return below leaves
    /// the slot blank.
    /// </summary>
    public void UpdateDisplayImage()
    {
        DisplayImage.gameObject.SetActive(false);
        QualityImage?.gameObject.SetActive(false);
        PotionFill?.gameObject.SetActive(false);
        // SkillDisplay is only cleared when SkillGemDisplay is assigned, so the two are expected
        // to be set together.
        if (SkillGemDisplay != null)
        {
            SkillGemDisplay.gameObject.SetActive(false);
            SkillDisplay.sprite = null;
        }

        if (SkillGemDisplay != null)
        {
            SkillGemDisplay.sprite = null;
        }

        if (CraftItemType == CraftItemType.Item)
        {
            if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
            {
                return;
            }
            Item item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
            if (item == null)
            {
                return;
            }
            DisplayImage.sprite = _ItemManageSystem.GetItemSlotSprite(item);

            ItemType itemType = _ItemManageSystem.GetItemConfig(item.ItemID).Type;
            if (itemType == ItemType.Equipment)
            {
                var equipment = item as Equipment;
                // The potion fill is shown only for equipment whose type falls in the potion
                // range.
                PotionFill.gameObject.SetActive(false);
                // BloodPotion..MagicPotion is an enum range. The types between them must all be
                // potions.
                if (equipment.EquipmentType >= EquipmentType.BloodPotion && equipment.EquipmentType <= EquipmentType.MagicPotion)
                {
                    PotionFill.sprite = _ItemManageSystem.GetPotionFillSprite(equipment);
                    PotionFill.gameObject.SetActive(true);
                }
            }


            // Skill stones swap the main image for the option icon and overlay the skill's own
            // icon.
            int skillID = itemType == ItemType.SkillStone ? (item as SkillStone).skill.SkillID : -1;
            if (skillID != -1)
            {
                ItemConfigSO itemConfigSO = _ItemManageSystem.GetItemConfig(item.ItemID);
                SkillDisplay.sprite = _SkillSystem.GetSkillConfig(skillID).SkillIcon;
                SkillGemDisplay.sprite = itemConfigSO.OptionIcon;
                SkillGemDisplay.gameObject.SetActive(true);
                DisplayImage.sprite = itemConfigSO.OptionIcon;
            }

            QualityType quality = QualityType.Normal;
            if (item is IHasQuality)
            {
                quality = (item as IHasQuality).GetQuality();
                // QualitySprites is indexed by the enum value, so it needs one sprite per
                // QualityType in enum order.
                QualityImage.sprite = QualitySprites[(int)quality];
                QualityImage.gameObject.SetActive(true);
            }
        }
        else if (CraftItemType == CraftItemType.Material)
        {
            if (_PlayerModel.CraftInfo.CraftMaterialId == -1)
            {
                return;
            }
            // The material slot shows only the material's icon; -1 means no material is chosen.
            DisplayImage.sprite = _ItemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CraftMaterialId).ItemIcon;
        }

        DisplayImage.gameObject.SetActive(true);
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Only right clicks act, and on either slot kind they clear the crafting item and its
        // tooltip.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (_PlayerModel.CraftInfo.ItemSlotIndex != -1)
            {
                _CraftSystem.ModifyCraftItem(-1, _PlayerModel.CraftInfo.craftItemInventoryType, false);
                CommonToolTip<ItemInstruction>.HideToolTip();
            }
        }
    }
}
