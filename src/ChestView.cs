/*
 * A chest NPC whose left click toggles it open or closed, keeping the animator's IsOpen bool and
 * the panel in step with IsOpen. When a UIInactiveEvent for the Chest panel arrives, it closes, so
 * closing the panel elsewhere also shuts the chest.
 */
using UnityEngine;
using QFramework;
using UnityEngine.EventSystems;

public class ChestView : NPCView, IPointerClickHandler, IPointerEnterHandler
{
    public AudioClip OpenSound;

    public bool IsOpen { set; get; }

    /// <summary>
    /// The class lists IPointerClickHandler again, so interface calls reach this method instead of
    /// NPCView's hidden one.
    /// </summary>
    public new void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsOpen = !IsOpen;

            NPCAnimator.SetBool("IsOpen", IsOpen);
            NPCPanel.SetActive(IsOpen);

            // The sound plays on both opening and closing.
            SoundManager.Instance.PlayEffect(OpenSound);
        }
    }

    public new void OnPointerEnter(PointerEventData eventData)
    {
        if (!IsOpen)
        {
            NPCAnimator.SetTrigger("WaveHand");
        }

        if (NPCSpriteRenderer != null)
        {
            NPCSpriteRenderer.material.SetFloat("_OuterOutlineFade", 1);
        }
    }

    private void Start()
    {
        // The listener is removed when this GameObject is destroyed.
        this.RegisterEvent<UIInactiveEvent>(e =>
        {
            if (e.PanelType == UIPanelType.Chest)
            {
                CloseChest();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void CloseChest()
    {
        IsOpen = false;
        NPCAnimator.SetBool("IsOpen", IsOpen);
        NPCPanel.SetActive(IsOpen);
    }
}
