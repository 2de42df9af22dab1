using QFramework;

public class GuildEntryUnlockCommand : AbstractCommand
{
    public GuildEntryUnlockType Type;

    public GuildEntryUnlockCommand(GuildEntryUnlockType type)
    {
        Type = type;
    }

    /// <summary>
    /// Sets the matching unlock flag in the save data, then raises an event for listeners.
    /// </summary>
    protected override void OnExecute()
    {
        var gameCoreModel = this.GetModel<GameCoreModel>();

        switch (Type)
        {
            case GuildEntryUnlockType.ItemFilter:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockItemFilter = true;
                break;
            case GuildEntryUnlockType.PetExpedition:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockPetExpedition = true;
                break;
            case GuildEntryUnlockType.StarMap:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockStarMap = true;
                // The star map also has to be built in the player model and selected as the active
                // talent tree. Setting the flag alone is not enough. It is built on the saved tree,
                // which holds the points abyss wins gave since the hero was loaded.
                this.GetSystem<TalentTreeSystem>().InitTalentTree(TalentTreeType.StarMap);
                this.GetModel<PlayerModel>().StarMapTree.UnlockStarMap();
                this.GetSystem<TalentTreeSystem>().SetTalentTree(TalentTreeType.StarMap);
                break;
            case GuildEntryUnlockType.AutoUsePotion:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions = true;
                break;
        }

        this.SendEvent<GuildEntryUnlockEvent>(new GuildEntryUnlockEvent(Type));
    }
}
