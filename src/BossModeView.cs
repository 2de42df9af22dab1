/*
 * Drives the boss-challenge selection panel. Start fixes six boss unit ids in slot order and wires
 * each head toggle to SelectBoss. It then makes sure the save data has a max-difficulty entry for
 * every boss and selects slot 0. SelectBoss writes the chosen boss, its ticket currency and the
 * first difficulty grade into the shared BossModeInfo on BattleStatsModel, then refreshes icons,
 * localized texts and drop rewards. The two difficulty switch methods move the grade within the
 * saved range, and each change recomputes the ticket cost, which MainSceneManager.LoadBattleScene
 * reads from the same model before starting a boss fight.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class BossModeView : MonoBehaviour, IController
{
    public Image BossTicketImage;
    public TextMeshProUGUI BossTicketAmountText;
    public ToggleEntry[] BossHeads;
    public TextMeshProUGUI BossDescriptionText;
    public ItemConfigHelper TicketConfigHelper;

    public Image[] BossDropRewardImages;
    public ItemConfigHelper[] BossDropRewardConfigHelpers;

    public TextMeshProUGUI BossDiffGradText;
    public TextMeshProUGUI TicketNeedText;
    private BattleStatsModel _BattleStatsModel;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    int[] _BossIdArray;

    private void Start()
    {
        _BattleStatsModel = this.GetModel<BattleStatsModel>();

        // Slot i of BossHeads maps to _BossIdArray[i], and SelectBoss indexes this array directly,
        // so toggle slot indices must stay below six.
        _BossIdArray = new int[]
        {
            UnitDB.GoblinKingZombie,
            UnitDB.WereWolfBoss,
            UnitDB.BossMummyKing,
            UnitDB.BossFireDragon,
            UnitDB.BossBoneDragon,
            UnitDB.FinalBoss_Body
        };

        for (int i = 0; i < BossHeads.Length; i++)
        {
            BossHeads[i].OnToggle = SelectBoss;
        }

        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        for (int i = 0; i < _BossIdArray.Length; i++)
        {
            // Seeds each missing boss with the first grade so SwitchNextDifficulty can read
            // BossMaxLevel by key. Entries that already exist are left as saved.
            if (!heroSaveData.BossMaxLevel.ContainsKey(_BossIdArray[i]))
            {
                heroSaveData.BossMaxLevel.Add(_BossIdArray[i], BossDiffGrad.BossDiffGradFirst);
            }
        }

        // Runs only after toggles and save entries are set up, so the panel opens showing the
        // first boss at the first grade.
        SelectBoss(0);
    }

    public void SelectBoss(int slotIdx)
    {
        var bossId = _BossIdArray[slotIdx];

        UnitConfigSO bossConfig = this.GetSystem<BattleManageSystem>().GetUnitConfig(bossId);

        BossTicketImage.sprite = bossConfig.TicketItem.ItemIcon;

        _BattleStatsModel.BossModeInfo.RequiredTicketType = bossConfig.TicketItem.CurrencyType;
        _BattleStatsModel.BossModeInfo.BossId = bossId;
        // Picking a boss always restarts at the first grade, even when a higher grade is unlocked
        // for it.
        _BattleStatsModel.BossModeInfo.BossDifficulty = BossDiffGrad.BossDiffGradFirst;

        // The localization key is the grade's enum name plus "_Name", for example
        // BossDiffGradFirst_Name.
        BossDiffGradText.text = new LocalizedString("GameInfoTable",
          _BattleStatsModel.BossModeInfo.BossDifficulty.ToString() + "_Name").GetLocalizedString();
        BossDescriptionText.text = new LocalizedString("GameInfoTable", bossConfig.UnitName + "_Desc").GetLocalizedString();

        TicketConfigHelper.ItemID = bossConfig.TicketItem.ItemID;

        var itemManageSys = this.GetSystem<ItemManageSystem>();
        for (int i = 0; i < BossDropRewardImages.Length; i++)
        {
            // A slot is filled only if the boss has a drop list and that list reaches index i.
            // Remaining slots are hidden, and drops beyond the number of images are not shown.
            if (ItemDB.BossDropItemIdDict.ContainsKey(bossId) && i < ItemDB.BossDropItemIdDict[bossId].Length)
            {
                BossDropRewardConfigHelpers[i].ItemID = ItemDB.BossDropItemIdDict[bossId][i];
                BossDropRewardImages[i].sprite = itemManageSys.GetItemConfig(ItemDB.BossDropItemIdDict[bossId][i]).ItemIcon;
                BossDropRewardImages[i].gameObject.SetActive(true);
            }
            else
            {
                BossDropRewardImages[i].gameObject.SetActive(false);
            }
        }

        CalcualteRequiredTicketCount();
    }

    public void SwitchNextDifficulty()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        // The saved maximum is the highest grade the player may pick, so stepping up stops there.
        BossDiffGrad maxLevel = heroSaveData.BossMaxLevel[_BattleStatsModel.BossModeInfo.BossId];
        if (_BattleStatsModel.BossModeInfo.BossDifficulty < maxLevel)
        {
            _BattleStatsModel.BossModeInfo.BossDifficulty++;
            CalcualteRequiredTicketCount();
        }

        // The label is refreshed even when the step is refused, so it always matches the model.
        BossDiffGradText.text = new LocalizedString("GameInfoTable",
            _BattleStatsModel.BossModeInfo.BossDifficulty.ToString() + "_Name").GetLocalizedString();
    }

    public void SwitchPreviousDifficulty()
    {
        if (_BattleStatsModel.BossModeInfo.BossDifficulty > BossDiffGrad.BossDiffGradFirst)
        {
            _BattleStatsModel.BossModeInfo.BossDifficulty--;
            CalcualteRequiredTicketCount();
        }

        BossDiffGradText.text = new LocalizedString("GameInfoTable",
            _BattleStatsModel.BossModeInfo.BossDifficulty.ToString() + "_Name").GetLocalizedString();
    }

    /// <summary>
    /// The cost is 10 raised to the grade's integer value: a grade worth 0 costs 1 ticket and a
    /// grade worth 2 costs 100. The owned amount comes from a fresh query of the boss's ticket
    /// currency.
    /// </summary>
    public void CalcualteRequiredTicketCount()
    {
        _BattleStatsModel.BossModeInfo.RequiredTicketCount =
            (int)Mathf.Pow(10, (int)_BattleStatsModel.BossModeInfo.BossDifficulty);
        BossTicketAmountText.text = this.SendQuery(new SharedCurrencyAmountQuery(
          _BattleStatsModel.BossModeInfo.RequiredTicketType)).ToString();
        TicketNeedText.text = _BattleStatsModel.BossModeInfo.RequiredTicketCount.ToString();
    }
}
