/*
 * One selectable material in the picker: it shows the material icon and count, shows a lock image
 * when it cannot be used, and on click sets it as the crafting material. UpdatePickSlot is where
 * the player model and craft system are fetched, so it must run before a click; CraftMaterialPick
 * calls it from OnEnable.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CraftMaterialPickSlotView : MonoBehaviour, IController, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public CraftMaterialPick Parent;
    public Image DisplayeImage;
    public Image LockedImage;
    public TextMeshProUGUI CountText;
    public int MaterialID;
    public SharedCurrencyType StoneUpgradeMateiralType;

    private ItemManageSystem _ItemManageSystem;
    private PlayerModel _PlayerModel;
    private CraftSystem _CraftSystem;

    void Awake()
    {
        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }

        // The icon is read from MaterialID's config once at wake, so MaterialID must already be
        // set on the component.
        DisplayeImage.sprite = _ItemManageSystem.GetItemConfig(MaterialID).ItemIcon;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // -1 means no item is selected for crafting.
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return;
        }
        Item item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;

        // The count is read back from the label written by UpdatePickSlot, so a slot showing 0
        // ignores clicks.
        if (!_CraftSystem.CanMaterialAvailable(MaterialID, item) || CountText.text.ToInt() == 0)
        {
            return;
        }

        // Litter-type materials go through the stone upgrade path by id; others are resolved to
        // the inventory slot holding that material.
        if (_ItemManageSystem.GetItemConfig(MaterialID).Type == ItemType.Litter)
        {
            _CraftSystem.ModifyStoneUpgradeCraftMaterial(MaterialID);
        }
        else
        {
            InventorySlot inventorySlot = _ItemManageSystem.GetMaterialSlotIndex(MaterialID);
            _CraftSystem.ModifyCraftMaterial(inventorySlot);
        }

        Parent.gameObject.SetActive(false);
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }

    public virtual void UpdatePickSlot(int count)
    {
        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }

        if (_PlayerModel == null)
        {
            _PlayerModel = this.GetModel<PlayerModel>();
        }

        if(_CraftSystem == null)
        {
            _CraftSystem = this.GetSystem<CraftSystem>();
        }

        // A material that cannot be displayed hides the whole slot and leaves its count and lock
        // untouched.
        if (!_CraftSystem.CanMaterialDisplayable(MaterialID))
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        CountText.text = count.ToString();
        bool isAvailable = false;
        if (_PlayerModel.CraftInfo.ItemSlotIndex != -1)
        {
            Item item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
            isAvailable = _CraftSystem.CanMaterialAvailable(MaterialID, item);
        }
        
        // Locked when no item is selected, the material is not usable on that item, or the count
        // is 0.
        LockedImage.gameObject.SetActive(!isAvailable || count == 0);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(MaterialID));
    }
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }
}
