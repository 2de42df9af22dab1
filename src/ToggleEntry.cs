/*
 * A tab entry that shows or hides its content panel as its Toggle changes. It reports its index
 * through OnToggle when turned on. While the entry is locked, hovering over it shows a localized
 * explanation of the lock.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class ToggleEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Action<int> OnToggle;
    public int ToggleIdx;

    public GameObject ToggleContent;
    public Toggle Toggle;
    public GameObject LockImage;
    public GameObject Hint;
    public string ToggleText;
    bool _IsLock;

    public void SwitchOnToggle(bool isOn) {
        if (ToggleContent != null) {
            ToggleContent.SetActive(isOn);
        }

        if (isOn) {
            // Only the on transition is reported, so listeners receive the newly selected index.
            OnToggle?.Invoke(ToggleIdx);
        }
    }

    public void ModifyHint(bool isShow) {
        // The activeSelf check skips redundant SetActive calls.
        if (Hint != null && Hint.activeSelf != isShow) {
            Hint.SetActive(isShow);
        }
    }

    public void ModifyLock(bool isShow) {
        // _IsLock changes only when the lock image actually toggles, so an entry without a
        // LockImage never counts as locked.
        if (LockImage != null && LockImage.activeSelf != isShow) {
            _IsLock = isShow;
            LockImage.SetActive(isShow);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (_IsLock) {
            // The key is ToggleText with "_LockInfo" appended, so "Shop" looks up "Shop_LockInfo".
            CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable", ToggleText + "_LockInfo").GetLocalizedString());
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        CommonToolTip<string>.HideToolTip();
    }
}
