/*
 * Shows one buff icon of a unit, identified by BuffId, together with its tooltip. Hovering shows
 * the tooltip for the live buff instance and records this view in DragDisplay's mouse data.
 * Leaving, or being disabled while recorded, undoes both. BuffUpdateEvent keeps the icon fill and
 * layer count current.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using QFramework;
using TMPro;

/// <summary>
/// 只负责当前Buff的UI更新
/// </summary>
public class BuffView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public UnitBuffsManager Parent;
    public Image BuffIcon;

    public int BuffId;
    public TextMeshProUGUI BuffLayer;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        CommonToolTip<BuffInstance>.ShowToolTip(Parent.Parent.GetUnitInstance().UnitBuffs.GetBuffInstance(BuffId));
        DragDisplay.instance.MouseData.BuffViewOver = this;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<BuffInstance>.HideToolTip();
        DragDisplay.instance.MouseData.BuffViewOver = null;
    }

    private void Start()
    {
        this.RegisterEvent<BuffUpdateEvent>(e =>
        {
            if(Parent.Parent.GetUnitInstance() == null)
            {
                return;
            }

            // The owner is compared by reference with the unit looked up through Parent.Parent,
            // and the buff by its config ID.
            if (ReferenceEquals(e.Owner, Parent.Parent.GetUnitInstance()) && e.BuffInstance.BuffSO.Config.BuffID == BuffId)
            {
                // The fill is CurrentDuration over TotalDuration, so 3 of 10 gives 0.3.
                BuffIcon.fillAmount = e.BuffInstance.CurrentDuration / e.BuffInstance.TotalDuration;
                // A single layer shows no number, while two or more show the count.
                BuffLayer.text = e.BuffInstance.Layer > 1 ? e.BuffInstance.Layer.ToString() : "";
                // The buff's effect object on the unit shows the layers too when it has a BuffDisplay.
                BuffDisplay effectDisplay = Parent.BuffEffects.TryGetValue(BuffId, out GameObject effect) ? effect.GetComponent<BuffDisplay>() : null;
                if (effectDisplay != null) effectDisplay.SetBuffLayerText(e.BuffInstance.Layer);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private void OnDisable()
    {
        // Only the view recorded as hovered clears the tooltip, so disabling a different view does
        // not hide a tooltip that belongs to another one.
        if(ReferenceEquals(DragDisplay.instance.MouseData.BuffViewOver, this))
        {
            CommonToolTip<BuffInstance>.HideToolTip();
            DragDisplay.instance.MouseData.BuffViewOver = null;
        }
    }
}
