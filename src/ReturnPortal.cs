/*
 * Spins a RectTransform while the pointer is over this object and stops the spin when the pointer
 * leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ReturnPortal : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool _IsRotate = false;
    public float RotateSpeed = 0;
    public RectTransform PortalRotationTransform;
    void Update()
    {
        if (_IsRotate)
        {
            // The negative forward axis gives a clockwise turn on screen. Multiplying by deltaTime
            // makes RotateSpeed degrees per second, so the default of 0 does not spin.
            PortalRotationTransform.Rotate(-1 * Vector3.forward * Time.deltaTime * RotateSpeed);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _IsRotate = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _IsRotate = false;
    }
}
