/*
 * Keeps DragDisplay's shared MouseData.CanSoldItem true while the pointer is over this area and
 * false once it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SoldArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        DragDisplay.instance.MouseData.CanSoldItem = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DragDisplay.instance.MouseData.CanSoldItem = false;
    }

    private void OnDisable()
    {
        // Disabling clears the flag, since an area hidden under the pointer gets no pointer-exit.
        // The null guard returns early when DragDisplay or its MouseData is gone.
        if (DragDisplay.instance == null || DragDisplay.instance.MouseData == null)
        {
            return;
        }
        DragDisplay.instance.MouseData.CanSoldItem = false;
    }
}
