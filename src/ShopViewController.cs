/*
 * Handles the shop panel's paid refresh, the sell area and the sale panel. A refresh costs 100
 * gold and does nothing when the player has less. Holding either Ctrl key charges and refreshes at
 * once. Otherwise a confirmation window opens, and the charge and refresh happen only in its Yes
 * callback.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

public class ShopViewController : MonoBehaviour, IController
{
    public GameObject SoldArea;
    public InventorySalePanel SalePanel;
    private ItemManageSystem _ItemManageSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    public void RefreshItems()
    {
        if (_ItemManageSystem.CheckGoldIsEnough(100))
        {
            // With Ctrl held, the method returns right after refreshing so the window is never
            // shown.
            if (Input.GetKey(KeyCode.LeftControl)|| Input.GetKey(KeyCode.RightControl))
            {
                _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -100);

                _ItemManageSystem.RefreshShop();
                return;
            }
            // Both callbacks close the window, but only Yes takes 100 gold and refreshes the shop.
            SystemManager.instance.ModalWindow.ShowWindow("",new LocalizedString("GameInfoTable", "RefreshConfirm").GetLocalizedString(), null,
                new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
                new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () =>
                {
                    _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -100);

                    _ItemManageSystem.RefreshShop();
                    SystemManager.instance.ModalWindow.ClosePanel();
                }, () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                }, null);
            
        }
        
    }

    private void Update()
    {
        if (gameObject.activeSelf)
        {
            // The sell area is visible only while an inventory item is being dragged.
            SoldArea.SetActive(DragDisplay.instance.MouseData.IsDragInventoryItem);
        }
    }

    public void ConfirmSoldAllItemInBag()
    {
        // This only forwards the call. SoldAllItemInBag opens the sale panel rather than selling
        // anything itself.
        SoldAllItemInBag();
    }
    public void SoldAllItemInBag()
    {
        SalePanel.Open();
    }
}
