/*
 * Settings panel for idle battle. On Start it reads the hero save through HeroSaveQuery and shows
 * only the auto-continue toggles that apply to the current challenge type. It then restores every
 * toggle and slider from the saved idle options. The public Set and Modify methods are UI
 * callbacks. Most of them write straight into the IdleOptionInfo returned by the query, while
 * stage-end and target-pick choices go through BattleManageSystem. Awake must run first, because
 * the callbacks use the system and models it caches.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 挂机战斗面板视图
/// </summary>
public class IdleBattleView : MonoBehaviour, IController
{
    public Toggle AutoNextStageToggle;
    public Toggle AutoRepeatStageToggle;
    public GameObject AutoBattleRoot;
    public GameObject AutoPotoinUseRoot;
    public ToggleEntry[] AutoUseHPPotionToggleEntrys;
    public ToggleEntry[] AutoUseMPPotionToggleEntrys;
    public ToggleEntry[] AutoPickEnemyToggleEntrys;
    public Toggle CastWithoutTargetToggle;
    public Toggle UseHPPotionWithoutHPBuffToggle;
    public Toggle UseMPPotionWithoutMPBuffToggle;

    public Slider HPAutoUseThreholdSlider;
    public TextMeshProUGUI HPThreholdText;
    public GameObject HPUseThresholdRoot;

    public Slider MPAutoUseThreholdSlider;
    public TextMeshProUGUI MPThreholdText;
    public GameObject MPUseThresholdRoot;

    public Animator IdleBtnAnim;

    public SwitchBtn IdleBtn;
    public UIFunctionPanel IdlePanel;

    /// <summary>
    /// 战斗管理系统
    /// </summary>
    private BattleManageSystem _BattleManageSystem;

    private BattleStatsModel _BattleStatsModel;

    private GameCoreModel _GameCoreModel;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _BattleManageSystem = this.GetSystem<BattleManageSystem>();
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }

    public void Start()
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        // Repeat applies to Adventure, Abyss, BossChanllenge and DemonicAbyss, while next-stage
        // applies only to the two abyss types. An Adventure battle therefore shows only the repeat
        // toggle.
        AutoRepeatStageToggle.gameObject.SetActive(_BattleStatsModel.ChallengeType == ChallengeType.Adventure
        || _BattleStatsModel.ChallengeType == ChallengeType.Abyss || _BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge ||
        _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss
        );
        AutoNextStageToggle.gameObject.SetActive(_BattleStatsModel.ChallengeType == ChallengeType.Abyss || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss);


        // Reads activeSelf just set above, so the whole auto-battle group hides when neither
        // toggle applies.
        AutoBattleRoot.SetActive(AutoRepeatStageToggle.gameObject.activeSelf || AutoNextStageToggle.gameObject.activeSelf);

        // Each abyss and boss type keeps its own saved end operation. Other types, including
        // Adventure, use the general one.
        var endOption = saveData.IdleOptionInfo.BattleEndOperation;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss) endOption = saveData.IdleOptionInfo.AbyssBattleEndOperation;
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge) endOption = saveData.IdleOptionInfo.BossBattleEndOperation;
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss) endOption = saveData.IdleOptionInfo.DemonAbyssBattleEndOperation;

        // Restoring without notify keeps the save-driven state from calling back into
        // SetAutoNextStage or SetAutoRepeatStage.
        AutoNextStageToggle.SetIsOnWithoutNotify(endOption == BattleEndOperation.AutoChallenge);
        AutoRepeatStageToggle.SetIsOnWithoutNotify(endOption == BattleEndOperation.AutoRepeat);

        // Each entry's OnToggle is replaced with the handler that receives the chosen option
        // index.
        for (int i = 0; i < AutoUseHPPotionToggleEntrys.Length; i++)
        {
            AutoUseHPPotionToggleEntrys[i].OnToggle = ModifyHPAutoPotionOption;
        }
        for (int i = 0; i < AutoUseMPPotionToggleEntrys.Length; i++)
        {
            AutoUseMPPotionToggleEntrys[i].OnToggle = ModifyMPAutoPotionOption;
        }
        for (int i = 0; i < AutoPickEnemyToggleEntrys.Length; i++)
        {
            AutoPickEnemyToggleEntrys[i].OnToggle = ModifyAutoPickEnemyOption;
        }

        // The potion group is only switched on here and is never hidden, so its scene default
        // applies while the feature is locked.
        if (_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions)
        {
            AutoPotoinUseRoot.SetActive(true);
        }

        // Enum values index the entry arrays directly. Each array must follow the enum order and
        // have an entry for every saved value.
        AutoUseHPPotionToggleEntrys[(int)saveData.IdleOptionInfo.HpPotionAutoUseType].Toggle.SetIsOnWithoutNotify(true);
        AutoUseMPPotionToggleEntrys[(int)saveData.IdleOptionInfo.MpPotionAutoUseType].Toggle.SetIsOnWithoutNotify(true);
        AutoPickEnemyToggleEntrys[(int)saveData.IdleOptionInfo.PlayerPickTargetType].Toggle.SetIsOnWithoutNotify(true);


        IdlePanel.OnClose += () =>
        {
            IdleBtn.SetOff();
            IdleBtnAnim.SetTrigger("Disabled");
        };

        CastWithoutTargetToggle.SetIsOnWithoutNotify(saveData.IdleOptionInfo.IsCastSkillWithoutTarget);
        UseHPPotionWithoutHPBuffToggle.SetIsOnWithoutNotify(saveData.IdleOptionInfo.UseHPPotionWithHPBuff);
        UseMPPotionWithoutMPBuffToggle.SetIsOnWithoutNotify(saveData.IdleOptionInfo.UseMPPotionWithMPBuff);

        // Unlike the toggles above, assigning value notifies the sliders' listeners. The labels
        // are set from the saved integers.
        HPAutoUseThreholdSlider.value = saveData.IdleOptionInfo.HPUseThrehold;
        MPAutoUseThreholdSlider.value = saveData.IdleOptionInfo.MPUseThrehold;
        HPThreholdText.text = saveData.IdleOptionInfo.HPUseThrehold.ToString() + "%";
        MPThreholdText.text = saveData.IdleOptionInfo.MPUseThrehold.ToString() + "%";


        // Threshold sliders only matter for the LowThreshold mode, so their rows show only then.
        HPUseThresholdRoot.SetActive(saveData.IdleOptionInfo.HpPotionAutoUseType == AutoUsePotionType.LowThreshold);
        MPUseThresholdRoot.SetActive(saveData.IdleOptionInfo.MpPotionAutoUseType == AutoUsePotionType.LowThreshold);
    }

    public void SetAutoNextStage(bool autoNextStage)
    {
        _BattleManageSystem.ModifyAutoNextStage(autoNextStage);
    }

    public void SetAutoRepeatStage(bool autoRepeatStage)
    {
        _BattleManageSystem.ModifyAutoRepeatStage(autoRepeatStage);
    }

    /// <summary>
    /// Stores the choice in the save and shows the threshold row for option index 1. It then asks
    /// the battle system to try a potion right away (0 here, 1 for MP), so the new rule applies
    /// immediately.
    /// </summary>
    public void ModifyHPAutoPotionOption(int optionIndex)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.HpPotionAutoUseType = (AutoUsePotionType)optionIndex;
        HPUseThresholdRoot.SetActive(optionIndex == 1);
        _BattleManageSystem.TryAutoUsePotion(0);
    }

    public void ModifyMPAutoPotionOption(int optionIndex)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.MpPotionAutoUseType = (AutoUsePotionType)optionIndex;
        MPUseThresholdRoot.SetActive(optionIndex == 1);
        _BattleManageSystem.TryAutoUsePotion(1);
    }

    public void ModifyAutoPickEnemyOption(int optionIndex)
    {
        _BattleManageSystem.ModifyPlayerAutoPickEnemy((PickTargetType)optionIndex);
    }

    public void ModifyCastWithoutTarget(bool isCastWithoutTarget)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.IsCastSkillWithoutTarget = isCastWithoutTarget;
    }

    /// <summary>
    /// Rounds to a whole percent, e.g. 42.6 is stored as 43 and shown as "43%". The label reads the
    /// value back from the save.
    /// </summary>
    public void ModifyHPAutoUseThrehold(float modifyValue)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.HPUseThrehold = Mathf.RoundToInt(modifyValue);

        HPThreholdText.text = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.HPUseThrehold.ToString() + "%";
    }

    public void ModifyMPAutoUseThrehold(float modifyValue)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.MPUseThrehold = Mathf.RoundToInt(modifyValue);

        MPThreholdText.text = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.MPUseThrehold.ToString() + "%";
    }

    /// <summary>
    /// The toggle's value is stored as-is in UseHPPotionWithHPBuff; the MP version below does the
    /// same.
    /// </summary>
    public void ModifyUseHPPotionWithoutHPBuff(bool modifyValue)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.UseHPPotionWithHPBuff = modifyValue;
    }

    public void ModifyUseMPPotionWithoutMPBuff(bool modifyValue)
    {
        var saveData = this.SendQuery(new HeroSaveQuery());
        saveData.IdleOptionInfo.UseMPPotionWithMPBuff = modifyValue;
    }
}
