/*
 * Base item for gear: a type, a primary stat, prefix and suffix stat lists, quality, tier and an
 * optional skill. Copy turns one equipment into a duplicate of another with new lists and new
 * StatsEntry objects. The interface getters hand out the live lists and fields, so callers edit
 * the equipment itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DamageNumbersPro;

// 装备
[Serializable]
public class Equipment : Item, IHasQuality, IHasTier, IHasPrefix, IHasSuffix
{
    /// <summary>
    /// Subclasses that rely on this get non-null stat lists and a primary entry before filling in
    /// their own values.
    /// </summary>
    public Equipment()
    {
        this.ItemID        = -1;
        this.EquipmentType = global::EquipmentType.EquipmentTypeMax;
        this.PrimaryStats  = new StatsEntry();
        this.PrefixStats   = new List<StatsEntry>();
        this.SuffixStats   = new List<StatsEntry>();
    }
    public void Copy(Equipment other)
	{
		this.ItemID        = other.ItemID;
		this.ItemName      = other.ItemName;
		this.Price         = other.Price;
		this.IsChaos       = other.IsChaos;
        this.IsLocked = other.IsLocked;
		this.EquipmentType = other.EquipmentType;
		this.PrefixStats   = new List<StatsEntry>();
		for (int i = 0; i < other.PrefixStats.Count; i++)
		{
			this.PrefixStats.Add(new StatsEntry(other.PrefixStats[i]));
		}
		this.SuffixStats   = new List<StatsEntry>();
		for (int i = 0; i < other.SuffixStats.Count; i++)
		{
			this.SuffixStats.Add(new StatsEntry(other.SuffixStats[i]));
		}
        this.SetQuality(other.Quality);
		// PrimaryStats, ChaosStats and EquipmentSkill are replaced only when the source has them,
		// so a null on the source leaves the target's current value.
		if (other.PrimaryStats != null)
		{
			this.PrimaryStats = new StatsEntry(other.PrimaryStats);
		}
        if(other.ChaosStats != null)
		{
			this.ChaosStats = new StatsEntry(other.ChaosStats);
		}
		if (other.EquipmentSkill != null)
		{
			this.EquipmentSkill = new SkillInstance(other.EquipmentSkill);
			// The copied skill keeps no support gems.
			this.EquipmentSkill.SupportGems.Clear();
		}
        this.SetTier(other.GetTier());
    }

    #region IHasPrefix

    public List<StatsEntry> GetPrefixStatsEntries()
    {
        return this.PrefixStats;
    }
    #endregion

    #region IHasQuality 和 接口 IHasTier

    public QualityType GetQuality()
    {
        return this.Quality;
    }
    #endregion

    #region IHasSuffix

    public List<StatsEntry> GetSuffixStatsEntries()
    {
        return this.SuffixStats;
    }
    #endregion
    #region IHasTier
    public int GetTier()
    {
        return this._Tier;
    }
    #endregion
    #region 接口 IHasQuality
    public void SetQuality(QualityType quality)
    {
        this.Quality = quality;
    }
    #endregion
    #region 接口 IHasTier
    public void SetTier(int tier)
    {
        this._Tier = tier;
    }
    #endregion

    public EquipmentType EquipmentType;
    public StatsEntry PrimaryStats;
    public List<StatsEntry> PrefixStats;
    public List<StatsEntry> SuffixStats;
    public QualityType Quality;
    public SkillInstance EquipmentSkill;
    /// <summary>
    /// Tier is private and is read or written only through GetTier and SetTier.
    /// </summary>
    private int _Tier;
}
