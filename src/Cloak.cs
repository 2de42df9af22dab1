/*
 * Models a cloak that grows through experience. AddExp stores a scaled share of incoming
 * experience, capped by challenge mode, and Upgrade spends RequiredExp for the current level,
 * raises Level up to 7 and advances ItemID and quality at levels 3, 6 and 7. AddNewStats moves one
 * rolled entry from StatsToSelect into the two prefix slots, then the three suffix slots. From
 * level 6, DevourEquipment fills suffix slots past the third.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Cloak : Equipment
{
    public Cloak(EquipmentConfigSO equipmentConfig)
    {
        this.Exp = 0;
        this.Level = 1;
        this.ItemID = equipmentConfig.ItemID;
        this.ItemName = equipmentConfig.ItemName;
        this.EquipmentType = equipmentConfig.EquipmentType;
        this.SetQuality(QualityType.Normal);
        this.StatsToSelect = new List<StatsEntry>();
    }

    /// <summary>
    /// Keeps a fifth of the input, rounded, and clamps Exp to the total needed to reach the mode's
    /// level cap from the current level. For example, 1000 in Adventure at level 1 adds 200, capped
    /// at 500000 + 1500000 = 2000000.
    /// </summary>
    public void AddExp(int addedExp, ChallengeType challengeType)
    {
        if (addedExp <= 0)
        {
            return;
        }
        //总经验
        int totalEXP = 0;
        //数值微调
        addedExp = Mathf.RoundToInt(addedExp * 0.2f);
        //恶魔深渊
        if (challengeType == ChallengeType.DemonicAbyss)
        {
            // Demonic Abyss caps experience at the sum still needed to reach level 8, plus
            // 800000000 of overflow. From level 1 that is 163000000 + 800000000 = 963000000, which
            // fits in an int.
            for (int i = this.Level; i < 8; i++)
            {
                totalEXP += RequiredExp[i - 1];
            }
            totalEXP += 800000000;
            // Skipping the clamp when Exp is already over the cap keeps Math.Min from cutting
            // experience stored earlier under a higher cap.
            if (this.Exp < totalEXP)
            {
                // The long sum avoids int overflow before the cap applies.
                this.Exp = (int)Math.Min((long)this.Exp + addedExp, totalEXP);
            }
            return;
        }
        int maxLevel;
        //深渊
        if (challengeType == ChallengeType.Abyss)
        {
            if (this.Level >= 6)
            {
                return;
            }
            maxLevel = 6;
        }
        //冒险
        else
        {
            if (this.Level >= 3)
            {
                return;
            }
            maxLevel = 3;
        }

        for (int i = this.Level; i < maxLevel; i++)
        {
            totalEXP += RequiredExp[i - 1];
        }
        if (this.Exp < totalEXP)
        {
            this.Exp = (int)Math.Min((long)this.Exp + addedExp, totalEXP);
        }
    }

    public bool CanGetNewStats(int maxSuffixCount)
    {
        if (this.Level <= 6)
        {
            return (this.Exp >= this.GetRequiredExp()) || StatsToSelect.Count > 0;
        }
        return (this.Exp >= this.GetRequiredExp()) && this.SuffixStats.Count < maxSuffixCount;
    }

    public bool CanDevourEquipment()
    {
        return this.Level >= 6 && this.Exp >= this.GetRequiredExp() && this.PrefixStats.Count == 2
                                              && this.SuffixStats.Count >= 3;
    }

    public int GetMaxSuffixCount(){
        if (!this.SuffixStats.Exists(s =>s.SpecialEffect == SpecialEffectType.EatLegendItem))
        {
            return 4;
        }
        return 5;
    }

    /// <summary>
    /// The index counts devour slots after the third suffix and may replace one or append the next.
    /// With 3 suffixes and a maximum of 5, only index 0 passes; with 4 suffixes, index 0 or 1
    /// passes.
    /// </summary>
    public bool CanDevourEquipment(int index){
        return this.CanDevourEquipment() && index >= 0
                       && index < this.GetMaxSuffixCount() - 3 
                       && index <= this.SuffixStats.Count - 3;
    }
    public void DevourEquipment(int devourIndex, StatsEntry statsEntry)
    {
        if (!this.CanDevourEquipment(devourIndex) || statsEntry == null)
        {
            return;
        }
        devourIndex += 3;
        if(devourIndex < this.SuffixStats.Count)
        {
            this.SuffixStats[devourIndex] = new StatsEntry(statsEntry);
        }
        else
        {
            this.SuffixStats.Add(new StatsEntry(statsEntry));
        }
    }

    public int GetRequiredExp()
    {
        return this.RequiredExp[this.Level - 1];
    }

    /// <summary>
    /// Prefixes fill first, and suffixes beyond three come only from devouring. Clearing
    /// StatsToSelect discards the choices not taken.
    /// </summary>
    public bool AddNewStats(int statsIndex)
    {
       if (statsIndex < 0 || statsIndex >= this.StatsToSelect.Count
                          || this.Exp < this.GetRequiredExp()
                          || this.PrefixStats.Count >= 2 && this.SuffixStats.Count >= 3)
       {
           return false;
       }

       if (this.GetPrefixStatsEntries().Count < 2)
       {
           this.GetPrefixStatsEntries().Add(this.StatsToSelect[statsIndex]);
       }
       else
       {
           this.GetSuffixStatsEntries().Add(this.StatsToSelect[statsIndex]);
       }
       
       this.StatsToSelect.Clear();
        return true;
    }

    public void Upgrade()
    {
        // Exp is not checked here, so callers must confirm it against GetRequiredExp. Leftover Exp
        // carries over.
        this.Exp -= this.GetRequiredExp();

        if (this.Level < 7) // 恶魔深渊等级上限
        {
            this.Level++;
        }

        if (this.Level == 3) //稀有
        {
            this.ItemID++;
            this.SetQuality(QualityType.Rare);
        }
        if (this.Level == 6) //史诗
        {
            this.ItemID++;
            this.SetQuality(QualityType.Epic);
        }
        // Level stays at 7 on later upgrades, so the Legend check stops ItemID from advancing
        // again.
        if (this.Level == 7 && this.GetQuality() != QualityType.Legend) //绝世
        {
            this.ItemID++;
            this.SetQuality(QualityType.Legend);
        }
    }
    
    /// <summary>
    /// Adds the requirement of every passed level to the current Exp, so level 3 with 100000 Exp
    /// gives 2100000, which falls in the abyss range. The two limits equal the level 1 AddExp caps
    /// for Adventure and Abyss.
    /// </summary>
    public string GetExpSource()
    {
        int totalExp = this.Exp;
        for (int i = 1; i < this.Level; i++)
        {
            totalExp += RequiredExp[i - 1];
        }
        if (totalExp < 2000000)  //任意模式
        {
            return "FromAnyMode";
        }
        else if (totalExp < 43000000)  //深渊，恶魔深渊
        {
            return "FromAbyssAndDemonAbyss";
        }
        else  //恶魔深渊
        {
            return "FromDemonAbyss";
        }
    }

    public int Exp;
    public int Level;
    public List<StatsEntry> StatsToSelect;

    private int[] RequiredExp = {500000, 1500000, 4000000, 12000000, 25000000, 40000000, 80000000};
}
