/*
 * Shows the current difficulty as localized, colored text. It refreshes on start, on locale
 * change, and on difficulty-pick and battle-reset events. In battle mode, Abyss and Demonic Abyss
 * challenges show their selected floor instead of the world difficulty.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class WorldDifficulty : MonoBehaviour, IController
{
    public TextMeshProUGUI DifficultyText;
    /// <summary>
    /// Indexed by the world difficulty's integer value, and index 4 is used for both abyss modes.
    /// </summary>
    public Color[] DifficultyColors;

    public bool IsBattle = false;

    private void OnEnable()
    {
        // Pairing this with the removal in OnDisable means only an enabled object is refreshed on
        // locale change.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        SetDifficulty();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        SetDifficulty();
        // These subscriptions end only when the GameObject is destroyed, so they also fire while
        // it is disabled.
        this.RegisterEvent<PickDifficultyEvent>(e => { SetDifficulty(); }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<ResetBattleEvent>(e => { SetDifficulty(); }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void SetDifficulty()
    {
        if (IsBattle)
        {
            var battleModel = this.GetModel<BattleStatsModel>();
            if (battleModel.ChallengeType == ChallengeType.Abyss)
            {
                // The text is the localized label, a space, then the floor number, so floor 3 ends
                // in " 3".
                DifficultyText.text = new LocalizedString("GameInfoTable", "AbyssMode").GetLocalizedString() + " " + this.SendQuery(new HeroSaveQuery()).SelectedAbyssFloor.ToString();
                DifficultyText.color = DifficultyColors[4];
                return;
            }
            else if (battleModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                DifficultyText.text = new LocalizedString("GameInfoTable", "DemonicAbyss").GetLocalizedString() + " " + this.SendQuery(new HeroSaveQuery()).SelectedDemonAbyssFloor.ToString();
                DifficultyText.color = DifficultyColors[4];
                return;
            }
        }
        // Reached outside battle, and in battle for any other challenge type.
        var model = this.GetModel<PlayerModel>();

        // The key is the enum name plus "_Name", so a value X looks up "X_Name".
        DifficultyText.text = new LocalizedString("GameInfoTable", model.WorldDifficulty.ToString() + "_Name").GetLocalizedString();
        DifficultyText.color = DifficultyColors[(int)model.WorldDifficulty];
    }
}
