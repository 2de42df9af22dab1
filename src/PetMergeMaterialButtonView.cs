/*
 * A button for one merge material item, chosen by ItemId. A click asks PetSystem to put that
 * material into the currently selected merge slot. On success the material pick panel closes and
 * the merged egg inventory view comes back; on failure a localized reason is shown. Refresh keeps
 * the amount, icon and locked overlay in line with the player's stock and the slot rules, and it
 * reruns on merge material, inventory and shared currency events.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class PetMergeMaterialButtonView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Item config ID this button stands for; the icon, amount, rule check, hint and tooltip all
    /// key on it.
    /// </summary>
    public int ItemId;
    public Button Button;
    public Image DisplayImage;
    public GameObject LockedImage;
    public GameObject PickRoot;
    public TextMeshProUGUI AmountText;

    private PlayerModel _PlayerModel;
    private ItemManageSystem _ItemManageSystem;
    private PetSystem _PetSystem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PetSystem = this.GetSystem<PetSystem>();

        if (Button == null)
        {
            Button = GetComponent<Button>();
        }

        if (DisplayImage == null)
        {
            // Falls back to a child named DisplayImage; if there is none, DisplayImage stays null
            // and every icon update is skipped.
            DisplayImage = transform.Find("DisplayImage")?.GetComponent<Image>();
        }

        ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(ItemId);
        if (DisplayImage != null && itemConfig != null)
        {
            DisplayImage.sprite = itemConfig.ItemIcon;
        }

        if (LockedImage != null)
        {
            // The overlay's graphics stop catching raycasts, so while it is shown it can't swallow
            // clicks or hover meant for the button beneath.
            Graphic[] lockedGraphics = LockedImage.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < lockedGraphics.Length; i++)
            {
                lockedGraphics[i].raycastTarget = false;
            }
        }
    }

    void Start()
    {
        Button.onClick.AddListener(() =>
        {
            // The hover tooltip is hidden before a rejection window may open over it.
            CommonToolTip<ItemInstruction>.HideToolTip();

            // TrySetMergeMaterial makes the decision; on false nothing is closed and
            // ShowCannotSelectHint tells the player why.
            if (!_PetSystem.TrySetMergeMaterial(ItemId))
            {
                ShowCannotSelectHint();
                Refresh();
                return;
            }

            if (PickRoot != null)
            {
                PickRoot.SetActive(false);
            }

            SetMergedEggRootActive(true);
            Refresh();
        });

        this.RegisterEvent<PetMergeMaterialModifyEvent>(_ =>
        {
            Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<InventorySlotModifyEvent>(_ =>
        {
            Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<SharedCurrencyModifyEvent>(_ =>
        {
            Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        Refresh();
    }

    private void Refresh()
    {
        ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(ItemId);
        int amount = _ItemManageSystem.GetMaterialAmount(ItemId);
        // Selectable only with stock above zero and the rules accepting this material at the
        // selected slot; an amount of 0 shows the lock whatever the rules say.
        bool isSelectable = amount > 0 && CanSelectCurrentItem();

        if (AmountText != null)
        {
            AmountText.text = amount.ToString();
        }

        if (DisplayImage != null && itemConfig != null)
        {
            DisplayImage.sprite = itemConfig.ItemIcon;
        }

        if (Button != null)
        {
            // The button stays interactable even while locked, so a locked click still reaches the
            // listener and produces the rejection hint.
            Button.interactable = true;
        }

        if (LockedImage != null)
        {
            LockedImage.SetActive(!isSelectable);
        }
    }

    private void SetMergedEggRootActive(bool isActive)
    {
        // The merged egg view is found as a child named "MergedEggInventoryView" of PickRoot's
        // grandparent; if any link is missing, nothing changes.
        Transform pickRoot = PickRoot == null ? null : PickRoot.transform.parent?.parent;
        Transform mergedEggRoot = pickRoot == null ? null : pickRoot.Find("MergedEggInventoryView");
        if (mergedEggRoot != null)
        {
            mergedEggRoot.gameObject.SetActive(isActive);
        }
    }

    private bool CanSelectCurrentItem()
    {
        ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(ItemId);
        // The item name must map to a merge material type, and that type must be allowed at the
        // selected slot given the current selections; the tier is not used here.
        return itemConfig != null
            && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType type, out PetMergeMaterialTier tier)
            && PetCultivationRules.CanSetMergeMaterialAtSlot(
                _PlayerModel.PetShopInfo.MergeMaterialSelections,
                _PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex,
                type);
    }

    private void ShowCannotSelectHint()
    {
        ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(ItemId);
        // Most specific reason wins: not a merge material gives the invalid key, zero stock gives
        // not enough, otherwise the rules' reject key for this type, falling back to invalid when
        // that is empty.
        string messageKey = "PetMergeMaterialInvalid";
        if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType type, out PetMergeMaterialTier _))
        {
            if (_ItemManageSystem.GetMaterialAmount(ItemId) <= 0)
            {
                messageKey = "PetTrainingMaterialNotEnough";
            }
            else
            {
                messageKey = PetCultivationRules.GetMergeMaterialRejectKey(this.GetModel<PlayerModel>().PetShopInfo.MergeMaterialSelections, type);
                if (string.IsNullOrEmpty(messageKey))
                {
                    messageKey = "PetMergeMaterialInvalid";
                }
            }
        }

        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", messageKey).GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        }, () =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(ItemId);
        if (itemConfig != null)
        {
            // The item config is wrapped in a CraftMaterial so the shared item tooltip can show
            // it.
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(new CraftMaterial(itemConfig), InventoryType.Inventory));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemInstruction>.HideToolTip();
    }
}
