/*
 * Public parameterless methods on a MonoBehaviour that act directly on game state through the
 * QFramework architecture. They create items from typed IDs and counts, grant experience, unlock
 * functions and challenges, run secret-realm talent rewards and wipe the save. Each reaches
 * systems, models and commands through GetArchitecture.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using QFramework;

public class TestManager : MonoBehaviour, IController
{
    public TMP_InputField inputField;
    public TMP_InputField CountInputField;

    public void GenerateItem()
    {
        var itemManager = this.GetSystem<ItemManageSystem>();
        int count = CountInputField.text.ToInt();
        // A count of 0 becomes 1, so at least one copy is added.
        count = count == 0 ? 1 : count;

        // The item ID is parsed from inputField, and the current hero level is read from the save
        // through HeroSaveQuery.
        var item = itemManager.GenerateItem(inputField.text.ToInt(), 1, this.SendQuery<HeroSaveData>(new HeroSaveQuery()).HeroLevel.CurLevel);
        // A pet is set up as one hatched from a new egg is.
        if (item is Pet pet) this.GetSystem<PetSystem>().InitPet(pet, itemManager.GenerateItem(ItemDB.Egg) as Egg);
        itemManager.AddItem(item, count);
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void AddExp()
    {
        this.SendCommand<AddExpCommand>(new AddExpCommand(10000));
    }
    public void UnlockAllFunction()
    {
        // Unlocks every enum value from Shop up to FunctionTypeMax, so the order of FunctionType
        // members decides which are included.
        for (FunctionType i = FunctionType.Shop; i < FunctionType.FunctionTypeMax; ++i)
        {
            this.GetSystem<QuestSystem>().UnlockFunction(i);
        }
    }

    public void UnlockedAllChallenges()
    {
        // Likewise every ChallengeType from Story through DemonicAbyss in declaration order.
        for (ChallengeType i = ChallengeType.Story; i <= ChallengeType.DemonicAbyss; ++i)
        {
            this.GetSystem<QuestSystem>().UnlockChallenge(i);
        }
    }

    public void UnLockSwitchCareerSpec() {
        // The stone type is set only for the duration of ConcludeSecretRealmTalentRewards and is
        // then put back to None, so the call runs as if that stone were held. The _2 variant does
        // the same with SecretRealmStone_4.
        this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.SecretRealmStone_1;
        this.GetSystem<BattleManageSystem>().ConcludeSecretRealmTalentRewards();
        this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.None;
    }

    public void UnlockSwitchCareerSpec_2() {
        this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.SecretRealmStone_4;
        this.GetSystem<BattleManageSystem>().ConcludeSecretRealmTalentRewards();
        this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.None;
    }

    public void ResetGameSaveData()
    {
        // The model gets a brand-new GameSaveData, and SaveGameCommand is then sent, replacing all
        // progress.
        this.GetModel<GameCoreModel>().GameSaveData = new GameSaveData();
        this.SendCommand<SaveGameCommand>(new SaveGameCommand());
    }

}
