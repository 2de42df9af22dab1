/*
 * Opens a treasure chest when clicked and spawns boss-type loot whose amount and level grow with
 * TreasureIndex. In secret realm challenges it also shows talent rewards in the modal window and
 * concludes them. The _IsOpen flag limits each chest to one opening.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
public class TreasureView : MonoBehaviour,IController
{
    public int TreasureIndex;
    public Transform DropTransform;
    public Animator TressureAnimator;
    bool _IsOpen;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    private void OnMouseDown()
    {
        if (_IsOpen)
            return;
        var battleManageSystem = this.GetSystem<BattleManageSystem>();

        TressureAnimator.SetTrigger("Open");
        _IsOpen = true;
        var battleStatsModel = this.GetModel<BattleStatsModel>();


        // Example: TreasureIndex 2 gives 5 drops, each at the generated boss level plus 4, and
        // also triggers the gold chest drop below.
        int dropCount = TreasureIndex+ 3;
        int dropLevel= battleManageSystem.GenerateEnemyLevel(battleStatsModel.WaveDataConfig.WaveEnemyLevel, BattleUnitType.Boss);
        dropLevel += TreasureIndex *2;
        for (int i = 0; i < dropCount; i++)
        {
            this.SendCommand(new DropItemCommand(DropTransform.position, BattleUnitType.Boss, dropLevel,-1));
        }

        if (TreasureIndex == 2)
        {
            this.SendCommand(new GoldChestDropCommand(DropTransform.position, dropLevel));
        }
       
        if (battleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            var heroSaveData = this.SendQuery(new HeroSaveQuery());
           var levelUpRewards=this.GetSystem<TalentTreeSystem>().GetSecretRealmTalentRewardsString(battleStatsModel.SecretRealmModeInfo.SecretRealmStoneType);
           
            // The modal is shown only when there is reward text, and both of its buttons just
            // close it.
            if (!levelUpRewards.IsNullOrEmpty())
            {
                SystemManager.instance.ModalWindow.ShowWindow("",
                 levelUpRewards, null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", SystemManager.instance.ModalWindow.ClosePanel, SystemManager.instance.ModalWindow.ClosePanel);
            }

            // Runs whether or not the modal was shown.
            this.GetSystem<BattleManageSystem>().ConcludeSecretRealmTalentRewards();
        }
    }
}
