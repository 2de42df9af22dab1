/// <summary>
/// What happens when a battle ends: nothing (the player chooses), enter the next stage, or repeat
/// the stage. Saved per mode in IdleOptionInfo.
/// </summary>
public enum BattleEndOperation
{
    None,
    AutoChallenge,
    AutoRepeat,
}
