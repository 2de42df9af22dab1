/*
 * Plays optional one-shot UI sounds through SoundManager.Instance when the object is enabled, when
 * the pointer enters it and when it is clicked; any clip left null is skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SoundHandle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    public AudioClip OnEnableSound;
    public AudioClip OnPointerEnterSound;
    public AudioClip OnClickSound;

    public void OnEnable()
    {
        if (OnEnableSound != null)
        {
            SoundManager.Instance.PlayEffect(OnEnableSound);
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnClickSound != null)
        {
            SoundManager.Instance.PlayEffect(OnClickSound);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (OnPointerEnterSound != null)
        {
            SoundManager.Instance.PlayEffect(OnPointerEnterSound);
        }
    }
}
