/// <summary>
/// Who stands on a formation position. The pet values are the pet deploy slot indexes and Player is
/// the hero's index, so each value indexes DeployPositions directly; None is for a position held by
/// nobody and must not be used as an index.
/// </summary>
public enum DeployUnitType
{
    FirstPet = 0,
    SecondPet = 1,
    ThirdPet = 2,
    Player = 3,
    None,
}
