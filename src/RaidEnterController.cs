/*
 * Drives the raid entry panel. On Start it copies the saved adventure settings into the sliders,
 * the interval text and the spawn toggle, and it locks every mode toggle whose challenge type is
 * not unlocked. The slider and toggle handlers each fetch the save data through HeroSaveQuery and
 * write the new value straight into it. Picking a mode sets BattleStatsModel.ChallengeType, and
 * the ticket info is reset when the mode changes or when the RaidEnter panel goes inactive.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaidEnterController : MonoBehaviour, IController
{
    public Slider AdventureMonsterAmountSlider;
    public Slider AdventureWaveIntervalSlider;
    public Slider AdventureMonsterLevelSlider;
    public TextMeshProUGUI AdventureWaveIntervalText;
    public ToggleEntry[] ModeToggles;
    public Toggle SpawnEnemyImmediateToggle;

    private BattleStatsModel _BattleStatsModel;
    private PlayerModel _PlayerModel;
    public void Start()
    {
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _PlayerModel = this.GetModel<PlayerModel>();

        HeroSaveData saveData = this.SendQuery(new HeroSaveQuery());

        // The enum-backed settings are cast to int so the slider value equals the enum's
        // underlying number, and the handlers below cast it back.
        AdventureMonsterAmountSlider.value = (int)saveData.AdventrueModeSaveInfo.AdventureMonsterAmount;
        AdventureWaveIntervalSlider.value = saveData.AdventrueModeSaveInfo.WaveInterval;
        AdventureMonsterLevelSlider.value = (int)saveData.AdventrueModeSaveInfo.AdventureMonsterLevel;

        // "N0" shows no decimals and rounds, so an interval of 2.6 displays as "3".
        AdventureWaveIntervalText.text = saveData.AdventrueModeSaveInfo.WaveInterval.ToString("N0");

        // SetIsOnWithoutNotify sets the toggle without firing its change listeners during setup.
        SpawnEnemyImmediateToggle.SetIsOnWithoutNotify(saveData.AdventrueModeSaveInfo.IsSpawnImmediate);
        
        // Toggle i stands for challenge type i, so UnlockedChallengeTypes needs at least as many
        // entries as ModeToggles.
        for (int i = 0; i < ModeToggles.Length; i++)
        {
            ModeToggles[i].OnToggle = OnModeButtonClicked;
            ModeToggles[i].Toggle.interactable = saveData.UnlockedChallengeTypes[i];
            ModeToggles[i].ModifyLock(!saveData.UnlockedChallengeTypes[i]);
        }

        this.RegisterEvent<UnlockChallengeEvent>(e =>
        {
            // None is ignored. Any other type is cast to int and used directly as a toggle index,
            // so the enum order must match the ModeToggles order.
            if (e.UnlockedChallengeType == ChallengeType.None)
            {
                return;
            }
            ModeToggles[(int)e.UnlockedChallengeType].Toggle.interactable = true;
            ModeToggles[(int)e.UnlockedChallengeType].ModifyLock(false);
            // The hint marks a newly unlocked mode until OnModeButtonClicked turns it off when
            // that mode is picked.
            ModeToggles[(int)e.UnlockedChallengeType].ModifyHint(true);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<UIInactiveEvent>(e =>
        {
            if (e.PanelType == UIPanelType.RaidEnter)
            {
                ResetTicketInfo();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Selects mode 0 at start. The ticket is reset only if the model held a different
        // challenge type.
        OnModeButtonClicked(0);
    }

    public void OnModeButtonClicked(int modeIndex)
    {
        // The reset comes before the overwrite so the comparison sees the previous mode. Clicking
        // the mode that is already selected keeps the ticket.
        if (_BattleStatsModel.ChallengeType != (ChallengeType)modeIndex)
        {
            ResetTicketInfo();
        }
        _BattleStatsModel.ChallengeType = (ChallengeType)modeIndex;
        ModeToggles[modeIndex].ModifyHint(false);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnAdventureMonsterAmountSliderChanged(float value)
    {
        HeroSaveData saveData = this.SendQuery(new HeroSaveQuery());
        // The float slider value is truncated to int before the enum cast, so a value of 2.0
        // becomes the monster amount type whose value is 2.
        saveData.AdventrueModeSaveInfo.AdventureMonsterAmount = (AdventureMonsterAmountType)(int)value;
    }

    public void OnAdventureWaveIntervalSliderChanged(float value)
    {
        HeroSaveData saveData = this.SendQuery(new HeroSaveQuery());
        saveData.AdventrueModeSaveInfo.WaveInterval = value;
        AdventureWaveIntervalText.text = saveData.AdventrueModeSaveInfo.WaveInterval.ToString("N0");
    }

    public void OnAdventurMonsterLevelSliderChanged(float value)
    {
        HeroSaveData saveData = this.SendQuery(new HeroSaveQuery());
        saveData.AdventrueModeSaveInfo.AdventureMonsterLevel = (AdventureMonsterLevelType)(int)value;
    }

    public void SpawnEnemyImmediate(bool isSpawnImmediate)
    {
        HeroSaveData saveData = this.SendQuery(new HeroSaveQuery());
        saveData.AdventrueModeSaveInfo.IsSpawnImmediate = isSpawnImmediate;
    }

    public void ResetTicketInfo()
    {
        this.SendCommand(new SetMassarceTicketCommand(-1));
    }
}
