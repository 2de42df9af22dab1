/*
 * Holds the pet shop's per-player UI state and drives the shop window: refreshing eggs for gold,
 * merging pets, and choosing merge materials for two slots. PetShopView reads and writes the
 * PetShopInfo kept in PlayerModel. It hands material changes and merging to PetSystem, and
 * inventory and gold work to ItemManageSystem. The chosen material item ids persist through
 * PlayerPrefs: they are loaded into the model on the first enable and written back on every
 * disable. Closing goes through a check on the merged-egg slot, installed as the panel's CanClose
 * delegate in OnEnable.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

public struct PetShopInfo
{
    /// <summary>
    /// -1 means no merged slot is under the mouse.
    /// </summary>
    public int MouseOverPetMergedSlotIndex;
    /// <summary>
    /// -1 means no material slot is being picked; OnDisable resets it to this value.
    /// </summary>
    public int SelectedMergeMaterialSlotIndex;
    /// <summary>
    /// Two pet slots, each -1 while empty.
    /// </summary>
    public int[] PetIndexs;
    /// <summary>
    /// Arrays are reference types, so every copy of this struct shares and mutates the same
    /// selection array.
    /// </summary>
    public PetMergeMaterialSelection[] MergeMaterialSelections;

    /// <summary>
    /// Because this is a struct, new PetShopInfo() with no arguments skips this constructor and
    /// leaves the arrays null. Passing any argument runs it and builds two empty pet slots and two
    /// None material selections.
    /// </summary>
    public PetShopInfo(int isMouseOverPetMergedSlot = -1)
    {
        MouseOverPetMergedSlotIndex = isMouseOverPetMergedSlot;
        SelectedMergeMaterialSlotIndex = -1;
        PetIndexs = new int[] { -1, -1 };
        MergeMaterialSelections = new PetMergeMaterialSelection[2];
        for (int i = 0; i < MergeMaterialSelections.Length; i++)
        {
            MergeMaterialSelections[i] = new PetMergeMaterialSelection(PetMergeMaterialType.None, PetMergeMaterialTier.None);
        }
    }
}

public class PetShopView : MonoBehaviour, IController
{
    public GameObject MergeMaterialPickRoot;

    private ItemManageSystem _ItemManageSystem;
    private PetSystem _PetSystem;
    private UIFunctionPanel _FunctionPanel;
    private bool _preferencesLoaded;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void OnEnable()
    {
        // Runs only on the first enable of this component. Later re-opens keep the in-memory
        // selections instead of reloading them from PlayerPrefs.
        if (!_preferencesLoaded)
        {
            _preferencesLoaded = true;
            var selections = this.GetModel<PlayerModel>().PetShopInfo.MergeMaterialSelections;
            for (int i = 0; i < selections.Length; i++)
            {
                // There is one key per slot index, so slot 1 reads "PetMerge.Material.1". A
                // missing key yields -1, meaning nothing was saved for that slot.
                int itemId = PlayerPrefs.GetInt("PetMerge.Material." + i.ToString(), -1);
                if (itemId < 0)
                {
                    continue;
                }

                ItemConfigSO itemConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(itemId);
                PetMergeMaterialType materialType;
                PetMergeMaterialTier materialTier;
                // A saved id is restored only if its item config exists, its item name maps to a
                // merge material, and the slot accepts that material type given the current
                // selections. Otherwise the slot keeps its default.
                if (itemConfig != null &&
                    PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out materialType, out materialTier) &&
                    PetCultivationRules.CanSetMergeMaterialAtSlot(selections, i, materialType))
                {
                    // Writes straight into the model's array, because selections is the same array
                    // reference.
                    selections[i] = new PetMergeMaterialSelection(materialType, materialTier, itemId);
                }
            }
        }

        if (_FunctionPanel == null)
        {
            _FunctionPanel = GetComponent<UIFunctionPanel>();
        }

        // Reassigned on every enable so that closing this panel goes through the merged-egg check.
        if (_FunctionPanel != null)
        {
            _FunctionPanel.CanClose = CanClosePetShop;
        }

        // Each open starts with the material picker hidden and the merged egg view shown.
        if (MergeMaterialPickRoot != null)
        {
            MergeMaterialPickRoot.SetActive(false);
        }

        SetMergedEggRootActive(true);
    }

    void OnDisable()
    {
        // Clears the slot being picked so a reopened shop starts with no slot selected. Then it
        // saves every slot's item id for the next first-enable load.
        this.GetModel<PlayerModel>().PetShopInfo.SelectedMergeMaterialSlotIndex = -1;
        var selections = this.GetModel<PlayerModel>().PetShopInfo.MergeMaterialSelections;
        for (int i = 0; i < selections.Length; i++)
        {
            PlayerPrefs.SetInt("PetMerge.Material." + i.ToString(), selections[i].ItemId);
        }
        PlayerPrefs.Save();
    }

    // Start is called before the first frame update
    void Start()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PetSystem = this.GetSystem<PetSystem>();
    }

    /// <summary>
    /// Looked up lazily because OnEnable, which installs this check, runs before Start caches the
    /// system.
    /// </summary>
    private bool CanClosePetShop()
    {
        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }

        // Only slot 0 of merged egg inventory 0 is checked; an empty slot allows closing.
        var mergedEggInventory = _ItemManageSystem.GetInventory(InventoryType.MergedEgg, 0).Slots[0];
        if (mergedEggInventory.Item == null)
        {
            return true;
        }

        // If the egg stack cannot fit in the main inventory, the bag-full notice is shown and the
        // method returns true. If it can fit, the move-to-bag notice is shown and the method
        // returns false.
        if (!_ItemManageSystem.CheckItemCanAddToInventory(mergedEggInventory.Item.ItemID, mergedEggInventory.Amount, InventoryType.Inventory))
        {
            var lackSpaceLocString = new LocalizedString("GameInfoTable", "PetMergedEggBagFullHint");
            SystemManager.instance.ModalWindow.ShowWindow("", lackSpaceLocString.GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "", "", () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                }, () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                }, null
            );
            return true;
        }

        var moveToBagLocString = new LocalizedString("GameInfoTable", "PetMergedEggMoveToBagHint");
        SystemManager.instance.ModalWindow.ShowWindow("", moveToBagLocString.GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "", "", () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null
        );
        return false;
    }

    public void TryClose()
    {
        // Deactivates only when the check passes; deactivation also runs OnDisable, which saves
        // the selections.
        if (CanClosePetShop())
        {
            gameObject.SetActive(false);
        }
    }

    public void RefreshEggs()
    {
        // Refreshing needs at least 100 gold; with less, the call does nothing. Holding either
        // Ctrl key skips the confirmation dialog.
        if (_ItemManageSystem.CheckGoldIsEnough(100))
        {
            var keyIsDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            if (keyIsDown)
            {
                RefreshAndCostMoney();
            }
            else
            {
                var locString = new LocalizedString("GameInfoTable", "RefreshConfirm");
                SystemManager.instance.ModalWindow.ShowWindow("", locString.GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
            "", () =>
            {
                RefreshAndCostMoney();
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null
        );
            }
        }
    }

    public void MergePets()
    {
        // When PetSystem reports the merge cannot happen, only a hint dialog is shown and MergeEgg
        // is not called.
        if (!_PetSystem.CanMergeEgg())
        {
            var tipsLocString = new LocalizedString("GameInfoTable", "CanNotMergePetHint");
            SystemManager.instance.ModalWindow.ShowWindow("", tipsLocString.GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "", "", () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null
        );
            return;
        }

        _PetSystem.MergeEgg();
    }

    public void SelectMergeMaterial(int itemId)
    {
        _PetSystem.TrySetMergeMaterial(itemId);
    }

    public void ClearMergeMaterial(int index)
    {
        _PetSystem.ClearMergeMaterial(index);
    }

    public void ClearCurrentMergeMaterial()
    {
        // Fetched lazily in case this runs before Start has cached the system.
        if (_PetSystem == null)
        {
            _PetSystem = this.GetSystem<PetSystem>();
        }

        int selectedIndex = this.GetModel<PlayerModel>().PetShopInfo.SelectedMergeMaterialSlotIndex;
        // Does nothing when no slot is selected (index -1).
        if (selectedIndex >= 0)
        {
            _PetSystem.ClearMergeMaterial(selectedIndex);
        }
    }

    public void ClearCurrentMergeMaterialAndClose()
    {
        // After clearing, the view returns to the state OnEnable sets: picker hidden, merged egg
        // view shown.
        ClearCurrentMergeMaterial();
        if (MergeMaterialPickRoot != null)
        {
            MergeMaterialPickRoot.SetActive(false);
        }
        SetMergedEggRootActive(true);
    }

    private void SetMergedEggRootActive(bool isActive)
    {
        // Looks up the child by hierarchy path on each call; if the path is absent, nothing
        // changes.
        Transform mergedEggTransform = transform.Find("FusionPanel/MergedEggInventoryView");
        if (mergedEggTransform != null)
        {
            mergedEggTransform.gameObject.SetActive(isActive);
        }
    }


    public void RefreshAndCostMoney()
    {
        // Deducts 100 gold without checking the balance; RefreshEggs does that check before
        // calling here.
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -100);
        _ItemManageSystem.RefreshEggs();
    }

}
