/*
 * Lays out the serialized save. GameSaveData is account-wide and holds settings, shared
 * inventories, currencies, unlocks and fifty hero slots, while HeroSaveData holds each hero's
 * inventories, skills, talents, quests and progress. The constructors build a full default state,
 * giving each inventory a fixed capacity and type and seeding per-type dictionaries for every enum
 * value in range. EquipTransmogInfo is a value type with field-wise equality, so it can sit in
 * HashSets of unlocked appearances and in the per-slot dictionary of equipped ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[System.Serializable]
public struct GameSettings {
	public GameSettings(int musicVolume, int sfxVolume, bool isCameraShakeDisabled, int selectedLocale, bool isHideHealNum,
		bool isHideNorAtkNum, bool isHideCritNum)
	{
		MusicVolume = musicVolume;
		SfxVolume   = sfxVolume;
		IsCameraShakeDisabled = isCameraShakeDisabled;
		SelectedLocale = selectedLocale;
		IsHideHealNum = isHideHealNum;
		IsHideNorAtkNum = isHideNorAtkNum;
		IsHideCritNum = isHideCritNum;
		// Only the first seven values come from the parameters. Number format, VFX blocking, tier
		// hiding and the stats tip always start at fixed defaults.
		SuperNumberShowType = SuperNumberShowType.English;
		IsBlockVFX  = false;
		IsHideTier = false;
		ShowNiceStatsTip = false;
	}
	public int MusicVolume;
	public int SfxVolume;
	public bool IsCameraShakeDisabled;
	public int SelectedLocale;
	public bool IsHideHealNum;
	public bool IsHideNorAtkNum;
	public bool IsHideCritNum;
	public SuperNumberShowType SuperNumberShowType;
	public bool IsBlockVFX;
	public bool IsHideTier;
	public bool ShowNiceStatsTip;
}

[System.Serializable]
public struct PetExpeditionReward {
	public Item Item;
	public int Amount;

	public PetExpeditionReward(Item item, int amount) {
		Item   = item;
		Amount = amount;
	}
}
// <summary>
// 存档数据
// </summary>
[System.Serializable]
public class GameSaveData {
	// 游戏设置
	public GameSettings Settings;
	// 版本号
	public string version;
	// HeroSaveData 50 个，允许存档 50 个角色
	public HeroSaveData[] HeroSaveDatas;
	// 角色共享仓库
	public Inventory Chest;
	// 宠物探险库存
	public Inventory PetExpeditionInventory;
	// 宠物探险奖励
	public List<PetExpeditionReward> PetExpeditionRewards;
	// 解锁信息
	public GameUnlockInfo GameUnlockInfo;
	// 解锁的传奇装备 ItemTypeID
	public Dictionary<EquipmentType, List<int>> UnlockedLegengGuideItemTypeIdsDict;
	// 任务是否已完成
	public bool MissionCompleted;
	// 是否已使用过教程
	public bool[] IsTutorialUsed;
	// 指引进度
	[OptionalField] public GuidanceProgress Guidance;
	// 共享货币
	public Dictionary<SharedCurrencyType, int> SharedCurrencyDict;
	// 恒星图
	public StarMapTree StarMap;
	// 上次保存时间 
	public DateTime LastSaveTime;
	// 宠物探险库存栏数
	public int UnlockedPetExpeditionSlotAmount;
	// 离线分钟数
	public int OfflineMinutes;
	// 宠物探险是否激活再返回
	[OptionalField] public bool IsPetExpeditionActive;
	// 宠物探险上次奖励获取时间戳
	[OptionalField] public DateTime PetExpeditionLastRewardTime;
	// 石头仓库
	public Inventory StoneRepository;
	/// <summary>
	/// GemRepository is not created in the constructor, so it starts null on a new save.
	/// </summary>
	[OptionalField] public Inventory GemRepository;
	// 已解锁的外观
	public Dictionary<EquipmentType, HashSet<EquipTransmogInfo>> UnlockedTransmogDict;
	public GameSaveData() {
		version                   = Application.version;
		// New saves start with music at 30, effects at 100, camera shake on, locale index 0 and
		// all damage number types shown.
		Settings                  = new GameSettings(30, 100, false, 0, false, false, false);
		// The fifty hero entries start null.
		HeroSaveDatas             = new HeroSaveData[50];
		// The shared chest is a 640-slot repository.
		Chest                     = new Inventory(640, InventoryType.Repository); //1页编号0 => 0   3页编号2 => 640
		PetExpeditionInventory    = new Inventory(5, InventoryType.PetExpedition); // 宠物探险库存
		PetExpeditionRewards = new List<PetExpeditionReward>();
		GameUnlockInfo                   = new GameUnlockInfo();
		UnlockedLegengGuideItemTypeIdsDict   = new();
		// The cast loop covers every EquipmentType value from 0 through Ring, so it assumes those
		// values are contiguous. Each type starts with an empty list.
		for (int i = 0; i <= (int)EquipmentType.Ring; i++)
		{
			UnlockedLegengGuideItemTypeIdsDict[(EquipmentType)i] = new List<int>();
		}
		IsTutorialUsed            = new bool[14];
		// Only Gold is seeded; other currencies are added at 0 the first time GetSharedCurrency
		// reads them.
		SharedCurrencyDict        = new Dictionary<SharedCurrencyType, int> {{SharedCurrencyType.Gold, 0}};
		StarMap                   = new StarMapTree(0);
		MissionCompleted          = false;
		// Offline minutes start at 0 and the pet expedition starts inactive, with its reward time
		// at DateTime.MinValue.
		OfflineMinutes            = 0;
		IsPetExpeditionActive     = false;
		PetExpeditionLastRewardTime = new DateTime();
		StoneRepository           = new Inventory(24, InventoryType.StoneRepository); //石头仓库
		UnlockedTransmogDict      = new Dictionary<EquipmentType, HashSet<EquipTransmogInfo>>();
		// Each equipment type from Weapon_None through Ring gets a set holding an entry with
		// ItemID -1. Types after Offhand_Quiver also get one with ItemID -2.
		for (int i = (int)EquipmentType.Weapon_None; i <= (int)EquipmentType.Ring; i++)
		{
			UnlockedTransmogDict[(EquipmentType)i] = new HashSet<EquipTransmogInfo>(){new EquipTransmogInfo(){ItemID = -1, IsEnhance = false}};
			if (i > (int)EquipmentType.Offhand_Quiver)
			{
				UnlockedTransmogDict[(EquipmentType)i].Add(new EquipTransmogInfo(){ItemID = -2, IsEnhance = false});
			}
		}
	}

	/// <summary>
	/// Reading a missing currency inserts it at 0, so the call never throws for an unknown key but
	/// does change the dictionary.
	/// </summary>
	public int GetSharedCurrency(SharedCurrencyType type)
	{
		if (!SharedCurrencyDict.ContainsKey(type))
		{
			SharedCurrencyDict.Add(type, 0);
		}
		return SharedCurrencyDict[type];
	}
}

[System.Serializable]
public struct EquipTransmogInfo
{
	public int ItemID;
	public bool IsEnhance;
	/// <summary>
	/// Two values are equal when both ItemID and IsEnhance match, which HashSet relies on together
	/// with GetHashCode.
	/// </summary>
	public override bool Equals(object obj)
	{
		if(obj is EquipTransmogInfo)
		{
			return ItemID == ((EquipTransmogInfo)obj).ItemID && IsEnhance == ((EquipTransmogInfo)obj).IsEnhance;
		}
		return false;
	}
	/// <summary>
	/// XOR with 0 or 1 flips only the lowest bit of the ItemID hash. ItemID 4 enhanced gives 5, the
	/// same as ItemID 5 unenhanced, and Equals still tells them apart.
	/// </summary>
	public override int GetHashCode()
	{
		int flagValue = IsEnhance ? 1 : 0;
		return ItemID.GetHashCode() ^ flagValue.GetHashCode();
	}
}

/* 角色存档数据 */
[System.Serializable]
public class HeroSaveData {
	// 培育点
	public int AcquiredSoulPoints;
	// 属性
	public PlayerSpec Career;
	// 天赋树
	public TalentTree TalentTree;
	// 额外天赋点
	public int ExtraTalentPoints;
	public Dictionary<int, BossDiffGrad> BossMaxLevel;
	// 冒险模式数据
	public AdventrueModeSaveInfo AdventrueModeSaveInfo;
	/* 装备库存  装备库存格子有13个，其中序号为0~10装备格子对应EquipmentSlotType类型分别是:Helm、Gloves、Armor、Boots、Ring、Amulet、Mask */
	public Inventory EquippedInventory;
	// 背包库存
	public Inventory Inventory;
	public Inventory PetShopEggs;
	public Inventory MergedEgg;
	// 选择的技能
	public int[] SkillCastSequence;
	// 主手技能
	public SkillInstance BaseMainHandSkill;
	// 基础点击技能
	public SkillInstance BaseClickSkill;
	// 技能格子库存
	public Inventory SkillInventory;
	public CareerTalentTree LevelOneCareerTalentTree;
	// 已经激活的灵魂技能
	public List<SkillInstance> ActiveSoulSkills;
	// 等级
	public Level HeroLevel;
	// 药水库存
	public Inventory PotionInventory;
	// 自动拾取光环的选项
	public IdleOptionInfo IdleOptionInfo;
	// 选择的难度等级
	public Difficulty SelectedDifficulty;
	// 商店里出售的物品库存
	public Inventory ShopItems;
	/// <summary>
	/// Marked OptionalField so serialized data lacking the list can still load; new heroes get an
	/// empty list.
	/// </summary>
	[OptionalField] public List<BuybackEntry> BuybackItems;
	// 可接的任务
	public Quest[] AvailableQuests;
	// 当前执行的任务
	public Mission CurrentMission;
	// 已解锁的英雄挑战玩法
	public bool[] UnlockedChallengeTypes;
	// 已解锁的功能
	public bool[] UnlockedFunctionTypes;
	// 地狱深渊解锁的最大层数
	public int UnlockedAbyssFloor;
	// 地狱深渊想要进入的层数
	public int SelectedAbyssFloor;
	// 已解锁的难度等级
	public bool[] UnlockedDifficultyLevels;
	// 已解锁的秘境层数
	public int UnlockedMaxSecretRealmLevel;
	// 二次转职天赋树
	public CareerTalentTree LevelTwoCareerTalentTree;
	// 宠物出战库存
	public Inventory PetDeployInventory;
	public int[] DeployPositions;
	// 追踪哪些任务
	public Quest[] TrackQuests;
	// 预设天赋
	public List<PresetTalent> PresetTalents;
	// 当前使用的预设天赋索引
	public int SelectPresetTreeIndex;
	// 玩家昵称
	public string PlayerName;
	// 是否是赛季进度
	public bool IsSeason;
	// 玩家形象
	public Dictionary<PlayerPartType, int> PlayerPartDict;
	// 每赛季多解锁一个背包
	public int UnlockedExtraInventoryCount;
	// 已解锁的恶魔深渊层数
	public int UnlockedDemonAbyssFloor;
	// 选择打那一层的恶魔深渊
	public int SelectedDemonAbyssFloor;
	// 已装备的外观
	public Dictionary<EquipmentSlotType, EquipTransmogInfo> EquipTransmogDict;

	/* 构造函数 */
	public HeroSaveData(PlayerSpec career, string playerName, bool isSeason, Dictionary<PlayerPartType, int> playerPartDict) {
		this.Career          = career;
		this.EquippedInventory    = new Inventory(13, InventoryType.Equipment); //得到角色背包装备
		this.Inventory            = new Inventory(250, InventoryType.Inventory);
		// Six cast entries match the six ordinary skill slots of SkillInventory, and all start at
		// -1.
		this.SkillCastSequence    = new int[6] {-1, -1, -1, -1, -1, -1};
		this.SkillInventory       = new Inventory(10, InventoryType.SkillEquip); // 10 个技能格子。6个普通技能格子和4个灵魂技格子
		this.BaseMainHandSkill    = new SkillInstance(SkillDB.BaseAttack, 1, SkillType.NormalAttack, false);
		this.BaseClickSkill       = new SkillInstance(SkillDB.ClickAttack, 1, SkillType.ClickAttack, false);
		this.BaseMainHandSkill.SetSupportGemInventoryIdx(true);
		this.LevelOneCareerTalentTree = new CareerTalentTree(0);
		this.ActiveSoulSkills     = new List<SkillInstance>();
		// HeroLevel is built around a PlayerExpFormula.
		this.HeroLevel            = new Level(new PlayerExpFormula()); //角色等级实例化
		this.PotionInventory      = new Inventory(2, InventoryType.Potion); //药水背包，红蓝药
		this.PetDeployInventory = new Inventory(3, InventoryType.PetBattle); //宠物装备背包，三格
		this.DeployPositions  = new[] {-1, -1, -1, 4};
		this.TrackQuests = new Quest[3];
		// Idle options start with no item operation, no filter rules, filters not applied, and
		// both HP and MP thresholds at 30.
		this.IdleOptionInfo = new IdleOptionInfo {
			ItemOperationType = ItemOperationType.None, //物品拾取效果为无
			FilterRules = new List<FilterRule>(), //过滤规则为无，根据名称、材料、形象，增加和移除库存时调用
			ShowAdvancedFilter = false, //是否显示过滤界面
			ItemFilterRules = new List<ItemFilterRule>(), //物品操作规则（卖出、分解、合成石头、使用）
			StoneLevelFilters = new int[3],
			StoneTypeFilters = new bool[3],
			MaterialFilters = new bool[12],
			ApplyFilterRules = false, // 是否应用过滤规则。
			HPUseThrehold = 30,
			MPUseThrehold = 30
		};
		// Stone level filters start at 0, while every stone type and material filter starts true.
		Array.Fill(this.IdleOptionInfo.StoneLevelFilters, 0);
		Array.Fill(this.IdleOptionInfo.StoneTypeFilters, true);
		Array.Fill(this.IdleOptionInfo.MaterialFilters, true);
		this.SelectedDifficulty   = Difficulty.Easy; // 默认难度
		this.ShopItems            = new Inventory(21, InventoryType.Shop); // 商店物品背包
		this.BuybackItems         = new List<BuybackEntry>(); // 回购物品
		this.AvailableQuests      = new Quest[3]; // 可接任务
		this.UnlockedChallengeTypes = new bool[7];
		// Only challenge type 0 is unlocked at first.
		this.UnlockedChallengeTypes[0] =  true; // 默认开启
		this.UnlockedFunctionTypes    = new bool[9];
		// Of the nine function flags, only index 8 starts unlocked.
		this.UnlockedFunctionTypes[8] = true; // 默认开启
		// Unlocked and selected abyss floors both start at 1, as do the demon abyss floors set
		// further down.
		this.UnlockedAbyssFloor   = 1;
		this.SelectedAbyssFloor   = 1;
		// The first two of five difficulty levels start unlocked, with Easy selected.
		this.UnlockedDifficultyLevels = new bool[5] {true, true, false, false, false};
		this.LevelTwoCareerTalentTree = new CareerTalentTree(0);
		this.BossMaxLevel = new Dictionary<int, BossDiffGrad>();
		this.AdventrueModeSaveInfo = new AdventrueModeSaveInfo()
		{
			AdventureMonsterAmount = AdventureMonsterAmountType.Few,
			WaveInterval = 10f,
			IsSpawnImmediate = false,
			AdventureMonsterLevel = AdventureMonsterLevelType.Normal,
		};
		ExtraTalentPoints = 0;
		this.PresetTalents = new List<PresetTalent>()
		{
			new PresetTalent
			{
				// The default preset's name is resolved once in the current locale and stored as a
				// plain string.
				TreeName = new UnityEngine.Localization.LocalizedString("GameInfoTable", "UnknownTree").GetLocalizedString(),
				TalentTree = new TalentTree(career)
			},
		};
		this.SelectPresetTreeIndex = 0;
		// The pet shop offers three egg slots, and the merged egg inventory holds one.
		PetShopEggs = new Inventory(3, InventoryType.PetShop);
		MergedEgg = new Inventory(1, InventoryType.MergedEgg);
		this.PlayerName = playerName;
		this.IsSeason = isSeason;
		// The part dictionary is copied, so later changes to the caller's dictionary do not reach
		// the save.
		this.PlayerPartDict = new Dictionary<PlayerPartType, int>(playerPartDict);
		this.UnlockedExtraInventoryCount = 0;
		this.UnlockedDemonAbyssFloor = 1;
		this.SelectedDemonAbyssFloor = 1;
		this.EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>();
		// Every slot type below EquipmentSlotTypeMax gets an entry with ItemID -1, so each slot
		// has a key from the start.
		for (int i = 0; i < (int)EquipmentSlotType.EquipmentSlotTypeMax; i++)
		{
			this.EquipTransmogDict[(EquipmentSlotType)i] = new EquipTransmogInfo { ItemID = -1, IsEnhance = false };
		}
	}
}
