/// <summary>
/// Lists target-selection modes. Each member has an explicit value from 0 to 17, so moving a member
/// within the list does not change its number.
/// </summary>
public enum TargetCountType
{
    Single = 0,
    Multi = 1,
    FirstInEveryRow = 2,
    All = 3,
    IgniteTarget = 4,
    KylinTarget = 5,
    AllExceptSelf = 6,
    Around = 7,
    MultiExceptTarget = 8,
    BackInEveryRow = 9,
    Random = 10,
    Player = 11,
    SeismicPitTarget = 12,
    Boss = 13,
    Pet = 14,
    BleedTarget = 15,
    PoisonTarget = 16,
    TwoByTwoTarget = 17,
}
