/*
 * Shows the item tooltip while the pointer is over this UI element and hides it on exit. The
 * tooltip's config is looked up for ItemID through ItemManageSystem.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemConfigHelper : MonoBehaviour, IController, IPointerEnterHandler,IPointerExitHandler {
    public int ItemID;

    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        CommonToolTip<ItemConfigSO>.ShowToolTip(GameCore.Interface.GetSystem<ItemManageSystem>().GetItemConfig(ItemID));
    }

    public void OnPointerExit(PointerEventData eventData) {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }
}
