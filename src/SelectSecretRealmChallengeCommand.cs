/*
 * Stores the chosen secret realm challenge type, adds the chosen negative effect to
 * SecretRealmModeInfo, then sends SecretRealmSelectedEvent.
 */
using QFramework;

public class SelectSecretRealmChallengeCommand : AbstractCommand
{
    private SecretRealmChallengeType _SecretRealmChallengeType;
    private SecretRealmNegative _SecretRealmNegativeEffect;
    public SelectSecretRealmChallengeCommand(SecretRealmChallengeType secretRealmChallengeType, SecretRealmNegative secretRealmNegativeEffect)
    {
        _SecretRealmChallengeType = secretRealmChallengeType;
        _SecretRealmNegativeEffect = secretRealmNegativeEffect;
    }

    protected override void OnExecute()
    {
        BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.SecretRealmModeInfo.ChallengeType = _SecretRealmChallengeType;
        battleStatsModel.SecretRealmModeInfo.NegativeEffects.Add(_SecretRealmNegativeEffect);
        // Sent after both fields are set, so listeners read the updated mode info.
        this.SendEvent(new SecretRealmSelectedEvent());
    }
}
