/// <summary>
/// The hero's adventure settings from the raid panel: enemy level and wave size, the seconds
/// between waves, and whether a wave comes at once when the field is cleared. Saved with the hero.
/// </summary>
[System.Serializable]
public class AdventrueModeSaveInfo
{
    public AdventureMonsterLevelType AdventureMonsterLevel;
    public AdventureMonsterAmountType AdventureMonsterAmount;
    public float WaveInterval;
    public bool IsSpawnImmediate;
}
