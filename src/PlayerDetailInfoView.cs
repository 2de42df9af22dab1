/*
 * A character-info panel that shows the selected hero's level, spec name and icon, player name, a
 * fixed set of stat entries, and a paged list of detailed attributes. Awake builds the model
 * reference, the entry dictionary and the object pool, so it must run before Start and Update use
 * them. UpdatePlayerInfo runs from Start, every half second from Update, and on stat-change events
 * on the main screen. Each refresh redraws the page whose toggle is on, through
 * SwitchAttributeDetailContents. Detail entries come from a pool and are shared across pages
 * through _StatsDict, keyed by stat type.
 */
using QFramework;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Pool;

/// <summary>
/// The QFramework controller interface lets this view call GetModel, GetSystem, SendQuery and
/// RegisterEvent against the architecture returned by GetArchitecture.
/// </summary>
public class PlayerDetailInfoView : MonoBehaviour, IController
{
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI SpecText;
    public TextMeshProUGUI NameText;
    public Image SpecIcon;

    /// <summary>
    /// Each entry carries its own StatsType, and every refresh fills it from the current player
    /// stats.
    /// </summary>
    public StatsEntryView[] PlayerDetailInfoEntries;
    [Header("详细属性分页")]
    public ToggleEntry[] AttributeDetailToggles;
    /// <summary>
    /// Parent transform for every pooled attribute entry, so entries appear in the scroll content.
    /// </summary>
    public Transform AttributeRoot;
    public ScrollRect ScrollRect;
    public GameObject AttributeInfoEntryPrefab;

    private PlayerModel _PlayerModel;
    /// <summary>
    /// Seconds accumulated since the last periodic refresh in Update.
    /// </summary>
    private float _RefreshInterval;
    /// <summary>
    /// Entries currently visible in the detail page, one per stat type. Anything in here was taken
    /// from the pool, and an entry is removed from here whenever it is released, so each object is
    /// released only once.
    /// </summary>
    private Dictionary<StatsType, StatsEntryView> _StatsDict;

    /// <summary>
    /// The three general detail pages, in toggle order, listing which stat types each page may
    /// show. A stat only becomes visible if its value is non-zero.
    /// </summary>
    private static readonly StatsType[][] _StatsTypeArray =
    {
        new StatsType[]
        {
            StatsType.MagicDmg_Percent,
            StatsType.PhysicalDmg_Percent,
            StatsType.Thorns,
            StatsType.RangeDmg_Percent,
            StatsType.ExplodeDmg_Percent,
            StatsType.SplashDmg_Percent,
            StatsType.SweepDmg_Percent,
            StatsType.BounceDmg_Percent,
            StatsType.PenetrateDmg_Percent,
            StatsType.ClickDmg_Percent,
            StatsType.BaseAtkDmg_Percent,
            StatsType.CastAtkDmg_Percent,
            StatsType.PoisonDmg_Percent,
            StatsType.SplashRange,
            StatsType.SweepCnt,
            StatsType.BleedRate_Percent,
            StatsType.BleedDuration_Percent,
            StatsType.BleedFreq_Percent,
            StatsType.BleedDmg_Percent,
            StatsType.PoisonDuration_Percent,
            StatsType.PoisonRate_Percent,
            StatsType.PoisonFreq_Percent,
            StatsType.KeenEyeEnhance_Percent,
            StatsType.DoTDmgReduction_Percent,
            StatsType.ArmorBreakEnhance_Percent,
            StatsType.ArmorBreakBuffDuration_Percent,
            StatsType.AccuracyFromEquipment_Percent,
            StatsType.AtackSpeedFromWeapon_Percent,
            StatsType.TrinketAtkRateEnhance_Percent,
            StatsType.TrinketClickRateEnhance_Percent,
            StatsType.TrinketSkillRateEnhance_Percent,
            StatsType.ExtraClickAtk,
            StatsType.AllDamage_Percent,
            StatsType.TerrainDmg_Percent,
            StatsType.ExtraIgniteDmg,
            StatsType.LifeSteal_Percent,
            StatsType.ManaSteal_Percent,
            StatsType.ChaosDmgMultOnShield_Percent,
            StatsType.BaseAtkBleedRate_Percent,
            StatsType.BaseAtkRageLayer,
            StatsType.CastAtkRageLayer,
            StatsType.HitRageLayer,
            StatsType.ClickFreq_Percent,
            StatsType.ProjectileDmg_Percent,
            StatsType.IgnoreThunderDmgReduction_Percent,
            StatsType.IgnoreFireDmgReduction_Percent,
            StatsType.IgnoreIceDmgReduction_Percent,
            StatsType.IgnoreDarkDmgReduction_Percent,
            StatsType.IgnoreChaosDmgReduction_Percent,
            StatsType.CriticalDmg_Percent,
            StatsType.CriticalRate_Percent,
        },
        new StatsType[]
        {
            StatsType.StunResist_Percent,
            StatsType.ControlTimeReduction_Percent,
            StatsType.ShieldRegenEnhance_Percent,
            StatsType.ShieldRegenSpeedUp_Percent,
            StatsType.PhysicalDmgReduction_Percent,
            StatsType.MagicDmgReduction_Percent,
            StatsType.MaxShieldFromShield_Percent,
            StatsType.BlockRateFromShield_Percent,
            StatsType.ArmorFromShield_Percent,
            StatsType.ArmorFromEquipment_Percent,
            StatsType.DodgeValueFromShoes_Percent,
            StatsType.DodgeValueFromEquipment_Percent,
            StatsType.DodgeValueFromChest_Percent,
            StatsType.ShieldFromEquipment_Percent,
            StatsType.ExtraMaxFireDmgReduction_Percent,
            StatsType.ExtraMaxIceDmgReduction_Percent,
            StatsType.ExtraMaxThunderDmgReduction_Percent,
            StatsType.ExtraMaxDarkDmgReduction_Percent,
            StatsType.ExtraMaxChaosDmgReduction_Percent,
            StatsType.FireResist_Percent,
            StatsType.IceResist_Percent,
            StatsType.ThunderResist_Percent,
            StatsType.DarkResist_Percent,
            StatsType.BlockDmgReduction_Percent,
            StatsType.ArmorFormHelmet_Percent,
            StatsType.DodgeToDeflect_Percent,
            StatsType.ShieldFromOffHandGem_Percent,
            StatsType.BlockHpRegen,
            StatsType.InjuredThresholdPercent,
        },
        new StatsType[]
        {
            StatsType.HPRegenPerSec_TenTimes,
            StatsType.HpRegenPercentPerSec,
            StatsType.MPRegenPerSec_TenTimes,
            StatsType.MpRegenPercentPerSec,
            StatsType.ProjectilePenetrateCnt,
            StatsType.ProjectileSpeed_Percent,
            StatsType.ProjectileDuration_Percent,
            StatsType.ProjectileRange_Percent,
            StatsType.ProjectileCnt,
            StatsType.StunRateEnhance_Percent,
            StatsType.AreaEffectRange_Percent,
            StatsType.ThunderEffectEnhance_Percent,
            StatsType.FireEffectEnhance_Percent,
            StatsType.IceEffectEnhance_Percent,
            StatsType.DarkEffectEnhance_Percent,
            StatsType.GoldGain_Percent,
            StatsType.ExpGain_Percent,
            StatsType.SoulPoint,
            StatsType.MagicSurgeDuration,
            StatsType.MagicSurgeEnhance_Percent,
            StatsType.RageEnhance_Percent,
            StatsType.RageMaxLayer,
            StatsType.RageLastTime_Percent,
            StatsType.BuffLastTime_Percent,
            StatsType.EquipmentStatsReq_Percent,
            StatsType.TwoHandWeaponStatsReq_Percent,
            StatsType.SkillStatsReq_Percent,
            StatsType.HpPotionRegenEnhance_Percent,
            StatsType.MpPotionRegenEnhance_Percent,
            StatsType.PotionRegenEnhance_Percent,
            StatsType.PotionDuration_Percent,
            StatsType.HpPotionDuration_Percent,
            StatsType.MpPotionDuration_Percent,
            StatsType.HpPotionChargeRegenPerSec,
            StatsType.MpPotionChargeRegenPerSec,
            StatsType.PotionChargeRegenPerSec,
            StatsType.HpPotionChargeEnhance_Percent,
            StatsType.MpPotionChargeEnhance_Percent,
            StatsType.PotionChargeEnhance_Percent,
            StatsType.ConsistentDuration_Percent,
            StatsType.ConsistentFreq_Percent,
            StatsType.TrinketEffectEnhance_Percent,
            StatsType.EquipmentLevelReqReduction,
            StatsType.CastGetMagicSurge_Percent,
            StatsType.HpRegenEnhance_Percent,
            StatsType.MpRegenEnhance_Percent,
            StatsType.ConsistentEnhance_Percent,
            StatsType.CoolDownAccelerate_Percent,
            StatsType.DamageTaken_Percent,
            StatsType.ItemDropAmount_Percent,
            StatsType.ItemDropRarity_Percent,
            StatsType.ProjectileSkillLevel,
            StatsType.SummonSkillLevel,
            StatsType.PhysicSkillLevel,
            StatsType.MagicSkillLevel,
            StatsType.ExtraNormalTargetCount,
            StatsType.ExtraSkillTargetCount,
            StatsType.PrimaryStatsEnhance_Percent,
            StatsType.StunRateFromWeapon_Percent,
            StatsType.HpGenKill,
            StatsType.MpGenKill,
            StatsType.ManaCostTransferToHP_Percent,
            StatsType.ManaCost_Percent,
            StatsType.ExtraFrozeTime_Percent,
            StatsType.StatsFromQuiver_Percent,
            StatsType.ExtraMaxBlockRate_Percent,
            StatsType.APFromTHSword_Percent,
            StatsType.SkillLevelReqReduction,
        }
    };

    private IObjectPool<GameObject> _AttributeInfoEntryPrefabPool;

    public IArchitecture GetArchitecture() => GameCore.Interface;

    void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _StatsDict = new Dictionary<StatsType, StatsEntryView>();
        _RefreshInterval = 0f;
        // collectionCheck makes the pool throw if an object is released twice. Objects beyond
        // maxSize are handed to OnDestroyItem instead of being kept.
        _AttributeInfoEntryPrefabPool = new ObjectPool<GameObject>(CreateItem, OnGet, OnRelease, OnDestroyItem, maxSize: 10000, collectionCheck: true);
    }

    void Start()
    {
        // Fills the panel once before the toggles are wired, so the first frame is not blank.
        UpdatePlayerInfo();
        for (int i = 0; i < AttributeDetailToggles.Length; i++)
        {
            // Every toggle shares one handler that takes a page index.
            AttributeDetailToggles[i].OnToggle = SwitchAttributeDetailContents;
        }
        // The event subscription is made only if the game is on the main screen when Start runs.
        // Elsewhere the panel relies on the half-second polling. The handler is unregistered when
        // this GameObject is destroyed.
        if (GameCore.GameState.Value == GameStates.MainScreen)
        {
            this.RegisterEvent<PlayerStatsModifyEvent>(e => { UpdatePlayerInfo(); }).UnRegisterWhenGameObjectDestroyed(gameObject);
        }
    }

    private void Update()
    {
        // At 60 frames per second about 30 frames pass before a refresh. The accumulator is reset
        // to zero rather than reduced, so any overshoot past 0.5 is dropped.
        _RefreshInterval += Time.deltaTime;
        if (_RefreshInterval >= 0.5f)
        {
            UpdatePlayerInfo();
            _RefreshInterval = 0f;
        }
    }

    void UpdatePlayerInfo()
    {
        // The level comes from the hero save slot chosen by SelectSaveIdx.
        LevelText.text = "Lv." + this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel.ToString();
        // The localization key is the spec value followed by "_SpecName" in the GameInfoTable
        // table.
        SpecText.text = new LocalizedString("GameInfoTable", _PlayerModel.Spec + "_SpecName").GetLocalizedString();
        NameText.text = this.SendQuery(new HeroSaveQuery()).PlayerName;
        // The spec enum is cast to int as an index, so the Specs array order must match the enum
        // order.
        SpecIcon.sprite = this.GetModel<GameDBModel>().playerSpecDB.Specs[(int)_PlayerModel.Spec].SpecIcon;
        UnitStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        for (int i = 0; i < PlayerDetailInfoEntries.Length; i++)
        {
            PlayerDetailInfoEntries[i].SetUnitStats(playerStats, PlayerDetailInfoEntries[i].StatsType);
        }

        // Falls back to page 0 when no toggle is on.
        int toggleOnIndex = 0;
        for (int i = 0; i < AttributeDetailToggles.Length; i++)
        {
            if (AttributeDetailToggles[i].Toggle.isOn)
            {
                toggleOnIndex = i;
                break;
            }
        }
        // Redraws the active page on every refresh, so its values stay current without a toggle
        // change.
        SwitchAttributeDetailContents(toggleOnIndex);
    }

    public void SwitchAttributeDetailContents (int index)
    {
        if (index == 3)
        {
            InitPetSummonAttributeTexts(StatsConditionType.Pet);
            return;
        }
        if (index == 4)
        {
            InitPetSummonAttributeTexts(StatsConditionType.Summon);
            return;
        }
        InitDetailAttributeValues(index);
    }

    private void InitDetailAttributeValues(int index)
    {
        // Takes a snapshot of the visible stat types. Each stat on the new page is struck from it,
        // and whatever remains belongs to a previous page and is released below. Because a stat is
        // struck before InitAttribute runs, one that InitAttribute releases for being zero is not
        // released a second time.
        List<StatsType> statsTypeList = new List<StatsType>(_StatsDict.Keys);
        foreach (var statsType in _StatsTypeArray[index])
        {
            statsTypeList.Remove(statsType);
            InitAttribute(this.GetSystem<InfoSystem>().GetPlayerStats(), statsType);
        }
        foreach (var statsType in statsTypeList)
        {
            // Releasing hides the entry through OnRelease. Removing the key afterwards keeps the
            // dictionary matching what is visible.
            _AttributeInfoEntryPrefabPool.Release(_StatsDict[statsType].gameObject);
            _StatsDict.Remove(statsType);
        }
    }

    private void InitPetSummonAttributeTexts(StatsConditionType statsConditionType)
    {
        // A fresh stats object is built from the pet or summon condition modifiers alone, so the
        // page shows only those bonuses and not the player's own totals.
        UnitStats unitStats = new UnitStats();
        HashSet<StatsType> statsTypes = new HashSet<StatsType>();
        // With no modifiers for this condition, only the respawn or duration stat below can
        // appear.
        if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(statsConditionType))
        {
            foreach (var statsModifier in _PlayerModel.PlayerStats.ConditionStatsDict[statsConditionType])
            {
                unitStats.ApplyStatsModifier(statsModifier);
                statsTypes.Add(statsModifier.AttributeType);
            }
        }
        if (statsConditionType == StatsConditionType.Pet)
        {
            // The pet respawn and summon duration stats are read from the full player stats, not
            // from the condition-only stats.
            InitAttribute(this.GetSystem<InfoSystem>().GetPlayerStats(), StatsType.PetRespawn_Percent);
        }
        else if (statsConditionType == StatsConditionType.Summon)
        {
            InitAttribute(this.GetSystem<InfoSystem>().GetPlayerStats(), StatsType.SummonDuration_Percent);
        }
        // The snapshot is taken after the fixed stat is handled, and that stat is struck from it
        // so it is not released along with stale entries.
        List<StatsType> statsTypeList = new List<StatsType>(_StatsDict.Keys);
        if (statsConditionType == StatsConditionType.Pet)
        {
            statsTypeList.Remove(StatsType.PetRespawn_Percent);
        }
        else if (statsConditionType == StatsConditionType.Summon)
        {
            statsTypeList.Remove(StatsType.SummonDuration_Percent);
        }
        // The HashSet gives one entry per stat type even when several modifiers touch the same
        // stat.
        foreach (var statsType in statsTypes)
        {
            statsTypeList.Remove(statsType);
            InitAttribute(unitStats, statsType);
        }
        foreach (var statsType in statsTypeList)
        {
            _AttributeInfoEntryPrefabPool.Release(_StatsDict[statsType].gameObject);
            _StatsDict.Remove(statsType);
        }
    }

    /// <summary>
    /// Adds, updates or removes the visible entry for one stat according to its value. For example,
    /// a stat that is shown and is now 0 is removed and released. A stat that is not shown and is 0
    /// is skipped. A stat that is not shown and is non-zero takes a pooled entry.
    /// </summary>
    private void InitAttribute(UnitStats unitStats, StatsType statsType)
    {
        int value = unitStats.GetStatsValue(statsType);
        // The null check uses Unity's overloaded equality. A destroyed entry falls to the else
        // branch and is replaced by a new one.
        if (_StatsDict.TryGetValue(statsType, out StatsEntryView curStatsInfoEntry) && curStatsInfoEntry != null)
        {
            if (value == 0)
            {
                // The key is removed before the release, so the dictionary never points at a
                // pooled object.
                _StatsDict.Remove(statsType);
                _AttributeInfoEntryPrefabPool.Release(curStatsInfoEntry.gameObject);
            }
            else
            {
                curStatsInfoEntry.SetUnitStats(unitStats, statsType);
            }
        }
        else
        {
            if (value == 0)
            {
                return;
            }
            // Get reuses an inactive object or creates one through CreateItem, then activates it
            // through OnGet. The prefab must carry a StatsEntryView.
            StatsEntryView statsEntryView = _AttributeInfoEntryPrefabPool.Get().GetComponent<StatsEntryView>();
            statsEntryView.SetUnitStats(unitStats, statsType);
            // The indexer overwrites a stale null entry instead of throwing on a duplicate key.
            _StatsDict[statsType] = statsEntryView;
        }
    }

    // 创建资源
    private GameObject CreateItem()
    {
        // worldPositionStays is false, so the entry takes AttributeRoot's layout space. It stays
        // inactive until OnGet.
        var itemBoard = Instantiate(AttributeInfoEntryPrefab, AttributeRoot, false);
        itemBoard.SetActive(false);
        return itemBoard;
    }


    /// <summary>
    /// Called by the pool on each Get, making the entry visible.
    /// </summary>
    private void OnGet(GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by the pool on each Release. The object stays under AttributeRoot but is hidden.
    /// </summary>
    private void OnRelease(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }
    
    // 池子销毁
    private void OnDestroyItem(GameObject gameObject)
    {
        // The pool calls this for objects it cannot keep beyond maxSize, and for each pooled
        // object when Clear runs.
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Clear runs OnDestroyItem only for the inactive objects held by the pool. Entries still
        // listed in _StatsDict are not in the pool.
        _AttributeInfoEntryPrefabPool.Clear();
    }

}
