/*
 * Lets the player save the batch view's current settings into a preset slot chosen in a dropdown,
 * or load a slot back, and relabels the slots whenever the locale changes. A successful load
 * returns the owner panel to page 0, and an empty slot shows a status message instead.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class InventoryPresetView : MonoBehaviour
{
    public InventoryBatchView Batch;

    public InventorySalePanel Owner;

    public TMPro.TMP_Dropdown Presets;

    public TMPro.TMP_Text Status;

    public Button Save;

    public Button Load;

    public Button Close;

    private void Start()
    {
        Save.onClick.AddListener(delegate
        {
            Status.text = InventoryBatchView.Localize(Batch.SavePreset(Presets.value) ? "PresetSaved" : "PresetReadOnly");
        });
        Load.onClick.AddListener(delegate
        {
            if (Batch.LoadPreset(Presets.value))
            {
                Owner.ShowPage(0);
            }
            else
            {
                Status.text = InventoryBatchView.Localize("PresetEmpty");
            }
        });
        Close.onClick.AddListener(Owner.Close);
        Presets.onValueChanged.AddListener(delegate
        {
            // Save stays disabled for indices 0 and 1. The same check runs once at Start for the
            // initial value.
            Save.interactable = Presets.value >= 2;
        });
        Save.interactable = Presets.value >= 2;
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += Refresh;
        Refresh(null);
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= Refresh;
    }

    private void Refresh(Locale locale)
    {
        for (int i = 0; i < Presets.options.Count; i++)
        {
            // Option i takes the key "Preset" + i, so the labels follow dropdown order.
            Presets.options[i].text = InventoryBatchView.Localize("Preset" + i);
        }
        Presets.RefreshShownValue();
        Status.text = "";
    }
}
