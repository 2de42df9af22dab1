/*
 * One merge material slot, indexing PetShopInfo.MergeMaterialSelections by SlotIndex. A left-click
 * marks it as the pick slot in PetSystem and opens the material pick panel, hiding the merged egg
 * inventory view. A right-click clears the slot and reverses that. Refresh shows either the empty
 * or the filled layout, tints the selected slot and fills in the icon and stock amount, rerunning
 * on merge material and shared currency events. Awake arranges raycasts and sorting so the root
 * image takes pointer input and the material draws above sprite backgrounds.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PetMergeMaterialSlotView : MonoBehaviour, IController, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Used directly as an index into MergeMaterialSelections by Refresh and hover, so it must lie
    /// within that list.
    /// </summary>
    public int SlotIndex;
    public GameObject MaterialPickRoot;
    public GameObject EmptyRoot;
    public GameObject MaterialRoot;
    public Image MaterialIcon;
    public TextMeshProUGUI MaterialNameText;
    public TextMeshProUGUI MaterialAmountText;
    public TextMeshProUGUI MaterialRateText;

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
        DisableChildRaycasts();
        KeepMaterialDisplayAboveSpriteBackground();
    }

    void Start()
    {
        this.RegisterEvent<PetMergeMaterialModifyEvent>(_ =>
        {
            Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<SharedCurrencyModifyEvent>(_ =>
        {
            Refresh();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        Refresh();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // PetSystem is fetched again here if it is still null.
        if (_PetSystem == null) _PetSystem = this.GetSystem<PetSystem>();

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            _PetSystem.ClearMergeMaterial(SlotIndex);
            SetMaterialPickRootActive(false);
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Marks this slot as the pick target before the picker opens.
            _PetSystem.SetMergeMaterialPickSlot(SlotIndex);
            SetMaterialPickRootActive(true);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PetMergeMaterialSelection selection = _PlayerModel.PetShopInfo.MergeMaterialSelections[SlotIndex];
        // An ItemId below zero means no concrete item, so no tooltip is shown.
        if (selection.ItemId >= 0)
        {
            CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(selection.ItemId));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }

    /// <summary>
    /// Hides the tooltip so it doesn't linger if the slot is disabled while hovered.
    /// </summary>
    void OnDisable()
    {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }

    private void SetMaterialPickRootActive(bool isActive)
    {
        if (MaterialPickRoot != null)
        {
            MaterialPickRoot.SetActive(isActive);
        }

        // The merged egg view is shown exactly when the pick panel is hidden, found under
        // MaterialPickRoot's grandparent by name.
        Transform pickRoot = MaterialPickRoot == null ? null : MaterialPickRoot.transform.parent?.parent;
        Transform mergedEggRoot = pickRoot == null ? null : pickRoot.Find("MergedEggInventoryView");
        if (mergedEggRoot != null)
        {
            mergedEggRoot.gameObject.SetActive(!isActive);
        }
    }

    private void Refresh()
    {
        // Both references are fetched again when null before the model is read.
        if (_PlayerModel == null) _PlayerModel = this.GetModel<PlayerModel>();
        if (_ItemManageSystem == null) _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        PetMergeMaterialSelection selection = _PlayerModel.PetShopInfo.MergeMaterialSelections[SlotIndex];
        // Emptiness follows the Type alone; ItemId is checked separately below, since a typed
        // selection can still have an ItemId below zero.
        bool hasMaterial = selection.Type != PetMergeMaterialType.None;

        if (EmptyRoot != null)
        {
            EmptyRoot.SetActive(!hasMaterial);
        }

        if (MaterialRoot != null)
        {
            MaterialRoot.SetActive(hasMaterial);
        }

        Image slotImage = GetComponent<Image>();
        if (slotImage != null)
        {
            // The selected slot gets a faint white overlay at alpha 0.12, the rest are fully
            // transparent; at alpha 0 the Image is invisible but still receives pointer events.
            slotImage.color = _PlayerModel.PetShopInfo.SelectedMergeMaterialSlotIndex == SlotIndex
                ? new Color(1f, 1f, 1f, 0.12f)
                : new Color(1f, 1f, 1f, 0f);
        }

        if (!hasMaterial)
        {
            if (MaterialIcon != null) MaterialIcon.sprite = null;
            if (MaterialNameText != null) MaterialNameText.text = "";
            if (MaterialAmountText != null) MaterialAmountText.text = "";
            if (MaterialRateText != null) MaterialRateText.text = "";
            return;
        }

        ItemConfigSO itemConfig = selection.ItemId >= 0 ? _ItemManageSystem.GetItemConfig(selection.ItemId) : null;
        if (MaterialIcon != null) MaterialIcon.sprite = itemConfig == null ? null : itemConfig.ItemIcon;
        // Name and rate texts are always left blank, even for a filled slot.
        if (MaterialNameText != null) MaterialNameText.text = "";
        // Shows the player's current stock of the item, blank when there is no item ID.
        if (MaterialAmountText != null) MaterialAmountText.text = selection.ItemId < 0 ? "" : _ItemManageSystem.GetMaterialAmount(selection.ItemId).ToString();
        if (MaterialRateText != null) MaterialRateText.text = "";
    }

    private void DisableChildRaycasts()
    {
        Image rootImage = GetComponent<Image>();
        Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            // The root Image is skipped so it remains the one raycast target and gets clicks and
            // hover for the whole slot.
            if (graphics[i] == rootImage)
            {
                continue;
            }

            graphics[i].raycastTarget = false;
        }
    }

    private void KeepMaterialDisplayAboveSpriteBackground()
    {
        if (MaterialRoot == null) return;

        bool hasSpriteRenderer = false;
        // Ends one above the highest sprite order: orders 2 and 5 give 6. Starting from 0 means
        // all-negative orders give 0, e.g. a single -3 gives max(0, -2) = 0.
        int maxSortingOrder = 0;
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            hasSpriteRenderer = true;
            maxSortingOrder = Mathf.Max(maxSortingOrder, spriteRenderers[i].sortingOrder + 1);
        }

        Canvas materialCanvas = MaterialRoot.GetComponent<Canvas>();
        if (!hasSpriteRenderer)
        {
            if (materialCanvas != null)
            {
                // Without sprite backgrounds, any override canvas is removed so the material sorts
                // with its parent canvas again; Destroy takes effect at the end of the frame.
                Destroy(materialCanvas);
            }
            return;
        }

        if (materialCanvas == null)
        {
            materialCanvas = MaterialRoot.AddComponent<Canvas>();
        }
        // Override sorting on the "UI" layer at the computed order draws the material above every
        // child SpriteRenderer.
        materialCanvas.overrideSorting = true;
        materialCanvas.sortingLayerName = "UI";
        materialCanvas.sortingOrder = maxSortingOrder;
    }
}
