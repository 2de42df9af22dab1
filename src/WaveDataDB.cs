/// <summary>
/// Names the wave IDs and groups them into story and abyss lists. The single fields hold IDs 0 to
/// 46, and the two arrays list which of those IDs belong to each group.
/// </summary>
public class WaveDataDB
{
    /// <summary>
    /// The array holds copies of the numbers, not references to the fields below, so reassigning
    /// Story_1_1 does not change it. It lists 25 IDs, 0 to 5 and 11 to 29, leaving out the enemy
    /// waves 6 to 10 and everything from 30 up. The array itself is mutable static state shared by
    /// all readers.
    /// </summary>
    public static int[] StoryWaves = { 0, 1, 2, 3, 4, 5, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29 };
    /// <summary>
    /// Its 11 IDs are 35 and 37 to 46, skipping 36, which is TreasureBay.
    /// </summary>
    public static int[] AbyssWaves = { 35, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46 };
    public static int Story_1_1 = 0;
    public static int Story_1_2 = 1;
    public static int Story_1_3 = 2;
    public static int Story_1_4 = 3;
    public static int Story_1_5 = 4;
    public static int Story_2_1 = 5;
    /// <summary>
    /// The five enemy waves take 6 to 10 between Story_2_1 at 5 and Story_2_2 at 11, which is why
    /// the story numbers jump here.
    /// </summary>
    public static int ForestEnemyWave = 6;
    public static int DesertEnemyWave = 7;
    public static int CaveEnemyWave = 8;
    public static int IceLandEnemyWave = 9;
    public static int VolcanoEnemyWave = 10;
    public static int Story_2_2 = 11;
    public static int Story_2_3 = 12;
    public static int Story_2_4 = 13;
    public static int Story_2_5 = 14;
    public static int Story_3_1 = 15;
    public static int Story_3_2 = 16;
    public static int Story_3_3 = 17;
    public static int Story_3_4 = 18;
    public static int Story_3_5 = 19;
    public static int Story_4_1 = 20;
    public static int Story_4_2 = 21;
    public static int Story_4_3 = 22;
    public static int Story_4_4 = 23;
    public static int Story_4_5 = 24;
    public static int Story_5_1 = 25;
    public static int Story_5_2 = 26;
    public static int Story_5_3 = 27;
    public static int Story_5_4 = 28;
    public static int Story_5_5 = 29;
    public static int SecretRealm1 = 30;
    public static int SecretRealm2 = 31;
    public static int SecretRealm3 = 32;
    public static int SecretRealm4 = 33;
    public static int SecretRealm5 = 34;
    public static int Abyss_1 = 35;
    public static int TreasureBay = 36;
    public static int Abyss_2 = 37;
    public static int Abyss_3 = 38;
    public static int Abyss_4 = 39;
    public static int Abyss_5 = 40;
    public static int Abyss_6 = 41;
    public static int Abyss_7 = 42;
    public static int Abyss_8 = 43;
    public static int Abyss_9 = 44;
    public static int Abyss_10 = 45;
    public static int Abyss_11 = 46;
}
