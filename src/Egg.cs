/*
 * Holds a pet egg: its rolled stats, pet properties, hatch progress and quality, plus merge
 * records and an optional merged passive buff. The quality, prefix and suffix interface methods
 * return the egg's own field and lists, so changes made through them alter the egg.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class Egg : Item, IHasQuality, IHasPrefix, IHasSuffix
{
	public List<StatsEntry> EggPrefixStats;
    public List<StatsEntry> EggSuffixStats;
    // 宠物携带的所有属性词条，从小到大排列，不考虑 Exp 属性
    // 属性值是 EggStatsBonusPercentage.Min ~ EggStatsBonusPercentage.Max 的小数，表示宠物战力百分比
    // 宠物的战力等级为最低属性的等级 Min(PetStats.GetLevel())
    public PetProperty[] PetProperties;
    public int[] PetStatsGrowthLevels;
    // 孵化所需时间，为 50 ~ 99
    public int HatchThreshold;
    // 当前孵化阈值
    public int CurrentHatch;
    // 宠物蛋品质
    public QualityType EggQuality;
    // 广义融合记录：按主宠/辅助宠/坐骑顺序保存融合来源宠物ID。
    [OptionalField] public int[] MergedParentPetIds;
    // 三素材融合单宠蛋时，保存辅助宠与坐骑各自对应的素材位置。
    [OptionalField] public PetMergeMaterialSelection[] MergeMaterialSelections;
    // 融合出的蛋会额外携带一个随机被动状态，孵化后叠加到宠物身上。
    [OptionalField] public bool HasMergedPassiveBuff;
    /// <summary>
    /// Like the merge fields above, this is marked OptionalField so serialized data lacking it can
    /// still be read.
    /// </summary>
    [OptionalField] public int MergedPassiveBuffID;

	/// <summary>
	/// 构造函数
	/// </summary>
	public Egg(ItemConfigSO itemConfig)
    {
        this.ItemID     = itemConfig.ItemID;
        this.ItemName   = itemConfig.ItemName;
        this.Price      = 1;
        // Random.Range with ints excludes the upper bound.
        this.HatchThreshold = UnityEngine.Random.Range(50, 100);
        this.CurrentHatch  = 0;
        // Six growth levels start at 0.
        this.PetStatsGrowthLevels = new int[6];
        this.EggQuality = QualityType.Normal;
        this.EggPrefixStats = new List<StatsEntry>();
        this.EggSuffixStats = new List<StatsEntry>();
        // Merge records start empty rather than null for eggs not made by merging.
        this.MergedParentPetIds = Array.Empty<int>();
        this.MergeMaterialSelections = Array.Empty<PetMergeMaterialSelection>();
        this.HasMergedPassiveBuff = false;
        // Starts at -1 alongside a false HasMergedPassiveBuff.
        this.MergedPassiveBuffID = -1;
	}

    #region IHasQuality

    public QualityType GetQuality()
    {
        return this.EggQuality;
    }

    public void SetQuality(QualityType quality)
    {
        this.EggQuality = quality;
    }

    #endregion

    #region IHasPrefix

    public List<StatsEntry> GetPrefixStatsEntries()
    {
        return this.EggPrefixStats;
    }

    #endregion

    #region IHasSuffix

    public List<StatsEntry> GetSuffixStatsEntries()
    {
        return this.EggSuffixStats;
    }

    #endregion
}
