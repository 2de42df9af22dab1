/// <summary>
/// Gives each unit kind a fixed integer ID through a public static int field, running 0 to 77 with
/// each field one higher than the field above it. These numbers are a separate ID space from
/// SkillDB's: several names appear in both classes with different values, such as SummonDevilDog at
/// 50 here and 193 in SkillDB, and Shadow at 54 here and 232 there. Because the fields are plain
/// mutable ints, the compiler does not stop a skill ID from being passed where a unit ID is
/// expected, and the fields cannot serve as switch case labels.
/// </summary>
public class UnitDB
{
    /// <summary>
    /// Zero is a valid unit ID, so it cannot double as an "unset" marker for unit references.
    /// </summary>
    public static int Goblin = 0;
    public static int GoblinMage = 1;
    public static int LittleDragon = 2;
    public static int GoblinKing = 3;
    public static int GoblinArcher = 4;
    public static int GoblinWarrior = 5;
    public static int GoblinBoss = 6;
    public static int GoblinMageBoss = 7;
    public static int GoblinArcherBoss = 8;
    public static int GoblinWarriorBoss = 9;
    public static int WeakGoblin = 10;
    public static int WereWolfBoss = 11;
    public static int CourageBanner = 12;
    public static int GoblinKingZombie = 13;
    public static int Mummy = 14;
    public static int GiantMummy = 15;
    public static int Scarab = 16;
    public static int DesertScorpion = 17;
    public static int SandGolem = 18;
    public static int BossMummyKing = 19;
    public static int BossScorpionKing = 20;
    public static int BossYeti = 21;
    public static int FrostSkelWarrior = 22;
    public static int FrostSkelArcher = 23;
    public static int GiantBear = 24;
    public static int SabetoothTiger = 25;
    public static int BossBoneDragon = 26;
    public static int BossYetiSorcerer = 27;
    public static int FireSalamander = 28;
    public static int BossFlameGiant = 29;
    public static int FireElemental = 30;
    public static int LavaBeast = 31;
    public static int FlameSkelMage = 32;
    public static int BossFireDragon = 33;
    public static int BossCyclopsDemon = 34;
    public static int Bat = 35;
    public static int BossGiantSerpent = 36;
    public static int Ghoul = 37;
    public static int GiantSpider = 38;
    public static int VenomSpider = 39;
    public static int BossSpiderPriestess = 40;
    public static int BossAncientCrocodile = 41;
    public static int Wolf = 42;
    public static int GoldChestson = 43;
    public static int StoneChestson = 44;
    public static int EquipChestson = 45;
    public static int GiantMummyBoss = 46;
    public static int ScarabBoss = 47;
    public static int DesertScorpionBoss = 48;
    public static int SandGolemBoss = 49;
    public static int SummonDevilDog = 50;
    public static int SummonDemonArcher = 51;
    public static int SummonDemonElements = 52;
    public static int SummonHellFire = 53;
    public static int Shadow = 54;
    public static int FrostSkelWarriorBoss = 55;
    public static int FrostSkelArcherBoss = 56;
    public static int GiantBearBoss = 57;
    public static int SabetoothTigerBoss = 58;
    public static int FireSalamanderBoss = 59;
    public static int FireElementalBoss = 60;
    public static int LavaBeastBoss = 61;
    public static int FlameSkelMageBoss = 62;
    public static int BatBoss = 63;
    public static int GhoulBoss = 64;
    public static int GiantSpiderBoss = 65;
    public static int VenomSpiderBoss = 66;
    public static int SummonShieldWall = 67;
    public static int SummonFireBanner = 68;
    public static int SummonDummy = 69;
    public static int SummonAncestorBanner = 70;
    /// <summary>
    /// The three FinalBoss_ units take 71 to 73, while the SkillDB fields with the same prefix use
    /// 317 to 325; the two ranges are unrelated.
    /// </summary>
    public static int FinalBoss_LeftHand = 71;
    public static int FinalBoss_RightHand = 72;
    public static int FinalBoss_Body = 73;
    public static int IceElem = 74;
    public static int DemonEye = 75;
    public static int ThunderBird = 76;
    /// <summary>
    /// Butterfly holds 77, the highest value here, so a new unit would take 78 to keep the values
    /// unique and consecutive.
    /// </summary>
    public static int Butterfly = 77;
}
