/*
 * Records which shared currency serves as the secret realm stone in the battle stats model's
 * secret realm info, then announces the choice with SecretRealmStoneSelectedEvent.
 */
using QFramework;

public class PickSecretRealmStoneCommand : AbstractCommand
{
    public SharedCurrencyType SecretRealmStoneType;

    public PickSecretRealmStoneCommand(SharedCurrencyType secretRealmStoneType)
    {
        this.SecretRealmStoneType = secretRealmStoneType;
    }

    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.SecretRealmModeInfo.SecretRealmStoneType = SecretRealmStoneType;
        this.SendEvent(new SecretRealmStoneSelectedEvent(SecretRealmStoneType));
    }
}
