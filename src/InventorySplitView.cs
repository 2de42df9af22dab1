/*
 * Drives a modal panel that splits one item stack in two. Open checks that the slot can be split,
 * stores the slot and item, and fills in half the stack. Apply parses the typed amount and passes
 * it to ItemManageSystem.TrySplitStack. On success the panel closes; on failure the error key is
 * kept so RefreshLocale can show it in the current language. Any edit to the amount clears the
 * error.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class InventorySplitView : MonoBehaviour
{
    public static InventorySplitView Instance;
    public GameObject Panel;
    public TMP_InputField Amount;
    public TMP_Text ItemName;
    public TMP_Text Status;
    public Button Half;
    public Button Confirm;
    public Button Cancel;
    InventorySlot _slot;
    Item _item;
    string _error;

    void Awake()
    {
        Instance = this;
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += RefreshLocale;
        Amount.onValueChanged.AddListener(_ => { _error = null; Status.text = ""; });
        // Fills in half the stack, rounded down, with a minimum of 1. A stack of 7 gives 3; with
        // no slot, Max(1, 0) gives 1.
        Half.onClick.AddListener(() => Amount.text = Mathf.Max(1, (_slot?.Amount ?? 0) / 2).ToString());
        Confirm.onClick.AddListener(Apply);
        Cancel.onClick.AddListener(() => Panel.SetActive(false));
        Panel.SetActive(false);
    }

    void OnDestroy()
    {
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= RefreshLocale;
        if (Instance == this) Instance = null;
    }

    void OnDisable() { if (Panel != null) Panel.SetActive(false); }

    void RefreshLocale(Locale _)
    {
        // The name key is the item's ItemName plus "_Name", looked up in the ItemTable string
        // table.
        if (_item != null) ItemName.text = new LocalizedString("ItemTable", _item.ItemName + "_Name").GetLocalizedString();
        Status.text = _error == null ? "" : InventoryBatchView.Localize(_error);
    }

    // Opens the input for a stack.
    public void Open(InventorySlot slot)
    {
        // Refuses null items, locked items or slots, stacks of one or fewer, and any state other
        // than the main screen.
        if (slot?.Item == null || slot.Item.IsLocked || slot.IsLocked || slot.Amount <= 1
            || GameCore.GameState.Value != GameStates.MainScreen) return;
        _slot = slot; _item = slot.Item; _error = null; RefreshLocale(null);
        Amount.text = (slot.Amount / 2).ToString();
        Panel.SetActive(true); Panel.transform.SetAsLastSibling(); Amount.Select(); Amount.ActivateInputField();
    }

    public void Apply()
    {
        // Keeps the key rather than the text, so a locale change re-translates the message.
        if (!int.TryParse(Amount.text, out var n)) { _error = "SplitInvalid"; RefreshLocale(null); return; }
        if (GameCore.Interface.GetSystem<ItemManageSystem>().TrySplitStack(_slot, _item, n, out var error)) Panel.SetActive(false);
        else { _error = error; RefreshLocale(null); }
    }
}
