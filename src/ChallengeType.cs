/// <summary>
/// The battle modes. Story through DemonicAbyss index the hero's UnlockedChallengeTypes (7 flags)
/// and the raid panel's mode toggles, in the order the modes unlock; None has no flag.
/// </summary>
public enum ChallengeType
{
    None = -1,
    Story,
    Adventure,
    SecretRealm,
    LimitTimeKill,
    BossChanllenge,
    Abyss,
    DemonicAbyss,
}
