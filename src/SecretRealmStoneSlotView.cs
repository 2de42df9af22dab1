using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows the selected stone and opens or closes the picker. SecretRealmStonesPickSlotViews must be
/// ordered by stone type, starting at SecretRealmStone_1.
/// </summary>
public class SecretRealmStoneSlotView : MonoBehaviour, IController, IPointerClickHandler {
    public Image SelectedSecretRealmStoneDiapley;
    public Sprite NormalSlotSprite;
    public GameObject SecretRealmStonesPickView;
    public SecretRealmStonesPickSlotView[] SecretRealmStonesPickSlotViews;

    private void Start() {
        this.RegisterEvent<SecretRealmStoneSelectedEvent>(e => {
            SelectedSecretRealmStoneDiapley.sprite = GetDisplaySprite(e.SecretRealmStoneType);
            SecretRealmStonesPickView.SetActive(false);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // 初始设置
        SelectedSecretRealmStoneDiapley.sprite = GetDisplaySprite(this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType);

        // 秘境石数量变化时更新
        this.RegisterEvent<SharedCurrencyModifyEvent>(e => {
            if (e.SharedCurrencyType >= SharedCurrencyType.SecretRealmStone_1 && e.SharedCurrencyType <= SharedCurrencyType.SecretRealmStone_5) {
                // Subtracting the first stone type turns the enum value into an array index. For
                // example, SecretRealmStone_1 maps to 0, and the next stone type maps to 1.
                SecretRealmStonesPickSlotViews[e.SharedCurrencyType - SharedCurrencyType.SecretRealmStone_1].UpdateSecretRealmStoneCount();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }

    public void OnPointerClick(PointerEventData eventData) {
        SecretRealmStonesPickView.SetActive(!SecretRealmStonesPickView.activeSelf);
    }

    /// <summary>
    /// The picker closes when this view is disabled, so it does not stay open the next time the
    /// panel is shown.
    /// </summary>
    private void OnDisable() {
        SecretRealmStonesPickView.SetActive(false);
    }

    /// <summary>
    /// Any value outside the stone range, such as None, falls back to the empty slot sprite.
    /// </summary>
    private Sprite GetDisplaySprite(SharedCurrencyType secretRealmStoneType) {
        if (secretRealmStoneType >= SharedCurrencyType.SecretRealmStone_1 && secretRealmStoneType <= SharedCurrencyType.SecretRealmStone_5) {
            return SecretRealmStonesPickSlotViews[secretRealmStoneType - SharedCurrencyType.SecretRealmStone_1].StoneSprite;
        }
        return NormalSlotSprite;
    }
}
