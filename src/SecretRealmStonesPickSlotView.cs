/*
 * One entry in the stone picker. It shows how many stones of its type the player holds and masks
 * itself when the count is zero. A click sends PickSecretRealmStoneCommand unless the shown count
 * is zero or less, and hovering shows the matching item tooltip.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class SecretRealmStonesPickSlotView : MonoBehaviour, IController, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
    public Sprite StoneSprite;
    public GameObject MaskImage;
    public SharedCurrencyType SecretRealmStoneType;
    public TextMeshProUGUI SecretRealmStoneCountText;

    private ItemManageSystem _ItemManageSystem;

    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }

    private void Awake() {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    /// <summary>
    /// The count is re-queried each time the entry is enabled, so it is current whenever the picker
    /// opens.
    /// </summary>
    private void OnEnable() {
        UpdateSecretRealmStoneCount();
    }

    public void UpdateSecretRealmStoneCount() {
        int amount = this.SendQuery(new SharedCurrencyAmountQuery(SecretRealmStoneType));
        SecretRealmStoneCountText.text = amount.ToString();
        MaskImage.SetActive(amount == 0);
    }

    public void OnPointerClick(PointerEventData eventData) {
        // The check parses the displayed text rather than querying again, so it depends on
        // UpdateSecretRealmStoneCount having run.
        if (SecretRealmStoneCountText.text.ToInt()<=0){
            return;
        }
        CommonToolTip<ItemConfigSO>.HideToolTip();
        this.SendCommand(new PickSecretRealmStoneCommand(SecretRealmStoneType));
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // The item id keeps the stone's offset from the first stone type. SecretRealmStone_1 maps
        // to ItemDB.SecretRealmStone_1, and the next stone maps to that id plus 1.
        CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(ItemDB.SecretRealmStone_1 + (int)SecretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone_1));
    }

    public void OnPointerExit(PointerEventData eventData) {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }
}
