/*
 * Manages buying extra storage pages. InventoryType, read at Start, picks either shared repository
 * pages counted in the game save's unlock info or hero inventory pages counted in the hero save
 * data. Each Try method picks a price from the current unlocked count and shows a localized
 * confirmation window. On Yes, the matching Unlock method checks gold, raises the count, deducts
 * the gold and redraws the toggles. Both toggle updaters use the same RepositoryToggles array and
 * the single UnlockImage marker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using QFramework;

public class UnlockInventoryView : MonoBehaviour, IController
{
    public GameObject UnlockImage;
    public ToggleEntry[] RepositoryToggles;
    public InventoryType InventoryType;
    GameCoreModel _GameCoreModel;
    void Start()
    {
        // For any other inventory type Start draws neither toggle set.
        _GameCoreModel = this.GetModel<GameCoreModel>();
        if (InventoryType == InventoryType.Repository)
        {
            UpdateReposityToggles();
        }
        if (InventoryType == InventoryType.Inventory)
        {
            UpdateInventoryToggles();
        }
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void TryUnlockRepository()
    {
        int price = 0;
        // Price grows with how many extra repositories are already unlocked; with 2 unlocked, the
        // next one costs 10000.
        switch (_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedExtraRepositoryCount)
        {
            case 0:
                price = 1000;
                break;
            case 1:
                price = 5000;
                break;
            case 2:
                price = 10000;
                break;
            case 3:
                price = 50000;
                break;
            case 4:
                price = 1000000;
                break;
            case 5:
                price = 1000000;
                break;
            case 6:
                price = 10000000;
                break;
        }

        // The price is passed as the format argument of the localized confirmation text. Yes
        // closes the window and then unlocks, while No only closes it.
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "ConfirmUnlockExtraRepo").GetLocalizedString(price), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () => {
            SystemManager.instance.ModalWindow.ClosePanel();
            UnlockRepository(price);
        }, () =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        });
    }

    public void UnlockRepository(int price)
    {
        var _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        // With too little gold the method returns without changing the count or the gold.
        if (!_ItemManageSystem.CheckGoldIsEnough(price))
        {
            return;
        }

        _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedExtraRepositoryCount++;
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -price);

        UpdateReposityToggles();
    }

    /// <summary>
    /// Toggle i is shown while i is no greater than the unlocked count, so with 2 unlocked, toggles
    /// 0 to 2 appear. The marker is moved onto toggle 2, the next page to buy, and centered. Once
    /// the count reaches the number of toggles, no toggle matches and the marker stays hidden.
    /// </summary>
    public void UpdateReposityToggles()
    {
        UnlockImage.SetActive(false);
        for (int i = 0; i < RepositoryToggles.Length; i++)
        {
            if(i <= _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedExtraRepositoryCount)
            {
                RepositoryToggles[i].gameObject.SetActive(true);
                if(i == _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedExtraRepositoryCount)
                {
                    UnlockImage.transform.SetParent(RepositoryToggles[i].transform);
                    UnlockImage.transform.localPosition = Vector3.zero;
                    UnlockImage.SetActive(true);
                }
            }
            else
            {
                RepositoryToggles[i].gameObject.SetActive(false);
            }
        }
    }

    public void TryUnlockInventory()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        int price = 0;
        // Hero inventory pages use their own price table; the first extra page costs 100.
        switch (heroSaveData.UnlockedExtraInventoryCount)
        {
            case 0:
                price = 100;
                break;
            case 1:
                price = 5000;
                break;
            case 2:
                price = 100000;
                break;
            case 3:
                price = 1000000;
                break;
        }

        // Reuses the repository confirmation text key, with the price as its argument.
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "ConfirmUnlockExtraRepo").GetLocalizedString(price), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () => {
            SystemManager.instance.ModalWindow.ClosePanel();
            UnlockInventory(price);
        }, () =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        });
    }

    public void UnlockInventory(int price)
    {

        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        var _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        if (!_ItemManageSystem.CheckGoldIsEnough(price))
        {
            return;
        }

        heroSaveData.UnlockedExtraInventoryCount++;
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -price);

        UpdateInventoryToggles();
    }

    /// <summary>
    /// Uses the same visibility and marker rule as UpdateReposityToggles, driven by the hero's
    /// unlocked inventory count.
    /// </summary>
    public void UpdateInventoryToggles()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        UnlockImage.SetActive(false);
        for (int i = 0; i < RepositoryToggles.Length; i++)
        {
            if (i <= heroSaveData.UnlockedExtraInventoryCount)
            {
                RepositoryToggles[i].gameObject.SetActive(true);
                if (i == heroSaveData.UnlockedExtraInventoryCount)
                {
                    UnlockImage.transform.SetParent(RepositoryToggles[i].transform);
                    UnlockImage.transform.localPosition = Vector3.zero;
                    UnlockImage.SetActive(true);
                }
            }
            else
            {
                RepositoryToggles[i].gameObject.SetActive(false);
            }
        }
    }
}
