/*
 * One clickable entry in the guide list, bound to GuideItemId. A legendary item that is not
 * unlocked shows "???" with _StrongTintFade set to 1 on a per-instance material; otherwise the
 * localized name is shown with the value at 0. The entry refreshes on enable and on each locale
 * change while enabled, and a left click opens the detail panel unless the item is a locked
 * legendary.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class GuideItemSlotView : MonoBehaviour, IController, IPointerClickHandler
{
    public int GuideItemId;
    public Image DisplayImage;
    public TextMeshProUGUI GuideItemNameText;

    public GuideItemInfoView GuideItemInfoView;

    protected ItemManageSystem _ItemManageSystem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    protected void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        // Copying the material lets the float set below affect only this entry and not other
        // Images sharing the material.
        DisplayImage.material = Instantiate(DisplayImage.material);
    }

    private void OnEnable()
    {
        // Subscribed only while enabled; OnDisable removes the handler.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        UpdateLegendGuideLockedView();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        UpdateLegendGuideLockedView();
    }

    public void UpdateLegendGuideLockedView()
    {
        // GuideItemId must name an equipment config, since the result is used without a null
        // check.
        EquipmentConfigSO equipmentConfigSO = _ItemManageSystem.GetItemConfig(GuideItemId) as EquipmentConfigSO;
        if (equipmentConfigSO.IsLegendary)
        {
            if (!_ItemManageSystem.IsLegendGuideItemUnlock(equipmentConfigSO))
            {
                GuideItemNameText.text = "???";
                DisplayImage.materialForRendering.SetFloat("_StrongTintFade", 1f);
                return;
            }
        }
        DisplayImage.materialForRendering.SetFloat("_StrongTintFade", 0f);
        GuideItemNameText.text = new LocalizedString("ItemTable", equipmentConfigSO.ItemName + "_Name").GetLocalizedString();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button opens the details.
        if (eventData.button != PointerEventData.InputButton.Left) return;

        EquipmentConfigSO equipmentConfigSO = _ItemManageSystem.GetItemConfig(GuideItemId) as EquipmentConfigSO;
        if (equipmentConfigSO.IsLegendary)
        {
            if (!_ItemManageSystem.IsLegendGuideItemUnlock(equipmentConfigSO))
            {
                return;
            }
        }
        GuideItemInfoView.ShowGuideItemInfoView(equipmentConfigSO);
    }
}
