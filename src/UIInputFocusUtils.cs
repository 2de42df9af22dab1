/*
 * Reports whether a text field has keyboard focus by checking the selected UI object and its
 * parents for a focused TextMeshPro or legacy input field.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UIInputFocusUtils
{
    public static bool IsTextInputFocused()
    {
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }

        var selectedObject = EventSystem.current.currentSelectedGameObject;
        // GetComponentInParent also checks the selected object itself, so selecting a field's
        // child element still counts.
        var tmpInput = selectedObject.GetComponentInParent<TMP_InputField>();
        if (tmpInput != null && tmpInput.isFocused)
        {
            return true;
        }

        var legacyInput = selectedObject.GetComponentInParent<InputField>();
        return legacyInput != null && legacyInput.isFocused;
    }
}
