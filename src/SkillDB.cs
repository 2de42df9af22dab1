/// <summary>
/// Maps skill names to integer IDs and holds nothing else, so any caller reads a skill's number by
/// field name, such as SkillDB.FireBall giving 26. Every field is a public static int rather than a
/// const or readonly field, so any code can reassign one at run time, and none of them can be used
/// where C# needs a compile-time constant, such as a switch case label, an attribute argument or a
/// default parameter value. The values run from 0 to 457, and no two fields share a value.
/// </summary>
public class SkillDB
{
    /// <summary>
    /// Zero is a real skill ID here, so code that stores a skill ID must not treat 0 as "no skill";
    /// EquipmentConfigSO.ExtraSkillId defaults to -1, a value no field in this class uses.
    /// </summary>
    public static int BaseAttack = 0;
    public static int SwordBaseAttack = 1;
    /// <summary>
    /// Each value is a plain int with no type of its own, so the compiler accepts a UnitDB,
    /// SupportGemDB or WaveDataDB number wherever a skill ID is expected; only the class name in
    /// front of the field keeps the ID spaces apart.
    /// </summary>
    public static int ClickAttack = 2;
    public static int SeismicPit = 3;
    public static int HeavySlash = 4;
    public static int CleavingArc = 5;
    public static int FireSlash = 6;
    public static int ShieldAttack = 7;
    public static int BreakStrike = 8;
    public static int FlagOfCourage = 9;
    public static int LanceThrust = 10;
    public static int GroundSlam = 11;
    public static int MightySwing = 12;
    public static int FissureWave = 13;
    public static int Rend = 14;
    public static int OilSlick = 15;
    public static int ShieldWall = 16;
    public static int ShieldCharge = 17;
    public static int FlagOfFlame = 18;
    public static int Resonance = 19;
    /// <summary>
    /// SkillDB.TrainingDummy is 20 and UnitDB.SummonDummy is 69; the two classes number their
    /// entries independently, so a skill number and a unit number must never be swapped even where
    /// the names seem related.
    /// </summary>
    public static int TrainingDummy = 20;
    public static int HeavenStrike = 21;
    public static int FlagOfAncestor = 22;
    public static int SweepingStrike = 23;
    public static int AddCourage = 24;
    public static int OilExplode = 25;
    public static int FireBall = 26;
    public static int IceArrow = 27;
    public static int ThunderShock = 28;
    public static int FireExplode = 29;
    public static int FrostSpear = 30;
    public static int ThunderEnhance = 31;
    public static int FireBullet = 32;
    public static int FrostEnhance = 33;
    public static int ThunderBall = 34;
    public static int FrostFireStrike = 35;
    public static int FireEnhance = 36;
    public static int Hail = 37;
    public static int ThunderChain = 38;
    public static int FireLand = 39;
    public static int IceStorm = 40;
    public static int ThunderShield = 41;
    public static int ElementalStrike = 42;
    public static int SwiftMagic = 43;
    public static int StrongArrow = 44;
    public static int ScartterShoot = 45;
    public static int ExplodeArrow = 46;
    public static int HuntCommand = 47;
    public static int ThunderTrap = 48;
    public static int IceTrap = 49;
    public static int ExplodeTrap = 50;
    public static int HuntingHorn = 51;
    public static int AimingStance = 52;
    public static int RapidShoot = 53;
    public static int ThunderArrow = 54;
    public static int DarkArrow = 55;
    public static int PoisonArrow = 56;
    public static int LightningRod = 57;
    public static int BeastChop = 58;
    /// <summary>
    /// This name is all lower case, unlike the rest of the class; C# names are case-sensitive, so a
    /// reference must spell it exactly as kylin.
    /// </summary>
    public static int kylin = 59;
    public static int ElasticArrow = 60;
    public static int Snipe = 61;
    public static int Frantic = 62;
    public static int MonsScratch = 63;
    public static int FirePower = 64;
    public static int IcePower = 65;
    public static int ThunderPower = 66;
    /// <summary>
    /// ThunderEnhanceStrike (67) and ThunderEnhance (31) are separate IDs, not derived from one
    /// another, so renumbering one leaves the other unchanged; the same holds for each pair of
    /// fields whose names differ only by a suffix, such as FrostEnhance 33 and FrostEnhanceStrike
    /// 68.
    /// </summary>
    public static int ThunderEnhanceStrike = 67;
    public static int FrostEnhanceStrike = 68;
    public static int AimingStanceStrike = 69;
    public static int DeployExplodeTrap = 70;
    public static int DeployIceTrap = 71;
    public static int DeployThunderTrap = 72;
    public static int DeployLightningRod = 73;
    public static int HpPotionRegen = 74;
    public static int MpPotionRegen = 75;
    public static int Bleed = 76;
    public static int Ignite = 77;
    public static int Poison = 78;
    public static int AbyssPlague = 79;
    public static int MonsArcaneExplosion = 80;
    public static int MonsLightBullet = 81;
    public static int MonsBloodAttack = 82;
    public static int MonsThunderHit = 83;
    /// <summary>
    /// Splash here is 84, while SupportGemDB.SplashSup is 13; similar names in the two classes
    /// carry unrelated numbers.
    /// </summary>
    public static int Splash = 84;
    public static int Sweep = 85;
    public static int Thorns = 86;
    public static int BothSidesSuffer = 87;
    public static int SecretRealmWeak = 88;
    public static int SecretRealmBothSidesSuffer = 89;
    public static int SecretRealmSuperDefense = 90;
    public static int SecretRealmSuperResistance = 91;
    public static int SecretRealmSuperRage = 92;
    public static int MonsHeavyStrike = 93;
    public static int BaseArrow = 94;
    public static int MonsThunderArrow = 95;
    public static int MonsClubStrike = 96;
    public static int IgniteChest = 97;
    public static int IgniteHelmet = 98;
    public static int FireOverKill = 99;
    /// <summary>
    /// From BaseAttack at 0 down to TakeSkillReduceAP at 305, each field is exactly one higher than
    /// the field above it, so within this stretch the declaration order gives each field's value.
    /// </summary>
    public static int StunCast = 100;
    public static int AbsorbArmor = 101;
    public static int BerserkerClickCharacter = 102;
    public static int GiantSwordBaseAttack = 103;
    public static int IgniteCast = 104;
    public static int MonsEscape = 105;
    public static int MonsStopBleeding = 106;
    public static int MonsKillingBlow = 107;
    public static int MonsHolyLight = 108;
    public static int MonsPoisonSting = 109;
    public static int MonsFrostStrike = 110;
    public static int MonsNormalStrike = 111;
    public static int MonsPowerStrike = 112;
    public static int MonsRapidHits = 113;
    public static int MonsGoblinSlash = 114;
    public static int MonsPoisonStrike = 115;
    public static int MonsSummonWolf = 116;
    public static int MonsWolfBite = 117;
    public static int MonsGoblinArrow = 118;
    public static int MonsDreadHowl = 119;
    public static int MonsPowerAscension = 120;
    public static int MonsBleedScratch = 121;
    public static int PetDieAttack = 122;
    public static int BaseStaffAtk = 123;
    public static int FireEnhanceStrike = 124;
    public static int ThunderShieldStrike = 125;
    public static int FireLandTerrain = 126;
    public static int RageStrike = 127;
    public static int HeroicThrow = 128;
    public static int FuryStrike = 129;
    public static int Fury = 130;
    public static int RushStrike = 131;
    public static int Warcry = 132;
    public static int BoilingBlood = 133;
    public static int BoilingBloodStrike = 134;
    public static int RageCyclone = 135;
    public static int BladeStorm = 136;
    public static int CastSumAtkSpd = 137;
    public static int SecondaryThunder = 138;
    public static int CritManaRegen = 139;
    public static int TakeDmgRegenShield = 140;
    public static int SumBaseAtkIce = 141;
    public static int IceRegen = 142;
    public static int ElemRingFire = 143;
    public static int ElemRingIce = 144;
    /// <summary>
    /// Two fields in different parts of the class can look related by name while their numbers are
    /// far apart, as with HellFireNormalAttack at 276 and HellFireCast2 at 282. Always read a value
    /// from its own field rather than working it out from a neighbour.
    /// </summary>
    public static int ElemRingThunder = 145;
    public static int ThunderStun = 146;
    public static int SumDmgEn = 147;
    public static int AddIgnite = 148;
    public static int BloodPower = 149;
    public static int PoFuChenZhou = 150;
    public static int Slay = 151;
    public static int BloodThirst = 152;
    public static int BeiShuiYiZhan = 153;
    public static int ReleaseAnger = 154;
    public static int VentingAnger = 155;
    public static int SacrificeofWrath = 156;
    public static int SacrificeofWrathStrike = 157;
    public static int ResetSkill = 158;
    public static int AbyssThunder = 159;
    public static int PetAtkSpd = 160;
    public static int PenetrateStun = 161;
    public static int CritWeak = 162;
    public static int ExtraDark = 163;
    public static int BAtkPoisonSpread = 164;
    public static int DragonBaseAtk = 165;
    public static int SlicingDagger = 166;
    public static int DaggerCombo = 167;
    public static int PoisonBlade = 168;
    public static int Venominfusion = 169;
    public static int VenominfusionStrike = 170;
    public static int LightningInfusion = 171;
    public static int LightningInfusionStrike = 172;
    public static int DarkInfusion = 173;
    public static int DarkInfusionStrike = 174;
    public static int DancingDagger = 175;
    public static int Baneling = 176;
    public static int Smoke = 177;
    public static int Steal = 178;
    public static int PoisonGasBomb = 179;
    public static int PoisonGasBombTerrain = 180;
    public static int DaggerStorm = 181;
    public static int Backstab = 182;
    public static int PhantomStab = 183;
    public static int Obliterate = 184;
    public static int Bounty = 185;
    public static int BountyGold = 186;
    public static int DancingDaggerEnd = 187;
    public static int ChaosBomb = 188;
    public static int MagIncPhy = 189;
    public static int PhyIncMag = 190;
    public static int BlockMagicSurge = 191;
    public static int BlockArmor = 192;
    /// <summary>
    /// SkillDB.SummonDevilDog is 193, while UnitDB.SummonDevilDog is 50. Both names exist in both
    /// classes, so a reference must be qualified with the right class. Using the wrong one would
    /// compile and silently point at a different entry.
    /// </summary>
    public static int SummonDevilDog = 193;
    public static int SoulSucking = 194;
    public static int FrostPlague = 195;
    public static int FrostPlagueStrike = 196;
    public static int HeatPlague = 197;
    public static int HeatPlagueStrike = 198;
    public static int StoreEnergy = 199;
    /// <summary>
    /// SummonDemonArcher (200), SummonDemonElements (202) and SummonHellFire (208) also have
    /// namesakes in UnitDB with the values 51, 52 and 53; the numbers are not shared across the two
    /// classes.
    /// </summary>
    public static int SummonDemonArcher = 200;
    public static int SoulMadness = 201;
    public static int SummonDemonElements = 202;
    public static int Vision = 203;
    public static int SufferingChants = 204;
    public static int ChaosBlast = 205;
    public static int RotPlague = 206;
    public static int RotPlagueStrike = 207;
    public static int SummonHellFire = 208;
    public static int SacrificeSoul = 209;
    public static int SoulboundArmament = 210;
    public static int FireDmgIncThorns = 211;
    public static int HpPotionRegenShield = 212;
    public static int LifeFireSrike = 213;
    public static int FlameSkin = 214;
    public static int InjuredCast = 215;
    public static int FranticRage = 216;
    public static int FranticRageStrike = 217;
    public static int FirePunish = 218;
    public static int ShakeEarth = 219;
    public static int FrozenCast = 220;
    public static int ThunderCast = 221;
    public static int MagicFirewood = 222;
    public static int Multicast = 223;
    public static int FinalHope = 224;
    public static int DodgeCast = 225;
    public static int Pneumatics = 226;
    public static int DarkCast = 227;
    public static int CriticalCast = 228;
    public static int BountyHunter = 229;
    public static int PoisonResearch = 230;
    public static int PetTraining = 231;
    /// <summary>
    /// Shadow is 232 here and 54 in UnitDB, another name that appears in both classes with
    /// different numbers.
    /// </summary>
    public static int Shadow = 232;
    public static int SufferingSharing = 233;
    public static int BlockCastSpd = 234;
    public static int BloodBullet = 235;
    public static int SummonArmorBreak = 236;
    public static int BaseAtkFreeze = 237;
    public static int SummonHealPlayer = 238;
    public static int TerrainArmor = 239;
    public static int MonsStrikeChaos = 240;
    public static int MonsStrikeDark = 241;
    public static int MonsStrikeFire = 242;
    public static int MonsStrikeIce = 243;
    public static int MonsStrikeThunder = 244;
    public static int MonsArrowIce = 245;
    public static int MonsArrowThunder = 246;
    public static int MonsBallDark = 247;
    public static int MonsBallFire = 248;
    public static int MonsBallIce = 249;
    public static int MonsBallPoisonSpider = 250;
    public static int MonsBallSpider = 251;
    public static int MonsBat = 252;
    public static int MonsBearThunder = 253;
    public static int MonsFireBullet = 254;
    public static int MonsFireElemental = 255;
    public static int MonsFlameGiant = 256;
    public static int MonsGhoul = 257;
    public static int MonsLavaBeast = 258;
    public static int MonsSalamanderFireHit = 259;
    public static int MonsGiantMummyStun = 260;
    public static int MonsTigerBlood = 261;
    public static int MonsGiantSerpent = 262;
    public static int BleedAttackSpeed = 263;
    public static int TerrainHitLessDodge = 264;
    public static int PoisonPen = 265;
    public static int MonsStrikeChaosStun = 266;
    public static int FireBannerRipples = 267;
    public static int ShieldWallTaunt = 268;
    public static int TrainingDummyTaunt = 269;
    public static int AddDark = 270;
    public static int IgniteFreezeThunder = 271;
    public static int SummonDieIncPDmg = 272;
    public static int DevilDogNormalAttack = 273;
    public static int DemonArcherNormalAttack = 274;
    public static int DemonElementsNormalAttack = 275;
    public static int HellFireNormalAttack = 276;
    public static int DevilDogCast = 277;
    public static int DemonArcherCast = 278;
    public static int DemonElementsCast = 279;
    /// <summary>
    /// HellFireCast1 is 280, while HellFireCast2 comes two lines later at 282 because SiphonBlade
    /// takes 281 between them; fields with numbered suffixes are not guaranteed consecutive values.
    /// </summary>
    public static int HellFireCast1 = 280;
    public static int SiphonBlade = 281;
    public static int HellFireCast2 = 282;
    public static int HellFireCast1Strike = 283;
    public static int AfterShock = 284;
    public static int ArcaneCurse = 285;
    public static int IceElemBaseAtk = 286;
    public static int DemonEyeBaseAtk = 287;
    public static int ThunderBirdBaseAtk = 288;
    public static int ButterflyBaseAtk = 289;
    public static int IceElemCast = 290;
    public static int DemonEyeCast = 291;
    public static int ThunderBirdCast = 292;
    public static int ButterflyCast = 293;
    public static int SmashStun = 294;
    /// <summary>
    /// EnvenomSup is 295 here and 66 in SupportGemDB, so this exact field name exists in two
    /// classes with unrelated values.
    /// </summary>
    public static int EnvenomSup = 295;
    public static int AddFreeze = 296;
    public static int PotionKnife = 297;
    public static int SkillRedDodge = 298;
    public static int MonsInterruptDeadlyDoomsday = 299;
    public static int CritRegenMaxHp = 300;
    public static int OverKillToTwoUnit = 301;
    public static int CritThunder = 302;
    public static int ProjPenCrit = 303;
    public static int TakeSkillRegenHP = 304;
    public static int TakeSkillReduceAP = 305;

    /// <summary>
    /// FlailBaseAttack is 457, the largest value in the class, even though it is declared right
    /// after 305. Declaration order does not decide the value. A new entry therefore needs 458 or
    /// above to stay unique.
    /// </summary>
    public static int FlailBaseAttack = 457;

    /// <summary>
    /// The numbering picks up again at 306 here, after the out-of-sequence 457 above. Blank lines
    /// split the following entries into groups by name prefix, and each group continues the count
    /// from the group before it.
    /// </summary>
    public static int BoneDragonCast1 = 306;
    public static int BoneDragonCast2 = 307;
    public static int BoneDragonDmgIncrease = 308;
    public static int BoneDragonNormalAttack = 309;

    public static int FireDragonCast_Ignite = 310;
    public static int FireDragonNormalAttack = 311;
    public static int FireDragonUlti_BigStone = 312;

    public static int GiantMummyMutiAttack = 313;
    public static int GiantMummyNormalAttack = 314;
    public static int GiantMummySummonMummy = 315;
    public static int GiantMummyUlti = 316;

    /// <summary>
    /// The nine FinalBoss_ skill IDs run 317 to 325 in one block; the UnitDB entries with the same
    /// prefix are 71 to 73 and belong to a different ID space.
    /// </summary>
    public static int FinalBoss_Body_Cast = 317;
    public static int FinalBoss_Body_Cast2 = 318;
    public static int FinalBoss_Body_NormalAttack = 319;
    public static int FinalBoss_Left_Cast = 320;
    public static int FinalBoss_Left_NormalAtk = 321;
    public static int FinalBoss_Left_Aura = 322;
    public static int FinalBoss_Right_Cast = 323;
    public static int FinalBoss_Right_NormalAtk = 324;
    public static int FinalBoss_Right_Aura = 325;

    public static int WereWolfCast3 = 326;
    public static int WereWolfHowl = 327;
    public static int WereWolfScratch = 328;
    public static int WereWolfSummonWolf = 329;
    public static int WolfBite = 330;

    /// <summary>
    /// The extra spaces before some equals signs only align the text and have no effect on the
    /// values, which continue one by one from 331.
    /// </summary>
    public static int PetCritAtkSpeed   = 331;
    public static int PetTakeDmgIncArmor = 332;
    public static int PetNorAtkRegenMP  = 333;
    public static int PetDieRegenPlayer = 334;
    public static int PetTakeDmgAtk     = 335;
    public static int PetBaseAtkStun    = 336;
    /// <summary>
    /// HpRengeEnTenS is used as spelled; callers must reference this exact name.
    /// </summary>
    public static int HpRengeEnTenS = 337;
    public static int CastFreezeSelf = 338;
    public static int BaseAtkIncAp = 339;
    public static int IgniteIncIgnite = 340;
    public static int SumAddAllFreeze = 341;
    public static int WandBaseAtk = 342;
    public static int HammerBaseAtk = 343;
    public static int DaggerBaseAtk = 344;
    public static int Explode = 345;
    public static int DemonGas = 346;
    public static int AimingStanceOnBow = 347;
    public static int SweepDealIceMagDmg = 348;
    public static int Blademail = 349;
    public static int Punish = 350;
    public static int Swipe = 351;
    public static int IronFilingsFlying = 352;
    public static int Provoke = 353;
    public static int IronArmor = 354;
    public static int Lingzhenyidai = 355;
    public static int Bandage = 356;
    public static int IronArmorTrigger = 357;
    public static int IronFilingsSweep = 358;
    public static int Guard = 359;
    public static int SpellCounter = 360;
    public static int LightningSpikes = 361;
    public static int AddIronFilings = 362;
    public static int StabilizeFront = 363;
    public static int IronStorm = 364;
    public static int MagneticNailstorm = 365;
    public static int Haozhenbafang = 366;
    public static int RadiantFrenzy = 367;
    public static int CrossSlash = 368;
    public static int AtkSpdInc = 369;
    public static int AtkBleedIncAcc = 370;
    public static int DoubleHit = 371;
    public static int BlazingSpear = 372;
    public static int DodgeAndHPReInc = 373;
    public static int WeaknessAttack = 374;
    public static int Qiangtiaosifang = 375;
    public static int LightningSpear = 376;
    public static int SpearTerrain = 377;
    public static int SpearTerrainEffect = 378;
    public static int TearSpear = 379;
    public static int BlackSand = 380;
    public static int BloodExplosion = 381;
    public static int BeishuiyizhanDuel = 382;
    public static int PiercingSpear = 383;
    public static int DarkCombat = 384;
    public static int MeteorShatteringExplosion = 385;
    public static int SpearTrust = 386;
    public static int BandageRegen = 387;
    public static int AtkSpdIncTrigger = 388;
    public static int DarkStrike = 389;
    public static int DarkWave = 390;
    public static int PoisonDart = 391;
    public static int FrostShot = 392;
    public static int ChemicalRage = 393;
    public static int PoisonBottle = 394;
    public static int PoisonBottleEffect = 395;
    public static int FireBottle = 396;
    public static int FireBottleEffect = 397;
    public static int IceBottle = 398;
    public static int IceBottleEffect = 399;
    public static int DarkBall = 400;
    public static int DarkRose = 401;
    public static int DarkRoseTrigger = 402;
    /// <summary>
    /// The values go from 403 directly to 405, so no field in this class holds 404; a lookup of 404
    /// will match no name here.
    /// </summary>
    public static int CorrosionArmor = 403;
    public static int GreedStrike = 405;
    public static int SummonSnakeGuard = 406;
    public static int MultiplePoisonBalls = 407;
    public static int TwiningVines = 408;
    public static int MultipleShocks = 409;
    public static int DarkPoisonWave = 410;
    public static int HolyStrike = 411;
    public static int IronWall = 412;
    public static int PerfectBlock = 413;
    public static int ThunderStrike = 414;
    public static int HolyProtection = 415;
    public static int HolyPunishment = 416;
    public static int TempleIronWallBlockStun = 417;
    public static int TempleHolyCrossAura = 418;
    public static int TempleHolyCrossStun = 419;
    public static int HolyShieldEcho = 420;
    public static int BlockCast = 421;
    public static int ThunderShelter = 422;
    public static int ThornArmor = 423;
    public static int FaithReturn = 424;
    public static int ThornsCast = 425;
    public static int ImmovableFortress = 426;
    public static int ThunderJudgment = 427;
    public static int HolyCycle = 428;
    public static int ShieldBlast = 429;
    public static int JudgmentHammer = 430;
    public static int HolyLightChain = 431;
    public static int HolyLightExecution = 432;
    public static int HolyFlame = 433;
    public static int JudgmentMark = 434;
    public static int CrossJudgment = 435;
    public static int HolyBarrier = 436;
    public static int HolyInfusion = 437;
    public static int StunChain = 438;
    public static int HolyEnergyDetonation = 439;
    public static int FinalJudgment = 440;
    public static int ShieldDescent = 441;
    public static int TempleIronWallRetaliate = 442;
    public static int TemplePerfectBlockRage = 443;
    public static int TempleHolyCrossAuraCast = 444;
    public static int TempleHolyCrossStunCast = 445;
    public static int TempleShieldBlastDamage = 446;
    public static int TempleJudgmentSplash = 447;
    public static int TempleHolyExecutionSweep = 448;
    public static int TempleHolyExecutionRepeat = 449;
    public static int TempleHolyFlameHit = 450;
    public static int TempleHolyBarrierTerrain = 451;
    public static int TempleHolyInfusionShock = 452;
    public static int TempleDetonationDamage = 453;
    public static int TempleShieldDescentExplosion = 454;
    public static int TempleShieldDescentLayer = 455;
    /// <summary>
    /// TempleHolyPunishmentHit at 456 ends the run of consecutive values that resumed at 405; only
    /// FlailBaseAttack, declared much earlier, has a higher number.
    /// </summary>
    public static int TempleHolyPunishmentHit = 456;
}
