/*
 * One selectable support gem in the pick view. It greys itself out when its gem level is above the
 * slot being filled, shows the gem tooltip on hover, and on pick writes its SupportId into that
 * slot.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SupportPickEntry : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public int SupportId;
    public Image GemImage;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void OnEnable()
    {
        var supportGemSO = this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId);

        // Reads SupportGemToPick without a null check, so the entry must only be enabled while a
        // pick is in progress.
        if (supportGemSO.GemLevel <= DragDisplay.instance.MouseData.SupportGemToPick.GemLevel)
        {
            GemImage.color = Color.white;
        }
        else
        {
            GemImage.color = Color.gray;
        }
    }

    public void OnPick()
    {
        // A gem is accepted only by an empty slot, marked by SupportGemID -1, and only when the
        // gem's level is at or below the slot's level.
        if (DragDisplay.instance.MouseData.SupportGemToPick != null
            && DragDisplay.instance.MouseData.SupportGemToPick.SupportGemID == -1)
        {
            var supportGemSO = this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId);

            if (supportGemSO.GemLevel <= DragDisplay.instance.MouseData.SupportGemToPick.GemLevel)
            {
                DragDisplay.instance.MouseData.SupportGemToPick.SupportGemID = SupportId;
                // The hovered slot is refreshed and the tooltip hidden before HidePickView runs,
                // because HidePickView nulls InventorySlotViewMouseOver and SupportGemToPick.
                DragDisplay.instance.MouseData.InventorySlotViewMouseOver.ShowItem();

                CommonToolTip<SupportGemConfigSO>.HideToolTip();
                SupportGemView.Instance.HidePickView();
            }
        }
    }

   

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DragDisplay.instance.MouseData.SupportGemToPick != null )
        {
            var supportGemSO = this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId);
            CommonToolTip<SupportGemConfigSO>.ShowToolTip(supportGemSO);
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SupportGemConfigSO>.HideToolTip();
    }

}
