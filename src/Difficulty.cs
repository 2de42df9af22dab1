/// <summary>
/// World difficulty, lowest first. The value indexes the hero's UnlockedDifficultyLevels, and the
/// name is the statue's animator layer and the "_Name" table key.
/// </summary>
public enum Difficulty
{
    Easy,
    Normal,
    Hard,
    Expert,
    Torture,
}
