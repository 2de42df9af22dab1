/*
 * Shows a tooltip with the GameInfoTable string keyed by ObjectString while the pointer is over
 * this object, and hides it on exit. The lookup runs again on every enter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class HelperObject:MonoBehaviour,IPointerEnterHandler,IEventSystemHandler,IPointerExitHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable", ObjectString).GetLocalizedString());
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		CommonToolTip<string>.HideToolTip();
	}

	public string ObjectString;
}
