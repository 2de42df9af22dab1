/*
 * Hands the GameCoreModel's whole save data to SaveUtils.SaveGame for saving.
 */
using QFramework;

public class SaveGameCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        var gameCoreModel = this.GetModel<GameCoreModel>();
        var saveUtils = this.GetUtility<SaveUtils>();
        saveUtils.SaveGame(gameCoreModel.GameSaveData);
    }
}
