/*
 * Shows the equipment currently picked for the cloak to consume, and lets the player drag it out
 * to clear that pick. A CloakDevourModifyEvent handler shows the item's drop sprite, or hides the
 * image when the event carries no slot. Pointer enter and exit keep
 * CloakInfo.MouseOverCloakEquipDevour current. OnEndDrag reads that flag, so releasing anywhere
 * outside this slot calls SetDevouredEquipment(null). Disabling the slot resets the flag and
 * clears the pick as well.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CloakDevourSlotView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Image EquipDisplay;

    
    private PlayerModel _PlayerModel;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    private void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        this.RegisterEvent<CloakDevourModifyEvent>(e =>
        {
            if(e.EquipDevourSlot != null)
            {
                EquipDisplay.sprite = this.GetSystem<ItemManageSystem>().GetItemDropSprite(e.EquipDevourSlot.Item);
                EquipDisplay.gameObject.SetActive(true);
            }
            else
            {
                EquipDisplay.gameObject.SetActive(false);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject); 


    }

    public void OnBeginDrag(PointerEventData eventData)
    {

        // With nothing picked, the drag display is never shown, so OnDrag's activeSelf check also
        // keeps it from moving.
        if(_PlayerModel.CloakInfo.ConsumeEquipmentSlot == null)
        {
            return;
        }
        DragDisplay.ShowDragDisplay(EquipDisplay.sprite);
    }


    public void OnDrag(PointerEventData eventData)
    {
        if(DragDisplay.instance.gameObject.activeSelf)
        {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            DragDisplay.instance.gameObject.transform.position = pos;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        DragDisplay.HideDragDisplay();
        // Releasing back over this slot keeps the pick; releasing anywhere else drops it.
        if (!_PlayerModel.CloakInfo.MouseOverCloakEquipDevour)
        {
            this.GetSystem<ItemManageSystem>().SetDevouredEquipment(null);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        this.GetModel<PlayerModel>().CloakInfo.MouseOverCloakEquipDevour = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        this.GetModel<PlayerModel>().CloakInfo.MouseOverCloakEquipDevour = false;
    }

    private void OnDisable()
    {
        // Clearing both values here means the panel reopens with no pending equipment and no stale
        // hover flag.
        this.GetModel<PlayerModel>().CloakInfo.MouseOverCloakEquipDevour = false;
        this.GetSystem<ItemManageSystem>().SetDevouredEquipment(null);
    }
}
