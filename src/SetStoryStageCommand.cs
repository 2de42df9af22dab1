/*
 * Stores the given stage as is as the current story stage in the battle stats model and announces
 * it with StageModifyEvent.
 */
using QFramework;

public class SetStoryStageCommand : AbstractCommand
{
    public int Stage;

    public SetStoryStageCommand(int stage)
    {
        Stage = stage;
    }

    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.StoryModeInfo.CurrentStoryStage = Stage;
        this.SendEvent(new StageModifyEvent(Stage));
    }
}
