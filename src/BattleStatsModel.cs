/*
 * Holds the state of the battle in progress: the player and enemy unit slots, per-slot terrain
 * effects, countdown timers, aura buff sets, mode-specific info for story, secret realm and boss
 * runs, and running values for individual skills and items. OnInit builds the containers once when
 * the model is registered, and Reset rebuilds or clears them, so any new per-battle state needs
 * handling in both. Skill and item logic feed it through small store and consume pairs: damage is
 * banked into scepter stores and a shield-based attack bonus, then read back out and zeroed in a
 * single call.
 */
using System.Collections.Generic;
using QFramework;

public class BattleStatsModel : AbstractModel
{
    public ChallengeType ChallengeType;
    public Dictionary<CountDownType, CountDownTimer> CountDownTimerDict = new Dictionary<CountDownType, CountDownTimer>();
    public BattleUnit[] PlayerUnits;
    public BattleUnit[] EnemyUnits;
    public BattleUnit DummyUnit;
    /// <summary>
    /// One list per index, sized 16 like EnemyUnits in both OnInit and Reset; every entry is a
    /// list, never null, after either one runs.
    /// </summary>
    public List<TerrainInstance>[] TerrainEffectInstances;
    public int BattleProgress;
    public SkillInstance ClickSkill;
    // Story
    public StoryModeInfo StoryModeInfo;
    public MassarceTicket MassarceTicket;
    public WaveDataConfigSO WaveDataConfig;
    public int CurrentEnemyAmount;
    public int KilledEnemyAmount;
    public List<AbyssEffectType> ActiveAbyssEffectTypes;
    //SecretRealm
    public SecretRealmModeInfo SecretRealmModeInfo;
    //Boss
    public BossModeInfo BossModeInfo;

    /// <summary>
    /// Reset swaps in new dictionaries rather than clearing these, so a reference held from before
    /// a reset keeps the old contents.
    /// </summary>
    public Dictionary<int, HashSet<int>> PlayerAuraBuffDict = new();

    public Dictionary<int, HashSet<int>> EnemyAuraBuffDict = new();

    public PlayerStats PlayerBattleStats;

    public int PlayerSummonedUnitAmount;

    public List<CountDownTimer> PetReviveCountDownTimers = new();

    public SuperNumber BloodLost;

    public StatsModifier LowShieldHighASStats;

    public bool OathkeeperThunderInfusionReady;

    public float LightbringerConductiveShieldReadyTime;

    public float LightbringerShieldBreakManaReadyTime;

    public float BulwarkBlockShieldReadyTime;

    public float ThornguardShieldLeechReadyTime;

    public float LinzhenyidaiReadyTime;


    public bool OathbreakerShieldBreakArmed;

    public float GreaterHitAegisReadyTime;

    public float SteadyCriticalProgress;

    public int ElementCycleIndex;

    public SuperNumber AzureScepterStoredDamage;

    public SuperNumber VioletScepterStoredDamage;

    /// <summary>
    /// Percent built up from shield gains; only this class can write it, through the add, consume
    /// and reset paths.
    /// </summary>
    public float OathkeeperShieldAttackBonusPercent { get; private set; }

    public void ClearScepterDamage()
    {
        AzureScepterStoredDamage = 0;
        VioletScepterStoredDamage = 0;
    }

    public void StoreScepterBlockDamage(SuperNumber preventedDamage)
    {
        // Zero or negative amounts are ignored. Example: 100 prevented damage adds 30 to the azure
        // store, and two such blocks leave 60.
        if(preventedDamage > 0)
        {
            AzureScepterStoredDamage += preventedDamage * 0.3f;
        }
    }

    public void StoreScepterOverkillDamage(SuperNumber overkillDamage)
    {
        // Banks half of the overkill: 100 overkill adds 50 to the violet store.
        if(overkillDamage > 0)
        {
            VioletScepterStoredDamage += overkillDamage * 0.5f;
        }
    }

    public SuperNumber ConsumeScepterDamage(bool hasAzure, bool hasViolet)
    {
        // Each flag picks whether its store counts toward the total. Both stores are cleared
        // afterward regardless, so a store whose flag was false is dropped. Example: azure 60 and
        // violet 50 with only hasAzure true returns 60, and both become 0.
        SuperNumber total = (hasAzure ? AzureScepterStoredDamage : 0) + (hasViolet ? VioletScepterStoredDamage : 0);
        ClearScepterDamage();
        return total;
    }

    protected override void OnInit()
    {
        PlayerUnits = new BattleUnit[9];
        EnemyUnits = new BattleUnit[16];
        TerrainEffectInstances = new List<TerrainInstance>[16];
        for (int i = 0; i < 16; i++)
        {
            TerrainEffectInstances[i] = new List<TerrainInstance>();
        }
        StoryModeInfo = new StoryModeInfo();
        ActiveAbyssEffectTypes = new();

        SecretRealmModeInfo = new SecretRealmModeInfo()
        {
            SecretRealmStoneType = SharedCurrencyType.None,
            NegativeEffects = new List<SecretRealmNegative>()
        };

        PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
        EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();

        BattleProgress = 0;
        CurrentEnemyAmount = 0;
        PlayerSummonedUnitAmount = 0;
        BloodLost = 0;
        LowShieldHighASStats = null;

        OathkeeperThunderInfusionReady = false;
        OathkeeperShieldAttackBonusPercent = 0;
        // Shared with Reset so both entry points leave the paladin fields in the same starting
        // state.
        ResetPaladinSecondJobState();
    }

    public void Reset()
    {
        // Reset also zeroes values OnInit leaves alone, such as KilledEnemyAmount, ClickSkill and
        // both sets of timers, and it installs a default boss entry.
        ChallengeType = ChallengeType.Story;
        PlayerUnits = new BattleUnit[9];
        EnemyUnits = new BattleUnit[16];
        DummyUnit = null;
        TerrainEffectInstances = new List<TerrainInstance>[16];
        for (int i = 0; i < 16; i++)
        {
            TerrainEffectInstances[i] = new List<TerrainInstance>();
        }

        ActiveAbyssEffectTypes.Clear();
        SecretRealmModeInfo = new SecretRealmModeInfo()
        {
            SecretRealmStoneType = SharedCurrencyType.None,
            ChallengeType = SecretRealmChallengeType.None,
            NegativeEffects = new List<SecretRealmNegative>(),
            HuntAmount = 0,
            Round = 0,
        };
        PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
        EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();
        CountDownTimerDict.Clear();
        PetReviveCountDownTimers.Clear();
        BattleProgress = 0;
        CurrentEnemyAmount = 0;
        KilledEnemyAmount = 0;
        ClickSkill = null;

        MassarceTicket = null;
        WaveDataConfig = null;

        BossModeInfo = new BossModeInfo(UnitDB.GoblinKingZombie, BossDiffGrad.BossDiffGradFirst, 1, SharedCurrencyType.GoblinKingZombieTicket);
        PlayerSummonedUnitAmount = 0;
        BloodLost = 0;
        LowShieldHighASStats = null;

        OathkeeperThunderInfusionReady = false;
        OathkeeperShieldAttackBonusPercent = 0;
        ResetPaladinSecondJobState();
    }

    public void AddOathkeeperShieldAttackBonus(SuperNumber shieldGain)
    {
        if(shieldGain > 0)
        {
            // Converted with ToFloat and summed: gains of 5 and 3 leave 8 until consumed.
            OathkeeperShieldAttackBonusPercent += shieldGain.ToFloat();
        }
    }

    public float ConsumeOathkeeperShieldAttackBonus()
    {
        // Read-and-clear: a second call returns 0 until more shield is gained.
        float value = OathkeeperShieldAttackBonusPercent;
        OathkeeperShieldAttackBonusPercent = 0;
        return value;
    }

    private void ResetPaladinSecondJobState()
    {
        LightbringerConductiveShieldReadyTime = 0;
        LightbringerShieldBreakManaReadyTime = 0;
        BulwarkBlockShieldReadyTime = 0;
        ThornguardShieldLeechReadyTime = 0;
        // Of these fields only the shield-break flag starts true; the scepter stores are emptied
        // through ClearScepterDamage.
        OathbreakerShieldBreakArmed = true;
        GreaterHitAegisReadyTime = 0;
        SteadyCriticalProgress = 0;
        ElementCycleIndex = 0;
        ClearScepterDamage();
    }
}
