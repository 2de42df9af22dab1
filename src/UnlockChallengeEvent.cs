/// <summary>
/// Carries which challenge mode was unlocked for the hero.
/// </summary>
public struct UnlockChallengeEvent
{
    public ChallengeType UnlockedChallengeType;

    public UnlockChallengeEvent(ChallengeType unlockedChallengeType)
    {
        UnlockedChallengeType = unlockedChallengeType;
    }
}
