/// <summary>
/// Holds a current story chapter and stage as two plain integers.
/// </summary>
public struct StoryModeInfo
{
    public int CurrentStoryChapter;
    public int CurrentStoryStage;
}
