/*
 * The main hub scene controller. Awake caches systems and models, sets the statue's animator layer
 * to the saved difficulty, and follows later PickDifficultyEvents. Start maps function types to
 * NPC views, shows only the unlocked ones, and on UnlockFunctionEvent reveals a newly unlocked NPC
 * with an effect and an intro arrow. LoadBattleScene gates entry to battle: it runs only from the
 * main screen state, checks and spends the current challenge type's entry cost, fades to the
 * battle scene and picks the music.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class MainSceneManager : MonoBehaviour, IController
{
    //嘉奖雕像
    public NPCView StatueView;

    public NPCView Shop;
    public NPCView PetShop;
    public NPCView BlackMarket;
    public NPCView BlackSmith;
    public NPCView Bar;
    public NPCView QuestBoard;

    public GameObject FuncUnlockEffect;

    private ItemManageSystem _ItemManageSystem;

    private BattleStatsModel _BattleStatsModel;
    private GameCoreModel _GameCoreModel;
    private Dictionary<FunctionType, NPCView> _Function2NPCViewDict;

    public void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();

        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();

        // Done in Awake so the statue shows the right layer before the first frame.
        var selectDifficulty = this.SendQuery(new HeroSaveQuery()).SelectedDifficulty;
        ChangeStatue(selectDifficulty);

        this.RegisterEvent<PickDifficultyEvent>(e =>
        {
            ChangeStatue(e.SelectDifficulty);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void Start()
    {
        _Function2NPCViewDict = new Dictionary<FunctionType, NPCView>
        {
            { FunctionType.Shop, Shop },
            { FunctionType.PetShop, PetShop },
            { FunctionType.BlackMarket, BlackMarket },
            { FunctionType.BlackSmith, BlackSmith },
            { FunctionType.Bar, Bar },
            { FunctionType.QuestBoard, QuestBoard }
        };

        foreach (FunctionType type in _Function2NPCViewDict.Keys)
        {
            // The save array is indexed by the enum's integer value, so its order must match
            // FunctionType.
            _Function2NPCViewDict[type].gameObject.SetActive(this.SendQuery(new HeroSaveQuery()).UnlockedFunctionTypes[(int)type]);
        }

        this.RegisterEvent<UnlockFunctionEvent>(e => {
            // Skips types with no NPC here and NPCs already shown, so a repeated event spawns no
            // second effect.
            if (!_Function2NPCViewDict.ContainsKey(e.UnlockedFunctionType) || _Function2NPCViewDict[e.UnlockedFunctionType].gameObject.activeSelf) {
                return;
            }
            Instantiate(FuncUnlockEffect, _Function2NPCViewDict[e.UnlockedFunctionType].transform.position, Quaternion.identity);
            _Function2NPCViewDict[e.UnlockedFunctionType].gameObject.SetActive(true);

            _Function2NPCViewDict[e.UnlockedFunctionType].IntroArrow.SetActive(true);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void ChangeStatue(Difficulty selectDifficulty)
    {
        //隐藏所有层级
        for (Difficulty difficulty = Difficulty.Easy; difficulty <= Difficulty.Torture; difficulty++)
        {
            int index = StatueView.NPCAnimator.GetLayerIndex(difficulty.ToString());
            if (index != -1)
            {
                StatueView.NPCAnimator.SetLayerWeight(index, 0);
            }
        }

        int newIndex = StatueView.NPCAnimator.GetLayerIndex(selectDifficulty.ToString());
        if (newIndex != -1)
        {
            StatueView.NPCAnimator.SetLayerWeight(newIndex, 1);
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void LoadBattleScene()
    {

        // Any state other than MainScreen aborts; SetMainGameState is what sets that state.
        if (GameCore.GameState.Value != GameStates.MainScreen)
        {
            return;
        }

        var playerModel = this.GetModel<PlayerModel>();

        //战士挑战
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            //没有卷轴不能战斗
            if (playerModel.MassarceModeInfo.SelectedTicketIndex == -1)
            {
                ShowNotEnoughMessage();
                return;
            }

            _BattleStatsModel.MassarceTicket = playerModel.MassarceModeInfo.MassarceTicket;
            _ItemManageSystem.ConsumeItem(playerModel.MassarceModeInfo.SelectedTicketIndex, InventoryType.Inventory, 1);

        }

        //深渊挑战
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            // Needs at least one abyss ticket. The world difficulty is forced to Torture and one
            // ticket is spent before the fade.
            if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.AbyssTicket) <= 0)
            {
                ShowNotEnoughMessage();
                return;
            }

            _ItemManageSystem.ModifyWorldDifficulty(Difficulty.Torture);
            _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.AbyssTicket, -1);
        }

        //秘境副本
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm &&
          _BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType == SharedCurrencyType.None)
        {
            ShowNotEnoughMessage();
            return;
        }

        //首领挑战
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge &&
             this.SendQuery(new SharedCurrencyAmountQuery(
                _BattleStatsModel.BossModeInfo.RequiredTicketType)) < _BattleStatsModel.BossModeInfo.RequiredTicketCount)
        {
            ShowNotEnoughMessage();
            return;
        }

        //恶魔深渊
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // Demonic abyss has no entry cost; only the world difficulty changes.
            _ItemManageSystem.ModifyWorldDifficulty(Difficulty.Torture);
        }

        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.BattleScene);

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            SoundManager.Instance.PlayBossFightMusic();
        }
        else
        {
            SoundManager.Instance.PlayBattleMusic();
        }
    }

    public void ShowNotEnoughMessage()
    {
        // The message key is the challenge type name plus "NotEnough". Both buttons only close the
        // window.
        SystemManager.instance.ModalWindow.ShowWindow("",
          new LocalizedString("GameInfoTable",
          _BattleStatsModel.ChallengeType.ToString() + "NotEnough")
          .GetLocalizedString(),
          null,
          new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
          "",
          "", () =>
          {
              SystemManager.instance.ModalWindow.ClosePanel();
          },
              () =>
              {
                  SystemManager.instance.ModalWindow.ClosePanel();
              });
    }

    public void SetMainGameState()
    {
        GameCore.GameState.Value = GameStates.MainScreen;
    }
}
