/*
 * Shows a localized description tooltip while the pointer is over the slot and hides it on exit.
 * For a slot flagged as demon, the description key comes from the demon gas buff's configured
 * name; otherwise it comes from the effect type.
 */
using DG.Tweening;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.EventSystems;

public class AbyssEffectSlotView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public AbyssEffectType AbyssEffectType;
    public bool IsDemonAbyssEffect;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (IsDemonAbyssEffect)
        {
            // The key is the buff name plus "_Desc" in BuffTable, and the early return skips the
            // type-based tooltip below.
            CommonToolTip<string>.ShowToolTip(new LocalizedString("BuffTable", this.GetSystem<BuffSystem>().GetBuffSO(BuffDB.DemonGas).Config.BuffName + "_Desc").GetLocalizedString());
            return;
        }
        CommonToolTip<string>.ShowToolTip(new LocalizedString("BuffTable", AbyssEffectType + "_Desc").GetLocalizedString());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }
}
