/*
 * Sets the current story chapter and resets the stage to 0 through SetStoryStageCommand, so
 * StageModifyEvent is sent before ChapterModifyEvent.
 */
using QFramework;

public class SetStoryChapterCommand : AbstractCommand
{
    public int Chapter;

    public SetStoryChapterCommand(int chapter)
    {
        Chapter = chapter;
    }

    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.StoryModeInfo.CurrentStoryChapter = Chapter;
        this.SendCommand(new SetStoryStageCommand(0));
        this.SendEvent(new ChapterModifyEvent(Chapter));
    }
}
