/*
 * Shows the currently selected ticket in a single slot and lets the player drag it out to clear
 * the selection. The view redraws only on MassarceTicketModifyEvent, and a null ticket empties the
 * slot. The hover handlers write the ticket's item id, or -1, into DragDisplay's shared mouse
 * data. OnEndDrag sends SetMassarceTicketCommand(-1) when the drop lands anywhere except this
 * slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using QFramework;

/// <summary>
/// Event payload holding the ticket to display; null means no ticket is selected.
/// </summary>
public struct MassarceTicketModifyEvent
{
    public MassarceTicket MassarceTicket;
    public MassarceTicketModifyEvent(MassarceTicket massarceTicket)
    {
        MassarceTicket = massarceTicket;
    }
}

public class TicketSlotView : MonoBehaviour, IController,IPointerEnterHandler,IPointerExitHandler, IBeginDragHandler,IEndDragHandler,IDragHandler
{
    public Image TicketDisplayImage;
    public TextMeshProUGUI MonsterLevelText;
    public TextMeshProUGUI MonsterTypeText;
    public GameObject DifficultyHint;
    ItemManageSystem _ItemManageSystem;
    PlayerModel _PlayerModel;
    void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    // Start is called before the first frame update
    void Start()
    {
        this.RegisterEvent<MassarceTicketModifyEvent>(e =>
        {
            if(e.MassarceTicket == null)
            {
                TicketDisplayImage.gameObject.SetActive(false);
                MonsterTypeText.text = "";
                MonsterLevelText.text = "";
                DifficultyHint.SetActive(false);
                return;
            }

            if (!TicketDisplayImage.gameObject.activeSelf)
            {
                TicketDisplayImage.gameObject.SetActive(true);
            }
            // The icon comes from the item config looked up by the ticket's ItemID.
            TicketDisplayImage.sprite = _ItemManageSystem.GetItemConfig(e.MassarceTicket.ItemID).ItemIcon;

            MonsterTypeText.text = new LocalizedString("GameInfoTable", "MonsterTypeHint").GetLocalizedString() + new LocalizedString("GameInfoTable", e.MassarceTicket.MonsterType.ToString() + "_Name").GetLocalizedString();
            MonsterLevelText.text = new LocalizedString("GameInfoTable", "EnemyLevelHint").GetLocalizedString() + e.MassarceTicket.EnemyLevel;
            DifficultyHint.SetActive(true);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    

    public void OnPointerEnter(PointerEventData eventData)
    {
        DragDisplay.instance.MouseData.MouseOverTicketId = ItemDB.MassarceTicket;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DragDisplay.instance.MouseData.MouseOverTicketId = -1;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (DragDisplay.instance.gameObject.activeSelf)
        {
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePosition.z = 0;
            DragDisplay.instance.gameObject.transform.position = mousePosition;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A selected index of -1 means no ticket is held, so there is nothing to drop.
        if(_PlayerModel.MassarceModeInfo.SelectedTicketIndex == -1)
        {
            return;
        }

        DragDisplay.HideDragDisplay();

        // Releasing over this slot keeps the ticket; releasing anywhere else clears the selection.
        if (DragDisplay.instance.MouseData.MouseOverTicketId != ItemDB.MassarceTicket)
        {
            //DropItem
            this.SendCommand(new SetMassarceTicketCommand(-1));
        }
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_PlayerModel.MassarceModeInfo.SelectedTicketIndex == -1)
        {
            return;
        }

        // The drag icon reuses the slot's current sprite, and OnDrag moves it only while that
        // display is active.
        DragDisplay.ShowDragDisplay(TicketDisplayImage.sprite, null, null, "");
    }
}
