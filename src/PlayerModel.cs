/*
 * Holds player-side session state outside of battle: the selected save slot, computed stats, skill
 * instances, craft and pet info, open panels and several UI flags. OnInit creates the collections
 * and sets starting values; fields it does not touch, such as Spec, the talent trees and Trinket,
 * start null.
 */
using System.Collections.Generic;
using QFramework;

public class PlayerModel : AbstractModel
{
    /// <summary>
    /// Index into GameSaveData.HeroSaveDatas that HeroSaveQuery uses to pick the current hero.
    /// </summary>
    public int SelectSaveIdx;
    public PlayerSpec Spec;
    public PlayerStats PlayerStats;
    public TalentTree TalentTree;
    public CareerTalentTree LevelOneCareerTalentTree;
    public Dictionary<int, AutoCastSkillEffectInstance> AutoCastSkillInstances;
    public int UsedSoulPoint;

    public CraftInfo CraftInfo;
    public CareerTalentTree LevelTwoCareerTalentTree;
    public MassarceModeInfo MassarceModeInfo;
    public Pet CurrentObservePet;
    /// <summary>
    /// This initializer is replaced by a fresh set in OnInit.
    /// </summary>
    public HashSet<StatsConditionType> AddedConditionStats = new HashSet<StatsConditionType>();
    public SkillInstance ClickSkillInstance;
    public SkillInstance MainHandSkillInstance;
    public SkillInstance OffHandSkillInstance;
    public Difficulty WorldDifficulty;
    public HashSet<UIPanelType> ActivePanelSet;
    public int CurRepositoryIdx;
    public int CurInventoryIdx;
    public PetShopInfo PetShopInfo;
    public UnitStats[] EquippedPetStats;
    public Equipment Trinket;
    public StarMapTree StarMapTree;
    public Dictionary<int, Dictionary<int, StatsModifier>> GemsEffectDict;
    public HashSet<PetProperty> PetProperty;
    public bool IsInputString;
    public DPSStatisticsManager DPSStatisticsManager;
    public bool IsOnStoneRepository;
    public bool IsOnGemRepository;
    public bool IsRightClickCraft;
    public CloakInfo CloakInfo;

    protected override void OnInit()
    {
        SelectSaveIdx = 0;
        PlayerStats = new PlayerStats();
        AutoCastSkillInstances = new Dictionary<int, AutoCastSkillEffectInstance>();
        CraftInfo = new CraftInfo();
        UsedSoulPoint = 0;
        // Starts with a null ticket and index -1, the same starting value given to PetShopInfo and
        // DevourEquipIndex below.
        MassarceModeInfo = new MassarceModeInfo(null,-1);
        ActivePanelSet = new HashSet<UIPanelType>();
        CurRepositoryIdx = 0;
        CurInventoryIdx = 0;
        PetShopInfo = new PetShopInfo(-1);
        AddedConditionStats = new HashSet<StatsConditionType>();
        // Three entries, each null until filled.
        EquippedPetStats = new UnitStats[3];
        GemsEffectDict = new Dictionary<int, Dictionary<int, StatsModifier>>();
        PetProperty = new HashSet<PetProperty>();
        IsInputString = false;
        DPSStatisticsManager = new DPSStatisticsManager();
        IsRightClickCraft = false;
        CloakInfo = new CloakInfo
        {
            DevourEquipIndex = -1,
        };
    }
}
