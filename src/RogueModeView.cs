/*
 * Lists the secret realm rewards for the stone type stored in BattleStatsModel. ShowRewards hides
 * every reward slot and then shows slots 0 and 1 for the two talent point rewards when their
 * counts are positive. Slots from index 2 onward take the item rewards from GetSecretRealmRewards.
 * The list is redrawn on Start and on each SecretRealmStoneSelectedEvent.
 */
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RogueModeView : MonoBehaviour, IController
{
    public GameObject[] Rewards;
    public Image[] RewardDisplays;
    public TextMeshProUGUI[] RewardCountTexts;
    public ItemConfigHelper[] RewardConfigHelpers;
    private BattleStatsModel _BattleStatsModel;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        // The model is cached in Awake so it is ready when Start calls ShowRewards.
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
    }

    public void Start()
    {
        this.RegisterEvent<SecretRealmStoneSelectedEvent>(e =>
        {
            ShowRewards();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        ShowRewards();
    }

    private void ShowRewards()
    {
        // Hiding every slot first keeps slots that are not reused hidden after the stone changes.
        for (int i = 0; i < Rewards.Length; i++)
        {
            Rewards[i].SetActive(false);
        }

        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Only the two talent point counts are used; the first out value is discarded.
        battleManageSystem.GetSecretRealmRewardsInfo(_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType,
            out _, out int talentPointLv1, out int talentPointLv2);

        if (talentPointLv1 > 0)
        {
            Rewards[0].SetActive(true);
            RewardDisplays[0].sprite = itemManageSystem.GetItemConfig(ItemDB.TalentPointLv1).ItemIcon;
            RewardCountTexts[0].text = talentPointLv1.ToString();
        }
        if (talentPointLv2 > 0)
        {
            Rewards[1].SetActive(true);
            RewardDisplays[1].sprite = itemManageSystem.GetItemConfig(ItemDB.TalentPointLv2).ItemIcon;
            RewardCountTexts[1].text = talentPointLv2.ToString();
        }

        int[] secretRealmRewards = GetSecretRealmRewards();
        // Slot i shows reward i-2, and RewardConfigHelpers uses the same i-2 offset. With stone 4
        // or 5 the list has four entries, so slots 2 to 5 are shown. No count text is set for
        // these slots.
        for (int i = 2; i < Rewards.Length; i++)
        {
            if ((i - 2) < secretRealmRewards.Length)
            {
                Rewards[i].SetActive(true);
                ItemConfigSO itemConfig = itemManageSystem.GetItemConfig(secretRealmRewards[i - 2]);
                RewardDisplays[i].sprite = itemConfig.ItemIcon;
                RewardConfigHelpers[i - 2].ItemID = secretRealmRewards[i - 2];
            }
        }
    }

    public int[] GetSecretRealmRewards()
    {
        List<int> secretRealmRewards = new List<int>();

        // 常规奖励
        secretRealmRewards.Add(ItemDB.GoldStack);
        // The gold stack and the experience book always come first, even when no stone is
        // selected.
        secretRealmRewards.Add(ItemDB.ExperienceBook);

        if (_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType == SharedCurrencyType.None)
        {
            return secretRealmRewards.ToArray();
        }

        // This relies on the enum order. Stones 1 to 3 add normal dust, and stones 4 and 5 add
        // advanced dust plus a level 2 skill stone material. Any other non-None type keeps only
        // the two base rewards.
        if (_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType >= SharedCurrencyType.SecretRealmStone_1 &&
            _BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType <= SharedCurrencyType.SecretRealmStone_3)
        {
            secretRealmRewards.Add(ItemDB.SecretRealmNormDust);
        }

        if (_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType >= SharedCurrencyType.SecretRealmStone_4 &&
            _BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType <= SharedCurrencyType.SecretRealmStone_5)
        {
            secretRealmRewards.Add(ItemDB.SecretRealmAdvDust);
            secretRealmRewards.Add(ItemDB.SkillStoneUpgradeMaterialLv2);
        }

        return secretRealmRewards.ToArray();
    }
}
