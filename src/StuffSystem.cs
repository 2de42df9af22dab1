/*
 * Concrete items. Potion is equipment whose charge and recovery values come from ModifiableInt
 * stats built from a config and tier, then adjusted by the modifiers in its primary and prefix
 * stat entries. SkillStone wraps a SkillInstance at a given level, and SupportGem carries a gem
 * level. Potion modifiers are applied and removed in pairs, which ModifyStats does around swapping
 * its entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Potion : Equipment
{
    public Dictionary<StatsType, ModifiableInt> StatsDict = new Dictionary<StatsType, ModifiableInt>();
    public int CurrentCharge;
    public int MaxCharge { get { return StatsDict[StatsType.MaxCharge_TenTimes].ModifiedValue; } }

    private int _BaseConsumeThreshold;
    /// <summary>
    /// The stat starts at 0 and is subtracted, so modifiers on it lower the threshold below the
    /// config base.
    /// </summary>
    public int ConsumeThreshold { get { return _BaseConsumeThreshold - StatsDict[StatsType.ConsumeThreshold_TenTimes].ModifiedValue; } }
    public int ChargeRecovery { get { return StatsDict[StatsType.ChargeRecovery_Percent].ModifiedValue; } }

    private float _ResourceRecovery;
    /// <summary>
    /// The percent stat starts at 100, which leaves base recovery unchanged until modifiers alter
    /// it. The product is formed in float before rounding.
    /// </summary>
    public int ResourceRecovery { get { return Mathf.RoundToInt(_ResourceRecovery * StatsDict[StatsType.ResourceRecovery_Percent].ModifiedValue / 100); } }

    public Potion(PotionConfigSO potionConfigSO, int Tier)
    {
        ItemID = potionConfigSO.ItemID;
        ItemName = potionConfigSO.ItemName;
        EquipmentType = potionConfigSO.EquipmentType;
        PrimaryStats = new StatsEntry();
        PrefixStats = new List<StatsEntry>();
        // PrefixStats was just created empty, so a newly built potion is always Normal quality.
        SetQuailty();
        SetTier(Tier);

        // Base max charge grows with tier. For example, MaxCharge 30 and ConsumeThreshold 10 at
        // tier 2 give 50.
        StatsDict[StatsType.MaxCharge_TenTimes] = new ModifiableInt(potionConfigSO.MaxCharge + potionConfigSO.ConsumeThreshold * Tier);
        StatsDict[StatsType.ConsumeThreshold_TenTimes] = new ModifiableInt(0);
        _BaseConsumeThreshold = potionConfigSO.ConsumeThreshold;
        StatsDict[StatsType.ChargeRecovery_Percent] = new ModifiableInt(100);
        StatsDict[StatsType.ResourceRecovery_Percent] = new ModifiableInt(100);
        // For example, BaseAdded 5, BaseMuitiplier 2 and BasePowed 3 at tier 2 give 5 + 2 × 9 =
        // 23.
        _ResourceRecovery = potionConfigSO.BaseAdded + potionConfigSO.BaseMuitiplier * Mathf.Pow(potionConfigSO.BasePowed, Tier);
        ApplyEffect();
        // Set after ApplyEffect so the potion starts full at its modified maximum.
        CurrentCharge = StatsDict[StatsType.MaxCharge_TenTimes].ModifiedValue;
    }

    /// <summary>
    /// Only modifiers whose AttributeType has an entry in StatsDict are attached. Others are
    /// ignored.
    /// </summary>
    public void ApplyEffect()
    {
        for (int i = 0; i < PrimaryStats.StatsModifiers.Count; i++)
            if (StatsDict.TryGetValue(PrimaryStats.StatsModifiers[i].AttributeType, out ModifiableInt primaryStat))
                primaryStat?.AddModifier(PrimaryStats.StatsModifiers[i]);
        for (int i = 0; i < PrefixStats.Count; i++)
            for (int j = 0; j < PrefixStats[i].StatsModifiers.Count; j++)
                if (StatsDict.TryGetValue(PrefixStats[i].StatsModifiers[j].AttributeType, out ModifiableInt prefixStat))
                    prefixStat?.AddModifier(PrefixStats[i].StatsModifiers[j]);

    }

    public void RemoveEffect()
    {
        for (int i = 0; i < PrimaryStats.StatsModifiers.Count; i++)
            if (StatsDict.TryGetValue(PrimaryStats.StatsModifiers[i].AttributeType, out ModifiableInt primaryStat))
                primaryStat?.RemoveModifier(PrimaryStats.StatsModifiers[i]);
        for (int i = 0; i < PrefixStats.Count; i++)
            for (int j = 0; j < PrefixStats[i].StatsModifiers.Count; j++)
                if (StatsDict.TryGetValue(PrefixStats[i].StatsModifiers[j].AttributeType, out ModifiableInt prefixStat))
                    prefixStat?.RemoveModifier(PrefixStats[i].StatsModifiers[j]);
    }

    public void ModifyStats(StatsEntry primaryStats, List<StatsEntry> prefixStats)
    {
        // Old modifiers are detached before the entries are swapped. Otherwise they would stay on
        // the stats with no way to remove them.
        RemoveEffect();
        PrimaryStats = primaryStats;
        PrefixStats = prefixStats;
        ApplyEffect();
    }

    private void SetQuailty()
    {
        if (PrefixStats.Count == 0)
        {
            Quality = QualityType.Normal;
            return;

        }
        else
        {
            Quality = QualityType.Rare;
            return;
        }
    }
}

[Serializable]
public class SkillStone : Item
{
    public int SkillStoneLevel;
    public SkillInstance skill;

    public SkillStone(ItemConfigSO itemConfig, int skillLevel)
    {
        ItemID = itemConfig.ItemID;
        ItemName = itemConfig.ItemName;
        // Only the ItemDB.SkillStone id yields an active skill. Every other id gives a soul skill.
        SkillType skillType = itemConfig.ItemID == ItemDB.SkillStone ?
            SkillType.ActiveSkill : SkillType.SoulSkill;

        skill = new SkillInstance
            (-1,
            skillLevel,
            skillType,
            false
            );

        SkillStoneLevel = 0;
        Price = 1;
    }
}

[Serializable]
public class SupportGem : Item
{
    public int SupportGemID;
    public int GemLevel;


    public SupportGem(int gemLevel)
    {
        ItemID = ItemDB.SupportGem;
        ItemName = "SupportGem";
        SupportGemID = -1;
        GemLevel = gemLevel;
        Price = 1;
    }
}
