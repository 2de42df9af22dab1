/// <summary>
/// 辅助宝石层面数据源
/// </summary>
public class SupportGemDB
{
    /// <summary>
    /// Gives each support gem a fixed integer ID through a public static int field. The values run
    /// 0 to 74, each one higher than the field above, so the declaration order gives every value.
    /// The fields are mutable statics, not constants, so they cannot be used as switch case labels,
    /// and a reassignment anywhere is seen by every reader.
    /// </summary>
    public static int SplitSup = 0;
    public static int ExtraAttackSup = 1;
    public static int AutoClickSup = 2;
    public static int LargeProjectileSup = 3;
    public static int StrongProjectileSup = 4;
    public static int TracingSup = 5;
    public static int SharpProjectileSup = 6;
    public static int ExpandSup = 7;
    public static int SpeedPhySup = 8;
    public static int SpeedCastSup = 9;
    public static int ReduceArmorSup = 10;
    public static int AmbushSup = 11;
    public static int CoolDownSup = 12;
    /// <summary>
    /// SplashSup is 13, while SkillDB.Splash is 84; a skill ID and a support gem ID are separate
    /// numbers even where the names overlap.
    /// </summary>
    public static int SplashSup = 13;
    /// <summary>
    /// ExlodeRangeSup is used as spelled; references must match this exact name.
    /// </summary>
    public static int ExlodeRangeSup = 14;
    public static int RepeatAtkSup = 15;
    public static int FocusSup = 16;
    public static int NoIgniteSup = 17;
    public static int MoreIgniteDmgSup = 18;
    public static int BleedSup = 19;
    public static int SaveManaSup = 20;
    public static int PenetrateSup = 21;
    public static int BounceSup = 22;
    public static int HeavyStrikeSup = 23;
    public static int CritRateSup = 24;
    public static int FrostDmgSup = 25;
    public static int AdvStrikeSup = 26;
    public static int EasyEleSup = 27;
    public static int EleForceSup = 28;
    public static int AddKeenEyeSup = 29;
    public static int AddRageSup = 30;
    public static int AddMagicSurgeSup = 31;
    public static int SteadySummonSup = 32;
    public static int SwiftSummonSup = 33;
    public static int ProlongedSup = 34;
    public static int DodgeWindSup = 35;
    public static int ResearchSup = 36;
    public static int ProtectiveWarCrySup = 37;
    public static int ExecuteSup = 38;
    public static int ElectricRecoverySup = 39;
    public static int AccurateSup = 40;
    public static int PowerfulChargingSup = 41;
    public static int ChargeRecoverySup = 42;
    public static int MagicWrapSup = 43;
    public static int ElementalSkinSup = 44;
    public static int CompoundSup = 45;
    public static int HarvestSup = 46;
    public static int ReapSup = 47;
    public static int CellDivisionSup = 48;
    public static int HuntingSup = 49;
    public static int SweepSup = 50;
    public static int ControlAngerSup = 51;
    public static int SummonBerserkerSup = 52;
    public static int SmashSup = 53;
    public static int LaceratedWoundSup = 54;
    public static int TerminateSup = 55;
    public static int WushuSup = 56;
    public static int AftershockSup = 57;
    public static int FireSpecializationSup = 58;
    public static int LightningSpecializationSup = 59;
    public static int FrostSpecializationSup = 60;
    public static int DarkSpecializationSup = 61;
    public static int ChaosSpecializationSup = 62;
    public static int DetonatorSup = 63;
    public static int RechargeManaSup = 64;
    public static int ResurgenceSup = 65;
    /// <summary>
    /// The name EnvenomSup also exists in SkillDB with the value 295, so code must qualify it with
    /// the right class to get 66.
    /// </summary>
    public static int EnvenomSup = 66;
    public static int ScatterSup = 67;
    public static int ForgedFurySup = 68;
    public static int SiphonBladeSup = 69;
    public static int BushidoSup = 70;
    public static int ArcaneCurseSup = 71;
    public static int AbuseSup = 72;
    public static int SummoningMagusSup = 73;
    /// <summary>
    /// ShrapnelSup holds 74, the highest value here, so a new entry would take 75 to keep the
    /// values unique and consecutive.
    /// </summary>
    public static int ShrapnelSup = 74;

}
