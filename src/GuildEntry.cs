/*
 * A guild feature button with a locked and an unlocked state. Start reads the save flag for its
 * UnlockType and shows either the unlocked or the locked info along with the price.
 * TryUnlockGuildEntry asks for confirmation in the modal window. On yes, UnlockGuildEntry checks
 * gold, deducts the price, sends a GuildEntryUnlockCommand and switches the visuals.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class GuildEntry : MonoBehaviour, IController
{
    public GuildEntryUnlockType UnlockType;

    public int UnlockPrice;

    public GameObject UnlockInfo;
    public GameObject LockInfo;

    public TextMeshProUGUI PriceText;

    private GameCoreModel _GameCoreModel;

    void Start()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        UnlockInfo.SetActive(GetUnlockStatus());
        LockInfo.SetActive(!GetUnlockStatus());

        PriceText.text = UnlockPrice.ToString();
    }

    void Update()
    {

    }

    /// <summary>
    /// Writes the item filter flag straight into save data, whatever UnlockType is, with no gold
    /// check and no command.
    /// </summary>
    public void UnlockAutoBattle()
    {
        _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockItemFilter = true;
    }

    /// <summary>
    /// Types not listed fall through to false, so they display as locked.
    /// </summary>
    public bool GetUnlockStatus()
    {
        switch (UnlockType)
        {
            case GuildEntryUnlockType.ItemFilter:
                return _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockItemFilter;
            case GuildEntryUnlockType.PetExpedition:
                return _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockPetExpedition;
            case GuildEntryUnlockType.StarMap:
                return _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockStarMap;
            case GuildEntryUnlockType.AutoUsePotion:
                return _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions;
        }

        return false;
    }

    public void TryUnlockGuildEntry()
    {
        // The prompt's format arguments are the price and the localized name of the type, whose
        // key is the type name plus "_Guild".
        SystemManager.instance.ModalWindow.ShowWindow("",
          new LocalizedString("GameInfoTable", "TryUnlockGuild")
          .GetLocalizedString(UnlockPrice, new LocalizedString("GameInfoTable", UnlockType.ToString() + "_Guild").GetLocalizedString()),
          null,
          new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
          new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
          "", () =>
          {
              SystemManager.instance.ModalWindow.ClosePanel();
              UnlockGuildEntry();
          },
              () =>
              {
                  SystemManager.instance.ModalWindow.ClosePanel();
              });
    }

    public void UnlockGuildEntry()
    {
        ItemManageSystem itemManageSys = this.GetSystem<ItemManageSystem>();
        // With too little gold the method returns without changing anything and without showing a
        // message.
        if (!itemManageSys.CheckGoldIsEnough(UnlockPrice)) {
            return ;
        }

        // Gold is deducted before the unlock command is sent. The negated price makes the change a
        // subtraction.
        itemManageSys.ModifySharedCurrency(SharedCurrencyType.Gold, -UnlockPrice);

        this.SendCommand(new GuildEntryUnlockCommand(UnlockType));

        UnlockInfo.SetActive(true);
        LockInfo.SetActive(false);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
