/*
 * Keeps a static stack of open windows so that Escape closes only the topmost one, and at most one
 * per frame. Escape is ignored while a text field has focus or the system modal window is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ExtraWindow : MonoBehaviour
{
    public static bool HandlesEscape
    {
        get
        {
            // Also true in the frame a window closed, so other Escape handlers that check this
            // skip that same key press.
            return Open.Count > 0 || _closedFrame == Time.frameCount;
        }
    }

    private void OnEnable()
    {
        // Removing and then adding moves a re-enabled window to the top of the stack.
        Open.Remove(this);
        Open.Add(this);
        transform.SetAsLastSibling();
    }

    private void OnDisable()
    {
        Open.Remove(this);
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }
        // Once one window closes, the next one becomes topmost in this same frame and could
        // otherwise close too.
        if (_closedFrame == Time.frameCount)
        {
            return;
        }
        if (Open.Count == 0 || Open[Open.Count - 1] != this)
        {
            return;
        }
        if (SystemManager.instance != null && SystemManager.instance.ModalWindow.gameObject.activeInHierarchy)
        {
            return;
        }
        _closedFrame = Time.frameCount;
        if (OnClose != null)
        {
            OnClose.Invoke();
        }
        gameObject.SetActive(false);
    }

    private static readonly List<ExtraWindow> Open = new List<ExtraWindow>();
    private static int _closedFrame = -1;

    public UnityEvent OnClose;
}
