/*
 * Handles one deploy position on the battle formation: it draws the unit placed there and lets the
 * player drag it onto another position to swap the two. The pointer handlers write this position's
 * index into DragDisplay's shared mouse data, or -1 on exit. OnEndDrag reads that value to find
 * the drop target before asking PetSystem to swap. ShowDeployPositionView must run before any
 * drag, because it fetches the ItemManageSystem and PetSystem references the drag handlers use.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using QFramework;

public class DeployPositionView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler,IEndDragHandler,IDragHandler, IController
{
    public int DeployPosition;
    public Image DeployDisplayImage;
    public Image DeployBorderImage;
    PetSystem _PetSystem;
    ItemManageSystem _ItemManageSystem;

    public void OnPointerEnter(PointerEventData eventData)
    {
        DragDisplay.instance.MouseData.MouseOverDeployPosition = DeployPosition;
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (DragDisplay.instance.gameObject.activeSelf)
        {
            // The z value is reset to 0 so the drag icon sits at z 0 rather than at the depth the
            // conversion returns.
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePosition.z = 0;
            DragDisplay.instance.transform.position = mousePosition;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemInstruction>.HideToolTip();
        DragDisplay.instance.MouseData.MouseOverDeployPosition = -1;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // An empty position cannot be dragged. A pet position can be dragged only if the pet
        // battle slot at index (int)deploy is available, while the player position has no such
        // check.
        var deploy = this.SendQuery(new DeployUnitTypeQuery(DeployPosition));
        if(deploy == DeployUnitType.None)
        {
            return;
        }
        if (deploy != DeployUnitType.Player && !_ItemManageSystem.GetInventory(InventoryType.PetBattle).Slots[(int)deploy].IsAvaliable)
        {
            return;
        }
        DragDisplay.ShowDragDisplay(DeployDisplayImage.sprite, null, null, "");
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Repeats the begin-drag checks, so releasing a drag that never showed the icon does
        // nothing.
        var deploy = this.SendQuery(new DeployUnitTypeQuery(DeployPosition));
        if (deploy == DeployUnitType.None)
        {
            return;
        }
        if (deploy != DeployUnitType.Player && !_ItemManageSystem.GetInventory(InventoryType.PetBattle).Slots[(int)deploy].IsAvaliable)
        {
            return;
        }


        DragDisplay.HideDragDisplay();

        // The icon is hidden before the permission check, so a refused swap still clears it.
        if (!this.GetSystem<ItemManageSystem>().CanAdjust())
        {
            //Dont have adjust permission
            return;
        }

        int mouseOverWhichDeployPositionView = DragDisplay.instance.MouseData.MouseOverDeployPosition;
        // A value of -1 means the cursor was over no deploy position on release; dropping onto
        // itself is ignored too.
        if (mouseOverWhichDeployPositionView == -1 || mouseOverWhichDeployPositionView == DeployPosition)
        {
            return;
        }

        _PetSystem.SwapDeployPosition(DeployPosition, mouseOverWhichDeployPositionView);
    }

    public void ShowDeployPositionView()
    {
        // Starts transparent and borderless; only the player position or a filled, available pet
        // slot makes the image opaque below.
        DeployDisplayImage.color = new Color32(255,255,255,0);
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PetSystem = this.GetSystem<PetSystem>();
        DeployBorderImage.gameObject.SetActive(false);
        var deployType = this.SendQuery(new DeployUnitTypeQuery(DeployPosition));

        if(deployType == DeployUnitType.Player)
        {
            DeployDisplayImage.sprite = this.GetSystem<TalentTreeSystem>().GetPlayerSpecConfig(this.GetModel<PlayerModel>().Spec).SpecIcon;
            DeployDisplayImage.color = Color.white;
            return;
        }else if(deployType == DeployUnitType.None)
        {
            DeployDisplayImage.sprite = null;
            return;
        }

        // For a pet, the slot index is the deploy unit type's integer value; an unavailable or
        // empty slot falls through to clearing the sprite.
        if (_ItemManageSystem.GetInventory(InventoryType.PetBattle).Slots[(int)deployType].IsAvaliable)
        {
            var item = _ItemManageSystem.GetInventory(InventoryType.PetBattle).Slots[(int)deployType].Item;

            if(item != null)
            {
                DeployDisplayImage.sprite = _ItemManageSystem.GetItemConfig(item.ItemID).ItemIcon;
                DeployDisplayImage.color = Color.white;


                DeployBorderImage.gameObject.SetActive(true);

                ModifyImageBorderColor();
                return;
            }
        }
        DeployDisplayImage.sprite = null;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void ModifyImageBorderColor()
    {
        // The border tint depends on which of the first three saved deploy positions equals this
        // one. For example, if DeployPositions[1] equals DeployPosition, the second tint is used.
        // A position matching none of them keeps its current color.
        var deployPosition = this.SendQuery(new HeroSaveQuery()).DeployPositions;
        if (DeployPosition == deployPosition[0])
        {
            DeployBorderImage.color = new Color(1f, 0.45f, 0.45f, 0.47f);
        }
        else if (DeployPosition == deployPosition[1])
        {
            DeployBorderImage.color = new Color(0.98f, 1f, 0.45f, 0.47f);
        }
        else if (DeployPosition == deployPosition[2])
        {
            DeployBorderImage.color = new Color(0.45f, 0.64f, 1f, 0.47f);
        }
    }
}
