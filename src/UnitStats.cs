/*
 * Keeps a unit's stats as modifiable values in two dictionaries: MaxHP, MaxMP and MaxShield as
 * ModifiableSuperNum in ResourceDict, and everything else as ModifiableInt in StatsDict. A stat is
 * created on first access with a base of 0, so callers can read or modify any StatsType without
 * setup, and InitializeStats seeds the non-zero defaults. Apply and Remove use the same type-based
 * routing, so a modifier is removed from the same dictionary it was added to. SwapLifeAndShield
 * changes only how MaxHP and MaxShield are read, not where they are stored or modified.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnitStats
{
    /// <summary>
    /// The modifier methods route only MaxHP, MaxMP and MaxShield here, but GetResourceStat adds an
    /// entry for any type it is asked for.
    /// </summary>
    private Dictionary<StatsType, ModifiableSuperNum> ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();
    private Dictionary<StatsType, ModifiableInt> StatsDict = new Dictionary<StatsType, ModifiableInt>();
    /// <summary>
    /// When set, reads of MaxHP and MaxShield return each other's stored value. Writes and
    /// modifiers are not swapped.
    /// </summary>
    protected bool SwapLifeAndShield;

    #region NormalStats

    /// <summary>
    /// The getter goes through the swap and the floor of 1 in GetResourceStatsValue, while the
    /// setter writes the MaxHP base value directly. With SwapLifeAndShield on, a value written here
    /// is not what the getter reads back.
    /// </summary>
    public SuperNumber MaxHP { get => GetResourceStatsValue(StatsType.MaxHP); set => SetStatsValue(StatsType.MaxHP, value); }
    public SuperNumber MaxMP { get => GetResourceStatsValue(StatsType.MaxMP); set => SetStatsValue(StatsType.MaxMP, value); }
    /// <summary>
    /// Reads the modified value. The setter replaces only the base value, so applied modifiers stay
    /// in place.
    /// </summary>
    public int AttackPower { get => GetStatsValue(StatsType.AttackPower); set => SetStatsValue(StatsType.AttackPower, value); }
    public SuperNumber MaxShield { get => GetResourceStatsValue(StatsType.MaxShield); set => SetStatsValue(StatsType.MaxShield, value); }


    #endregion

    public UnitStats()
    {
        InitializeStats();
    }

    /// <summary>
    /// Builds a copy without calling InitializeStats, so defaults come only from the source. Each
    /// entry is wrapped in a new modifiable built from the source's, so the two instances never
    /// share dictionaries.
    /// </summary>
    public UnitStats(UnitStats unitStats)
    {
        SwapLifeAndShield = unitStats.SwapLifeAndShield;

        //Init Resources
        ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();
        if (unitStats.ResourceDict != null)
        {
            foreach (var kv in unitStats.ResourceDict)
            {
                ResourceDict.Add(kv.Key, new ModifiableSuperNum(kv.Value));
            }
        }
        else
        {
            // With no ResourceDict on the source, the three pools are rebuilt from the source's
            // StatsDict, and GetStat adds a zero entry to the source for any that is missing.
            ResourceDict.Add(StatsType.MaxHP, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxHP)));
            ResourceDict.Add(StatsType.MaxMP, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxMP)));
            ResourceDict.Add(StatsType.MaxShield, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxShield)));
        }


        //Init Stats
        StatsDict = new Dictionary<StatsType, ModifiableInt>();
        foreach (var kv in unitStats.StatsDict)
        {
            StatsDict.Add(kv.Key, new ModifiableInt(kv.Value));
        }
    }
    /// <summary>
    /// Seeds defaults first and then overwrites base values from the config, so a config field left
    /// at 0 replaces its default. For example, MagicDmg_Percent starts at 100 but ends at 0 if the
    /// config leaves it unset. Stats the config does not list, such as ProjectileSpeed_Percent,
    /// keep their defaults.
    /// </summary>
    public UnitStats(UnitStatsConfig config)
    {
        InitializeStats();
        GetResourceStat(StatsType.MaxHP).BaseValue = config.MaxHP;
        GetResourceStat(StatsType.MaxMP).BaseValue = config.MaxMP;
        GetResourceStat(StatsType.MaxShield).BaseValue = config.MaxShield;
        // The config's regen values are stored unscaled in the _TenTimes stats.
        GetStat(StatsType.HPRegenPerSec_TenTimes).BaseValue = config.HPRegenPerSec;
        GetStat(StatsType.MPRegenPerSec_TenTimes).BaseValue = config.MPRegenPerSec;
        GetStat(StatsType.AttackPower).BaseValue = config.AttackPower;
        GetStat(StatsType.MagicDmg_Percent).BaseValue = config.MagicDmg_Percent;
        GetStat(StatsType.Armor).BaseValue = config.Armor;
        GetStat(StatsType.DodgeValue).BaseValue = config.DodgeValue;
        GetStat(StatsType.BlockRate_Percent).BaseValue = config.BlockRate_Percent;
        GetStat(StatsType.PhysicalDmg_Percent).BaseValue = config.PhysicalDmg_Percent;
        GetStat(StatsType.StunResist_Percent).BaseValue = config.StunResist_Percent;
        GetStat(StatsType.ControlTimeReduction_Percent).BaseValue = config.ControlTimeReduction_Percent;
        GetStat(StatsType.BlockDmgReduction_Percent).BaseValue = config.BlockDmgReduction_Percent;
        GetStat(StatsType.AttackSpeed_Percent).BaseValue = config.AttackSpeed_Percent;
        GetStat(StatsType.CastSpeed_Percent).BaseValue = config.CastSpeed_Percent;
        GetStat(StatsType.Accuracy).BaseValue = config.Accuracy;
        GetStat(StatsType.CriticalRate_Percent).BaseValue = config.CriticalRate_Percent;
        GetStat(StatsType.CriticalDmg_Percent).BaseValue = config.CriticalDmg_Percent;
        // The source field is spelled TunderDmg_Percent in UnitStatsConfig.
        GetStat(StatsType.ThunderDmg_Percent).BaseValue = config.TunderDmg_Percent;
        GetStat(StatsType.ThunderRate_Percent).BaseValue = config.ThunderRate_Percent;
        GetStat(StatsType.ThunderResist_Percent).BaseValue = config.ThunderResist_Percent;
        GetStat(StatsType.ThunderDmgReduction_Percent).BaseValue = config.ThunderDmgReduction_Percent;
        GetStat(StatsType.FireDmg_Percent).BaseValue = config.FireDmg_Percent;
        GetStat(StatsType.FireRate_Percent).BaseValue = config.FireRate_Percent;
        GetStat(StatsType.FireResist_Percent).BaseValue = config.FireResist_Percent;
        GetStat(StatsType.FireDmgReduction_Percent).BaseValue = config.FireDmgReduction_Percent;
        GetStat(StatsType.IceDmg_Percent).BaseValue = config.IceDmg_Percent;
        GetStat(StatsType.IceRate_Percent).BaseValue = config.IceRate_Percent;
        GetStat(StatsType.IceResist_Percent).BaseValue = config.IceResist_Percent;
        GetStat(StatsType.IceDmgReduction_Percent).BaseValue = config.IceDmgReduction_Percent;
        GetStat(StatsType.DarkDmg_Percent).BaseValue = config.DarkDmg_Percent;
        GetStat(StatsType.DarkRate_Percent).BaseValue = config.DarkRate_Percent;  
        GetStat(StatsType.DarkResist_Percent).BaseValue = config.DarkResist_Percent;
        GetStat(StatsType.DarkDmgReduction_Percent).BaseValue = config.DarkDmgReduction_Percent;
        GetStat(StatsType.ChaosDmg_Percent).BaseValue = config.ChaosDmg_Percent;
        GetStat(StatsType.ChaosDmgReduction_Percent).BaseValue = config.ChaosDmgReduction_Percent;
        GetStat(StatsType.Thorns).BaseValue = config.Thorns;
}
    /// <summary>
    /// Sets base values for stats whose starting value is not 0: most percentage stats start at
    /// 100, the rate stats at 5 and CriticalDmg_Percent at 150. SetStat replaces whole entries, so
    /// running this after modifiers are applied would discard them.
    /// </summary>
    private void InitializeStats()
    {
        SetStat(StatsType.MagicDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PhysicalDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AttackSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.CastSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.CriticalRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.CriticalDmg_Percent, new ModifiableInt(150));
        SetStat(StatsType.ThunderRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.FireRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.IceRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.DarkRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.PoisonRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.ThunderDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.FireDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.IceDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.DarkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.ChaosDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BaseAtkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.CastAtkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BlockDmgReduction_Percent, new ModifiableInt(30));
        SetStat(StatsType.ChaosDmgMultOnShield_Percent, new ModifiableInt(200));
        SetStat(StatsType.DeflectionDmg_Percent, new ModifiableInt(35));
        SetStat(StatsType.ConsistentFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileRange_Percent, new ModifiableInt(100));
        SetStat(StatsType.RangeDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AreaEffectRange_Percent, new ModifiableInt(100));
        SetStat(StatsType.ExplodeDmg_Percent, new ModifiableInt(5));
        SetStat(StatsType.SplashDmg_Percent, new ModifiableInt(20));
        SetStat(StatsType.SweepDmg_Percent, new ModifiableInt(50));
        SetStat(StatsType.BounceDmg_Percent, new ModifiableInt(30));
        SetStat(StatsType.PenetrateDmg_Percent, new ModifiableInt(40));
        SetStat(StatsType.ClickDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.SummonDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.BuffLastTime_Percent, new ModifiableInt(100));
        SetStat(StatsType.ArmorBreakBuffDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.PotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.HpPotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.MpPotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ConsistentDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ManaCost_Percent, new ModifiableInt(100));
        SetStat(StatsType.MPRegenPerSec_TenTimes, new ModifiableInt(1));
        SetStat(StatsType.ProjectileDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.TerrainDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AllDamage_Percent, new ModifiableInt(100));
        SetStat(StatsType.ExtraIgniteDmg, new ModifiableInt(10));
        SetStat(StatsType.HpRegenEnhance_Percent, new ModifiableInt(100)); 
        SetStat(StatsType.MpRegenEnhance_Percent, new ModifiableInt(100));
        SetStat(StatsType.ShieldRegenEnhance_Percent, new ModifiableInt(100));
        SetStat(StatsType.TrinketCost_Percent, new ModifiableInt(100));
        SetStat(StatsType.SummonSoulPointsCost_Percent, new ModifiableInt(100));
    }

    /// <summary>
    /// Returns ModifiedValue. A type not seen before is first created with base 0 and stored in
    /// StatsDict.
    /// </summary>
    public int GetStatsValue(StatsType type)
    {
        return GetStat(type).ModifiedValue;
    }

    /// <summary>
    /// Maps the requested type through SwapLifeAndShield, reads the modified value, and floors
    /// MaxHP at 1. With the swap on, asking for MaxShield reads the stored MaxHP and asking for
    /// MaxHP reads MaxShield, and both still get the floor because one side of the check is MaxHP.
    /// Example: swap on, stored MaxShield 0, MaxHP requested, result 1.
    /// </summary>
    public SuperNumber GetResourceStatsValue(StatsType type)
    {
        var InternalType = type;
        if (SwapLifeAndShield)
        {
            if (type == StatsType.MaxHP)
            {
                InternalType = StatsType.MaxShield;
            }
            else if (type == StatsType.MaxShield)
            {
                InternalType = StatsType.MaxHP;
            }
        }
        var value  = GetResourceStat(InternalType).ModifiedValue;
        if ((type == StatsType.MaxHP || InternalType == StatsType.MaxHP) && value <= 0)
        {
            return 1;
        }
        return value;
    }

    /// <summary>
    /// The overloads pick the dictionary by argument type, whatever the StatsType: an int writes
    /// StatsDict and a SuperNumber writes ResourceDict.
    /// </summary>
    public void SetStatsValue(StatsType type, int value)
    {
        GetStat(type).BaseValue = value;
    }

    public void SetStatsValue(StatsType type, SuperNumber value)
    {
        GetResourceStat(type).BaseValue = value;
    }

    /// <summary>
    /// Creates missing stats with base 0 so reads never fail, which means a plain read can also add
    /// an entry to StatsDict.
    /// </summary>
    public ModifiableInt GetStat(StatsType type)
    {
        if (!StatsDict.ContainsKey(type))
        {
            StatsDict[type] = new ModifiableInt(0);
            return StatsDict[type];
        }
        return StatsDict[type];
    }

    public ModifiableSuperNum GetResourceStat(StatsType type)
    {
        if(ResourceDict == null)
        {
            ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();
            // Rebuilds the dictionary, copying every resource type and the requested type found in
            // StatsDict.
            foreach (var resourceType in new[] { StatsType.MaxHP, StatsType.MaxMP, StatsType.MaxShield, type })
            {
                if (StatsDict.ContainsKey(resourceType) && !ResourceDict.ContainsKey(resourceType))
                {
                    ResourceDict.Add(resourceType, new ModifiableSuperNum(StatsDict[resourceType]));
                }
            }
        }

        // Whether the dictionary was just created or was rebuilt without a StatsDict value for
        // this type, the pool starts at 0.
        if (!ResourceDict.ContainsKey(type))
        {
            ResourceDict[type] = new ModifiableSuperNum(0);
            return ResourceDict[type];
        }
        return ResourceDict[type];
    }

    /// <summary>
    /// Replaces the whole entry, dropping any modifiers the old instance held.
    /// </summary>
    public void SetStat(StatsType type, ModifiableInt modifiable)
    {
        StatsDict[type] = modifiable;
    }

    /// <summary>
    /// Null modifiers are ignored. The three pool types go to ResourceDict by their stored,
    /// unswapped type, and every other type goes to StatsDict.
    /// </summary>
    public void ApplyStatsModifier(StatsModifier statsModifier)
    {
        if (statsModifier == null)
        {
            return;
        }

        if (statsModifier.AttributeType == StatsType.MaxHP || statsModifier.AttributeType == StatsType.MaxMP || statsModifier.AttributeType == StatsType.MaxShield)
        {
            GetResourceStat(statsModifier.AttributeType).AddModifier(statsModifier);
        }
        else
        {
            GetStat(statsModifier.AttributeType).AddModifier(statsModifier);
        }
    }

    /// <summary>
    /// Uses the same routing as ApplyStatsModifier, so removal looks in the dictionary the modifier
    /// was added to.
    /// </summary>
    public void RemoveStatsModifier(StatsModifier statsModifier)
    {
        if (statsModifier == null)
        {
            return;
        }
        if (statsModifier.AttributeType == StatsType.MaxHP || statsModifier.AttributeType == StatsType.MaxMP|| statsModifier.AttributeType == StatsType.MaxShield)
        {
            GetResourceStat(statsModifier.AttributeType).RemoveModifier(statsModifier);
        }
        else
        {
            GetStat(statsModifier.AttributeType).RemoveModifier(statsModifier);
        }
    }

    /// <summary>
    /// Applies the entry's modifiers in list order. An entry whose StatsID is -1 is skipped
    /// entirely.
    /// </summary>
    public void ApplyEffect(StatsEntry effect)
    {
        if (effect == null || effect.StatsID == -1)
        {
            return;
        }
        for (int i = 0; i < effect.StatsModifiers.Count; i++)
        {
            ApplyStatsModifier(effect.StatsModifiers[i]);
        }
    }

    /// <summary>
    /// Uses the same -1 skip as ApplyEffect, so an entry skipped on apply is also skipped on
    /// remove.
    /// </summary>
    public void RemoveEffect(StatsEntry effect)
    {
        if (effect == null || effect.StatsID == -1)
        {
            return;
        }
        for (int i = 0; i < effect.StatsModifiers.Count; i++)
        {
            RemoveStatsModifier(effect.StatsModifiers[i]);
        }
    }
    
}

/// <summary>
/// A serializable set of base values read by the UnitStats(UnitStatsConfig) constructor, where each
/// field feeds one stat. Every field defaults to 0.
/// </summary>
[Serializable]
public class UnitStatsConfig
{
    public int MaxHP;
    public int MaxMP;
    public int MaxShield;
    public int HPRegenPerSec;
    public int MPRegenPerSec;
    public int AttackPower;
    public int MagicDmg_Percent;
    public int Armor;
    public int DodgeValue;
    public int BlockRate_Percent;
    public int PhysicalDmg_Percent;
    public int StunResist_Percent;
    public int ControlTimeReduction_Percent;
    public int BlockDmgReduction_Percent;
    public int AttackSpeed_Percent;
    public int CastSpeed_Percent;
    public int Accuracy;
    public int CriticalRate_Percent;
    public int CriticalDmg_Percent;
    public int TunderDmg_Percent;
    public int ThunderRate_Percent;
    public int ThunderResist_Percent;
    public int ThunderDmgReduction_Percent;
    public int FireDmg_Percent;
    public int FireRate_Percent;
    public int FireResist_Percent;
    public int FireDmgReduction_Percent;
    public int IceDmg_Percent;
    public int IceRate_Percent;
    public int IceResist_Percent;
    public int IceDmgReduction_Percent;
    public int DarkDmg_Percent;
    public int DarkRate_Percent;
    public int DarkResist_Percent;
    public int DarkDmgReduction_Percent;
    public int ChaosDmg_Percent;
    public int ChaosDmgReduction_Percent;
    public int Thorns;

    public UnitStatsConfig()
    {
    }
}
