/*
 * Keeps a player's stat totals in step with talents, equipment, special effects, soul skills and
 * transferred stats, all layered on the base-class stat store. Each source becomes StatsEntry or
 * StatsModifier objects, which are applied through ApplyEffect or ApplyStatsModifier and kept in
 * their own collection so the same objects can be removed later. ApplyEffect only places a special
 * effect in an ordered list. CalAllSpecialEffects then strips and rebuilds every derived modifier
 * in that order, so derived values follow stat changes only when it runs again. Equipment values
 * are scaled by the player's bonus percentages at the moment of equipping.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class PlayerStats : UnitStats
{
  /// <summary>
  /// Modifiers whose condition is not None are parked here by condition type instead of being
  /// applied to the stats; ApplyEffect skips a modifier already in its condition's list.
  /// </summary>
  public Dictionary<StatsConditionType, List<StatsModifier>> ConditionStatsDict;
  public List<StatsEntry> TalentStatsEntries;
  public List<SpecialEffectType> SpecialEffects;
  public StatsEntry DifficultyStatsEntry;
  /// <summary>
  /// One list per slot, 15 in a new instance; gear uses SlotIdx and potions use 13 + SlotIdx, so
  /// potion slots 0 and 1 land at 13 and 14. A null entry means nothing is recorded for that slot.
  /// </summary>
  public List<StatsEntry>[] EquipmentStatsEntries;
  /// <summary>
  /// The modifiers currently applied for each special effect, kept so CalAllSpecialEffects can
  /// remove exactly these before recalculating.
  /// </summary>
  public Dictionary<SpecialEffectType, List<StatsModifier>> SpecialEffectStatsModifiers;
  /// <summary>
  /// Keyed by soul effect ID; CalSoulSkillEffect only swaps modifiers for IDs that are already
  /// present.
  /// </summary>
  public Dictionary<int, StatsModifier> SoulSkillEffectDict;
  /// <summary>
  /// Holds at most one applied modifier per stat type; CalTransferStats removes the old one before
  /// storing a new one.
  /// </summary>
  public Dictionary<StatsType, StatsModifier> TransferModifiers;
  /// <summary>
  /// Ranks special effects for insertion into SpecialEffects, which sets the order
  /// CalAllSpecialEffects computes them in; for example IntAcu and ThunderAccuracy raise Accuracy
  /// before AccuToCstSpd and AccuIncProj read it. An effect missing from this list has IndexOf -1
  /// and sorts before every listed one.
  /// </summary>
  private List<SpecialEffectType> SpeicalEffectPriority = new List<SpecialEffectType>
  {
    SpecialEffectType.StrIgnite,
    SpecialEffectType.DexToAtkSpd,
    SpecialEffectType.TerrainClickDmg,
    SpecialEffectType.FrostBiteAtk,
    SpecialEffectType.MpMagicDmg,
    SpecialEffectType.HpFireDmg,
    SpecialEffectType.StrMagicDmg,
    SpecialEffectType.StrHpRegen,
    SpecialEffectType.HpToAttack,
    SpecialEffectType.NoBlock,
    SpecialEffectType.HpToCritDmg,
    SpecialEffectType.StrToProjDmg,
    SpecialEffectType.StrPhyDmg,
    SpecialEffectType.StrExtraClick,
    SpecialEffectType.SoulMag,
    SpecialEffectType.StrToAp,
    SpecialEffectType.DexToAts,
    SpecialEffectType.IntToAreaRange,
    SpecialEffectType.IntAcu,
    SpecialEffectType.ThunderAccuracy,
    SpecialEffectType.AccuToCstSpd,
    SpecialEffectType.AccuIncProj,
    SpecialEffectType.CantDodgeToArmor,
    SpecialEffectType.GainArmorBaseOnMp,
    SpecialEffectType.DodgeArmorMax,
    SpecialEffectType.ArmorThorn,
    SpecialEffectType.NoWeaponReq,
    SpecialEffectType.SwapLifeShield,
  };
  /// <summary>
  /// Sets the starting stats first, then creates empty collections; DifficultyStatsEntry starts as
  /// null.
  /// </summary>
  public PlayerStats()
  {
    InitializePlayerStats();
    TalentStatsEntries = new List<StatsEntry>();
    SpecialEffects = new List<SpecialEffectType>();
    ConditionStatsDict = new Dictionary<StatsConditionType, List<StatsModifier>>();
    DifficultyStatsEntry = null;
    SpecialEffectStatsModifiers = new Dictionary<SpecialEffectType, List<StatsModifier>>();
    EquipmentStatsEntries = new List<StatsEntry>[15];
    SoulSkillEffectDict = new Dictionary<int, StatsModifier>();
    TransferModifiers = new Dictionary<StatsType, StatsModifier>();
  }
  /// <summary>
  /// Copies base stats through the base constructor and does not rerun InitializePlayerStats. Every
  /// list and dictionary gets a new container, so adding or removing entries on the copy leaves the
  /// source untouched, but the StatsEntry and StatsModifier objects inside are the same instances
  /// in both.
  /// </summary>
  public PlayerStats(PlayerStats playerStats) : base(playerStats)
  {
    TalentStatsEntries = new List<StatsEntry>(playerStats.TalentStatsEntries);
    SpecialEffects = new List<SpecialEffectType>(playerStats.SpecialEffects);
    ConditionStatsDict = new Dictionary<StatsConditionType, List<StatsModifier>>();
    foreach (var item in playerStats.ConditionStatsDict)
    {
      ConditionStatsDict.Add(item.Key, new List<StatsModifier>(item.Value));
    }
    DifficultyStatsEntry = new StatsEntry(playerStats.DifficultyStatsEntry);
    // This dictionary copy would still share each list, so the loop below gives every key its own
    // list.
    SpecialEffectStatsModifiers = new Dictionary<SpecialEffectType, List<StatsModifier>>(playerStats.SpecialEffectStatsModifiers);
    foreach (var SpecialEffectType in playerStats.SpecialEffectStatsModifiers.Keys)
    {
      SpecialEffectStatsModifiers[SpecialEffectType] = new List<StatsModifier>(playerStats.SpecialEffectStatsModifiers[SpecialEffectType]);
    }

    EquipmentStatsEntries = new List<StatsEntry>[playerStats.EquipmentStatsEntries.Length];
    for (int i = 0; i < playerStats.EquipmentStatsEntries.Length; i++)
    {
      // Empty slots stay null in the copy.
      if (playerStats.EquipmentStatsEntries[i] != null)
      {
        EquipmentStatsEntries[i] = new List<StatsEntry>(playerStats.EquipmentStatsEntries[i]);
      }
    }

    SoulSkillEffectDict = new Dictionary<int, StatsModifier>();
    foreach (var soulSkillID in playerStats.SoulSkillEffectDict.Keys)
    {
      SoulSkillEffectDict[soulSkillID] = playerStats.SoulSkillEffectDict[soulSkillID];
    }

    TransferModifiers = new Dictionary<StatsType, StatsModifier>();
    foreach (var statType in playerStats.TransferModifiers.Keys)
    {
      TransferModifiers[statType] = playerStats.TransferModifiers[statType];
    }
  }
  /// <summary>
  /// With 5 Strength, Dexterity and Intelligence, the MaxHP base is 50 + 2 × 5 = 60, the MaxMP base
  /// is 10 + 2 × 5 = 20 and the Accuracy base is 2 × 5 = 10. CalAllSpecialEffects recomputes these
  /// three bases, so a formula change here has to match there.
  /// </summary>
  void InitializePlayerStats()
  {
    SetStat(StatsType.Strength, new ModifiableInt(5));
    SetStat(StatsType.Dexterity, new ModifiableInt(5));
    SetStat(StatsType.Intelligence, new ModifiableInt(5));
    SetStat(StatsType.GoldGain_Percent, new ModifiableInt(100));
    SetStat(StatsType.ExpGain_Percent, new ModifiableInt(100));
    GetResourceStat(StatsType.MaxHP).BaseValue = (SuperNumber)(50 + 2 * GetStatsValue(StatsType.Strength));
    GetResourceStat(StatsType.MaxMP).BaseValue = (SuperNumber)(10 + 2 * GetStatsValue(StatsType.Intelligence));
    AttackPower = 10;
    GetStat(StatsType.Accuracy).BaseValue = 2 * GetStatsValue(StatsType.Dexterity);
    GetStat(StatsType.HPRegenPerSec_TenTimes).BaseValue = 10;
    GetStat(StatsType.MPRegenPerSec_TenTimes).BaseValue = 5;
    GetStat(StatsType.ChestsonRate_Percent).BaseValue = 100;
    GetStat(StatsType.SoloCntBuffer).BaseValue = 1;
    GetStat(StatsType.SurroundThreshold).BaseValue = 8;
  }
  /// <summary>
  /// Applies one special effect's modifiers and records them under its type. If the type is already
  /// recorded, nothing happens, so an effect listed twice in SpecialEffects counts once per
  /// recalculation; for the same reason CalAllSpecialEffects clears the dictionary first.
  /// </summary>
  public void CalSpecialEffects(SpecialEffectType specialEffectType, List<StatsModifier> statsModifiers)
  {
    if (SpecialEffectStatsModifiers.ContainsKey(specialEffectType))
      return;
    SpecialEffectStatsModifiers[specialEffectType] = new List<StatsModifier>();
    for (int i = 0; i < statsModifiers.Count; i++)
    {
      SpecialEffectStatsModifiers[specialEffectType].Add(statsModifiers[i]);
      ApplyStatsModifier(statsModifiers[i]);
    }

  }
  /// <summary>
  /// Builds the entry from the config asset, keeps it in TalentStatsEntries and applies it at once.
  /// </summary>
  public void AddTalentStats(StatsModifierConfigSO modifierConfigSO)
  {
    StatsEntry statsEntry = new StatsEntry(modifierConfigSO);
    TalentStatsEntries.Add(statsEntry);
    ApplyEffect(statsEntry);
  }
  /// <summary>
  /// Starts the slot with a fresh empty list for ApplyEquipmentStats to fill; entries the slot held
  /// before are dropped without their effects being undone, so an occupied slot needs
  /// RemoveEquipmentStats first. Potions contribute only ChaosStats; other gear applies primary
  /// stats, then each prefix, then each suffix, then chaos.
  /// </summary>
  public void AddEquipmentStats(Equipment equipment, EquipmentSlot equipmentSlot)
  {
    EquipmentStatsEntries[GetEquipmentStatsEntriesIndex(equipmentSlot)] = new List<StatsEntry>();
    if (equipmentSlot.InventoryType != InventoryType.Potion)
    {
      ApplyEquipmentStats(equipment.PrimaryStats, equipment, equipmentSlot);
      for (int i = 0; i < equipment.PrefixStats.Count; i++)
      {
        ApplyEquipmentStats(equipment.PrefixStats[i], equipment, equipmentSlot);
      }
      for (int i = 0; i < equipment.SuffixStats.Count; i++)
      {
        ApplyEquipmentStats(equipment.SuffixStats[i], equipment, equipmentSlot);
      }
    }
    ApplyEquipmentStats(equipment.ChaosStats, equipment, equipmentSlot);
  }
  /// <summary>
  /// Scales one entry by the player's equipment bonus percentages, then records and applies the
  /// scaled entry. A null entry or StatsID -1 is skipped. Bonuses are read from the stats as they
  /// stand now and are not revisited later. The stored scaled entry is what RemoveEquipmentStats
  /// undoes, so removal takes back exactly what was added.
  /// </summary>
  public void ApplyEquipmentStats(StatsEntry stats, Equipment equipment, EquipmentSlot equipmentSlot)
  {
    if (stats == null || stats.StatsID == -1)
      return;
    // All scaling and added modifiers go into this copy, which is the entry stored for the slot
    // and applied.
    StatsEntry statsTemp = new StatsEntry(stats);



    /// 资质词条物品增幅
    // 装备栏装备
    for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
    {
      // Every equipment type gets the general armor and shield bonus first, and the type-specific
      // bonuses below multiply on top: 100 Armor with 20% from equipment and 50% from a helmet
      // gives 100 × 1.2 × 1.5 = 180.
      if (statsTemp.StatsModifiers[i].AttributeType == StatsType.Armor)
      {
        statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.ArmorFromEquipment_Percent) * 0.01f);
      }
      if (statsTemp.StatsModifiers[i].AttributeType == StatsType.MaxShield)
      {
        statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.ShieldFromEquipment_Percent) * 0.01f);
      }
    }
    // 武器
    if (equipment.EquipmentType <= EquipmentType.Weapon_Flail)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.StunRateEnhance_Percent && GetStatsValue(StatsType.StunRateFromWeapon_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.StunRateFromWeapon_Percent) * 0.01f);
        }
        if (equipment.EquipmentType == EquipmentType.Weapon_GiantSword && statsTemp.StatsModifiers[i].AttributeType == StatsType.AttackPower && GetStatsValue(StatsType.APFromTHSword_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.APFromTHSword_Percent) * 0.01f);
        }
      }
    }
    // 魔法副手
    if (equipment.EquipmentType == EquipmentType.Offhand_Magic)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.MaxShield && GetStatsValue(StatsType.ShieldFromOffHandGem_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.ShieldFromOffHandGem_Percent) * 0.01f);
        }
      }
    }
    // 副手箭袋
    if (equipment.EquipmentType == EquipmentType.Offhand_Quiver)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        if (GetStatsValue(StatsType.StatsFromQuiver_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.StatsFromQuiver_Percent) * 0.01f);
        }
      }
    }
    // 副手盾牌
    if (equipment.EquipmentType == EquipmentType.Offhand_Shield)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        // Matching shield bonuses are summed and applied once: 20 from BlockRateFromShield plus 10
        // from StatsFromShield turns a block rate modifier into × 1.3. With nothing matching,
        // value stays 0 and the factor is 1.
        int value = 0;
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.BlockRate_Percent && GetStatsValue(StatsType.BlockRateFromShield_Percent) != 0)
        {
          value += GetStatsValue(StatsType.BlockRateFromShield_Percent);
        }
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.Armor && GetStatsValue(StatsType.ArmorFromShield_Percent) != 0)
        {
          value += GetStatsValue(StatsType.ArmorFromShield_Percent);
        }
        // StatsFromShield_Percent counts toward every shield modifier, whatever its stat type.
        if (GetStatsValue(StatsType.StatsFromShield_Percent) != 0)
        {
          value += GetStatsValue(StatsType.StatsFromShield_Percent);
        }
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.MaxShield && GetStatsValue(StatsType.MaxShieldFromShield_Percent) != 0)
        {
          value += GetStatsValue(StatsType.MaxShieldFromShield_Percent);
        }
        statsTemp.StatsModifiers[i].Value *= (1 + value * 0.01f);
      }
    }
    // 头盔
    if (equipment.EquipmentType == EquipmentType.Helmet)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.Armor && GetStatsValue(StatsType.ArmorFormHelmet_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.ArmorFormHelmet_Percent) * 0.01f);
        }
        // The Armor copy is appended with the shield value as already scaled. The loop reads Count
        // on each pass, so it visits the new modifier too, but being Armor it is not converted
        // again.
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.MaxShield && statsTemp.StatsModifiers[i].ModifierType == ModifierType.Increase && SpecialEffects.Contains(SpecialEffectType.HelmetShieldToArmor))
        {
          statsTemp.StatsModifiers.Add(new StatsModifier(StatsType.Armor, statsTemp.StatsModifiers[i].Value, ModifierType.Increase));
        }
      }
    }
    // 盔甲
    if (equipment.EquipmentType == EquipmentType.Chest)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        // Adds MaxShield equal to twice the Armor increase, so 40 Armor adds 80 MaxShield; the
        // added modifier is not Armor and triggers no further addition.
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.Armor && statsTemp.StatsModifiers[i].ModifierType == ModifierType.Increase && SpecialEffects.Contains(SpecialEffectType.ChestArmorToShield))
        {
          statsTemp.StatsModifiers.Add(new StatsModifier(StatsType.MaxShield, statsTemp.StatsModifiers[i].Value * 2, ModifierType.Increase));
        }
      }
    }
    // 手套
    if (equipment.EquipmentType == EquipmentType.Gloves)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        if (statsTemp.StatsModifiers[i].AttributeType == StatsType.MaxShield && statsTemp.StatsModifiers[i].ModifierType == ModifierType.Increase && SpecialEffects.Contains(SpecialEffectType.GlovesShieldToArmor))
        {
          statsTemp.StatsModifiers.Add(new StatsModifier(StatsType.Armor, statsTemp.StatsModifiers[i].Value, ModifierType.Increase));
        }
      }
    }
    // 饰品
    if (equipment.EquipmentType == EquipmentType.Ring)
    {
      for (int i = 0; i < statsTemp.StatsModifiers.Count; i++)
      {
        // Rings scale every modifier except one that itself grants StatsFromRing_Percent.
        if (statsTemp.StatsModifiers[i].AttributeType != StatsType.StatsFromRing_Percent && GetStatsValue(StatsType.StatsFromRing_Percent) != 0)
        {
          statsTemp.StatsModifiers[i].Value *= (1 + GetStatsValue(StatsType.StatsFromRing_Percent) * 0.01f);
        }
      }
    }
    EquipmentStatsEntries[GetEquipmentStatsEntriesIndex(equipmentSlot)].Add(statsTemp);
    ApplyEffect(statsTemp);

  }
  public void RemoveEquipmentStats(EquipmentSlot equipmentSlot)
  {
    // A null slot has nothing applied and is skipped; otherwise each stored entry's effects are
    // removed and the slot goes back to null.
    int index = GetEquipmentStatsEntriesIndex(equipmentSlot);
    if (EquipmentStatsEntries[index] == null)
      return;

    for (int i = 0; i < EquipmentStatsEntries[index].Count; i++)
    {
      StatsEntry stats = EquipmentStatsEntries[index][i];
      RemoveEffect(stats);
    }
    EquipmentStatsEntries[index] = null;
  }
  /// <summary>
  /// Gear maps directly to SlotIdx, while potion slots start at 13, so potion SlotIdx 1 maps to 14.
  /// </summary>
  public int GetEquipmentStatsEntriesIndex(EquipmentSlot equipmentSlot)
  {
    int index = equipmentSlot.SlotIdx;
    if (equipmentSlot.InventoryType == InventoryType.Potion)
    {
      index = 13 + equipmentSlot.SlotIdx;
    }
    return index;
  }
  /// <summary>
  /// Inserts the entry's special effect, if any, at its priority position in SpecialEffects,
  /// applies each unconditional modifier and files each conditional one in ConditionStatsDict.
  /// Listing the effect does not apply its derived modifiers; CalAllSpecialEffects does that.
  /// </summary>
  public void ApplyEffect(StatsEntry statsEntry)
  {

    if (statsEntry == null || statsEntry.StatsID == -1)
      return;

    if (statsEntry.SpecialEffect != SpecialEffectType.None)
    {
      // The same effect may appear more than once; RemoveEffect takes out one occurrence per
      // entry.
      if (GetSpecialEffectIndex(statsEntry.SpecialEffect) < SpecialEffects.Count)
      {
        SpecialEffects.Insert(GetSpecialEffectIndex(statsEntry.SpecialEffect), statsEntry.SpecialEffect);
      }
      else
      {
        SpecialEffects.Add(statsEntry.SpecialEffect);
      }
    }


    for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
    {
      StatsModifier statsModifier = statsEntry.StatsModifiers[i];
      if (statsModifier.StatsConditionType == StatsConditionType.None)
      {
        ApplyStatsModifier(statsModifier);
      }
      else
      {
        // ThisEquipment 为战斗时有效条件，暂时忽略
        if (statsModifier.StatsConditionType == StatsConditionType.ThisEquipment)
          continue;

        if (!ConditionStatsDict.ContainsKey(statsModifier.StatsConditionType))
        {
          ConditionStatsDict.Add(statsModifier.StatsConditionType, new List<StatsModifier>());
        }
        if (!ConditionStatsDict[statsModifier.StatsConditionType].Contains(statsModifier))
        {
          ConditionStatsDict[statsModifier.StatsConditionType].Add(statsModifier);
        }

      }
    }
  }
  /// <summary>
  /// Returns the first position whose effect ranks equal to or after the given one, so a new effect
  /// goes before its equals. With [DexToAtkSpd, StrMagicDmg] at ranks 1 and 6, HpFireDmg at rank 5
  /// fails against 1, passes against 6 and returns 1. The result is Count when the effect ranks
  /// after all others, and 0 for an empty list.
  /// </summary>
  public int GetSpecialEffectIndex(SpecialEffectType specialEffectType)
  {
    if (SpecialEffects.Count == 0)
      return 0;
    for (int i = 0; i < SpecialEffects.Count; i++)
    {
      if (SpeicalEffectPriority.IndexOf(specialEffectType) <= SpeicalEffectPriority.IndexOf(SpecialEffects[i]))
      {
        return i;
      }
    }
    return SpecialEffects.Count;
  }
  /// <summary>
  /// Reverses ApplyEffect: it removes one occurrence of the special effect, each unconditional
  /// modifier from the stats and each conditional one from its list. It depends on receiving the
  /// same modifier objects that were applied.
  /// </summary>
  public void RemoveEffect(StatsEntry statsEntry)
  {
    if (statsEntry == null || statsEntry.StatsID == -1)
      return;

    if (statsEntry.SpecialEffect != SpecialEffectType.None)
    {
      SpecialEffects.Remove(statsEntry.SpecialEffect);
    }
    for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
    {
      StatsModifier statsModifier = statsEntry.StatsModifiers[i];
      if (statsModifier.StatsConditionType == StatsConditionType.None)
      {
        RemoveStatsModifier(statsModifier);
      }
      else
      {
        // ThisEquipment modifiers never get a list here, so they fall through this check.
        if (ConditionStatsDict.ContainsKey(statsModifier.StatsConditionType))
        {
          ConditionStatsDict[statsModifier.StatsConditionType].Remove(statsModifier);
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds derived stats: recomputes the MaxHP, MaxMP and Accuracy bases, removes every modifier
  /// the previous run added, then computes each effect in SpecialEffects order, so later effects
  /// read stats already raised by earlier ones. isNoWeapon only matters to NoWeaponReq.
  /// </summary>
  public void CalAllSpecialEffects(bool isNoWeapon)
  {
    SwapLifeAndShield = false;

    // Each point of Strength adds 2 MaxHP, 3 with StrHp and none with StrNoHp, which wins when
    // both are present because it is checked last; 20 Strength gives 90, 110 or 50.
    int strenthToHPRegen = 2;
    if (SpecialEffects.Contains(SpecialEffectType.StrHp))
    {
      strenthToHPRegen = 3;
    }
    if (SpecialEffects.Contains(SpecialEffectType.StrNoHp))
    {
      strenthToHPRegen = 0;
    }
    GetResourceStat(StatsType.MaxHP).BaseValue = (SuperNumber)(50 + strenthToHPRegen * GetStatsValue(StatsType.Strength));

    GetStat(StatsType.Accuracy).BaseValue = 2 * GetStat(StatsType.Dexterity).ModifiedValue;
    GetResourceStat(StatsType.MaxMP).BaseValue = (SuperNumber)(10 + 2 * GetStat(StatsType.Intelligence).ModifiedValue);
    // 先删除，再在循环内Apply
    foreach (var modifierList in SpecialEffectStatsModifiers.Values)
    {
      for (int j = 0; j < modifierList.Count; j++)
      {
        RemoveStatsModifier(modifierList[j]);
      }
    }
    // Clearing is required because CalSpecialEffects skips any effect already in the dictionary.
    SpecialEffectStatsModifiers.Clear();
    for (int i = 0; i < SpecialEffects.Count; i++)
    {
      CalSpecialEffects(SpecialEffects[i], GetSpecialEffectModifiers(SpecialEffects[i], isNoWeapon));
    }
    SwapLifeAndShield = SpecialEffects.Contains(SpecialEffectType.SwapLifeShield);
  }
  /// <summary>
  /// Builds new modifiers for one effect from current stat values. GetStatsValue yields whole
  /// numbers, so divisions on it truncate: 350 Accuracy gives 350 / 200 = 1 cast speed, and 25
  /// Strength gives 25 / 10 × 8 = 16 attack power. An effect with no case, or NoWeaponReq with
  /// isNoWeapon false, yields an empty list.
  /// </summary>
  public List<StatsModifier> GetSpecialEffectModifiers(SpecialEffectType type, bool isNoWeapon)
  {
    List<StatsModifier> statsModifiers = new List<StatsModifier>();
    switch (type)
    {
      case SpecialEffectType.AccuToCstSpd:
        statsModifiers.Add(new StatsModifier(StatsType.CastSpeed_Percent, GetStatsValue(StatsType.Accuracy) / 200, ModifierType.Increase));
        break;
      case SpecialEffectType.StrIgnite:
        statsModifiers.Add(new StatsModifier(StatsType.ExtraIgniteDmg, GetStatsValue(StatsType.Strength), ModifierType.Increase));
        break;
      case SpecialEffectType.DexToAtkSpd:
        statsModifiers.Add(new StatsModifier(StatsType.AttackSpeed_Percent, GetStatsValue(StatsType.Dexterity) / 25, ModifierType.Increase));
        break;
      case SpecialEffectType.IntAcu:
        statsModifiers.Add(new StatsModifier(StatsType.Accuracy, GetStat(StatsType.Intelligence).ModifiedValue, ModifierType.Increase));
        break;
      case SpecialEffectType.TerrainClickDmg:
        statsModifiers.Add(new StatsModifier(StatsType.TerrainDmg_Percent, GetStatsValue(StatsType.ClickDmg_Percent), ModifierType.Increase));
        break;
      case SpecialEffectType.FrostBiteAtk:
        statsModifiers.Add(new StatsModifier(StatsType.AttackPower, GetStatsValue(StatsType.IceDmg_Percent) / 5, ModifierType.Increase));
        break;
      case SpecialEffectType.MpMagicDmg:
        // 300 MaxMP gives 300 / 100 × 2 = 6.
        statsModifiers.Add(new StatsModifier(StatsType.MagicDmg_Percent, MaxMP.ToIntClamped() / 100 * 2, ModifierType.Increase));
        break;
      case SpecialEffectType.HpFireDmg:
        statsModifiers.Add(new StatsModifier(StatsType.FireDmg_Percent, MaxHP.ToIntClamped() / 100, ModifierType.Increase));
        break;
      case SpecialEffectType.CantDodgeToArmor:
        statsModifiers.Add(new StatsModifier(StatsType.Armor, GetStatsValue(StatsType.DodgeValue), ModifierType.Increase));
        break;
      case SpecialEffectType.StrMagicDmg:
        statsModifiers.Add(new StatsModifier(StatsType.MagicDmg_Percent, GetStatsValue(StatsType.Strength) / 10, ModifierType.Increase));
        break;
      case SpecialEffectType.StrHpRegen:
        statsModifiers.Add(new StatsModifier(StatsType.HpRegenPercentPerSec, GetStatsValue(StatsType.Strength) / 100, ModifierType.Increase));
        break;
      case SpecialEffectType.ThunderAccuracy:
        statsModifiers.Add(new StatsModifier(StatsType.Accuracy, GetStatsValue(StatsType.ThunderDmg_Percent), ModifierType.Increase));
        break;
      case SpecialEffectType.HpToAttack:
        // A Multiply modifier worth 0.01 per 500 MaxHP, so 1000 MaxHP gives 0.02.
        statsModifiers.Add(new StatsModifier(StatsType.AttackPower, MaxHP.ToIntClamped() / 500 * 0.01f, ModifierType.Multiply));
        break;
      case SpecialEffectType.NoWeaponReq:
        if (isNoWeapon)
        {
          statsModifiers.Add(new StatsModifier(StatsType.AttackSpeed_Percent, GetStatsValue(StatsType.DodgeValue) / 20, ModifierType.Increase));
          statsModifiers.Add(new StatsModifier(StatsType.CastSpeed_Percent, MaxShield.ToIntClamped() / 25, ModifierType.Increase));
          statsModifiers.Add(new StatsModifier(StatsType.AttackPower, GetStatsValue(StatsType.Armor) / 5, ModifierType.Increase));
        }
        break;
      case SpecialEffectType.NoBlock:
        statsModifiers.Add(new StatsModifier(StatsType.LifeSteal_Percent, GetStatsValue(StatsType.BlockRate_Percent), ModifierType.Increase));
        break;
      case SpecialEffectType.DodgeArmorMax:
        // The higher of the two gains a share of the lower: 100 Dodge and 50 Armor add ceil(50 ×
        // 0.4) = 20 Dodge, and 100 Armor and 30 Dodge add ceil(7.5) = 8 Armor. Equal values add
        // nothing.
        if (GetStatsValue(StatsType.DodgeValue) > GetStatsValue(StatsType.Armor))
        {
          statsModifiers.Add(new StatsModifier(StatsType.DodgeValue, Mathf.CeilToInt(GetStatsValue(StatsType.Armor) * 0.4f), ModifierType.Increase));
        }
        else if (GetStatsValue(StatsType.Armor) > GetStatsValue(StatsType.DodgeValue))
        {
          statsModifiers.Add(new StatsModifier(StatsType.Armor, Mathf.CeilToInt(GetStatsValue(StatsType.DodgeValue) * 0.25f), ModifierType.Increase));
        }
        break;
      case SpecialEffectType.HpToCritDmg:
        statsModifiers.Add(new StatsModifier(StatsType.CriticalDmg_Percent, MaxHP.ToIntClamped() / 100, ModifierType.Increase));
        break;
      case SpecialEffectType.GainArmorBaseOnMp:
        statsModifiers.Add(new StatsModifier(StatsType.Armor, (MaxMP * 0.5).ToIntClamped(), ModifierType.Increase));
        break;
      case SpecialEffectType.AccuIncProj:
        // A separate multiplier of 0.01 per whole 100 Accuracy, so 350 Accuracy gives 0.03.
        statsModifiers.Add(new StatsModifier(StatsType.ProjectileDmg_Percent, GetStatsValue(StatsType.Accuracy) / 100 * 0.01f, ModifierType.MultiplySeperate));
        break;
      case SpecialEffectType.StrToProjDmg:
        statsModifiers.Add(new StatsModifier(StatsType.ProjectileDmg_Percent, GetStatsValue(StatsType.Strength) / 5, ModifierType.Increase));
        break;
      case SpecialEffectType.StrPhyDmg:
        statsModifiers.Add(new StatsModifier(StatsType.PhysicalDmg_Percent, GetStatsValue(StatsType.Strength) / 15, ModifierType.Increase));
        break;
      case SpecialEffectType.StrExtraClick:
        statsModifiers.Add(new StatsModifier(StatsType.ExtraClickAtk, GetStatsValue(StatsType.Strength), ModifierType.Increase));
        break;
      case SpecialEffectType.SoulMag:
        statsModifiers.Add(new StatsModifier(StatsType.MagicDmg_Percent, GetStatsValue(StatsType.SoulPoint) * 2, ModifierType.Increase));
        break;
      case SpecialEffectType.StrToAp:
        statsModifiers.Add(new StatsModifier(StatsType.AttackPower, GetStatsValue(StatsType.Strength) / 10 * 8, ModifierType.Increase));
        break;
      case SpecialEffectType.DexToAts:
        statsModifiers.Add(new StatsModifier(StatsType.AttackSpeed_Percent, GetStatsValue(StatsType.Dexterity) / 10 * 2, ModifierType.Increase));
        break;
      case SpecialEffectType.IntToAreaRange:
        statsModifiers.Add(new StatsModifier(StatsType.AreaEffectRange_Percent, GetStatsValue(StatsType.Intelligence) / 10 * 3, ModifierType.Increase));
        break;
      case SpecialEffectType.ArmorThorn:
        statsModifiers.Add(new StatsModifier(StatsType.Thorns, GetStatsValue(StatsType.Armor), ModifierType.Increase));
        break;
      case SpecialEffectType.MpIncByHpAmt:
        statsModifiers.Add(new StatsModifier(StatsType.MaxMP, MaxHP.ToIntClamped(), ModifierType.Increase));
        break;
    }
    return statsModifiers;
  }
  /// <summary>
  /// Replaces the modifier for a soul effect ID already in the dictionary, removing the old one
  /// before applying the new one; any other ID is ignored and nothing is added.
  /// </summary>
  public void CalSoulSkillEffect(int soulEffectID, StatsModifier statsModifier)
  {
    if (SoulSkillEffectDict.ContainsKey(soulEffectID))
    {
      RemoveStatsModifier(SoulSkillEffectDict[soulEffectID]);
      SoulSkillEffectDict[soulEffectID] = statsModifier;
      ApplyStatsModifier(SoulSkillEffectDict[soulEffectID]);
    }
  }
  /// <summary>
  /// Works for new and existing stat types alike; an existing modifier is removed first, so only
  /// one per stat type is applied.
  /// </summary>
  public void CalTransferStats(StatsType statsType, StatsModifier statsModifier)
  {
    if (TransferModifiers.TryGetValue(statsType, out var value))
    {
      RemoveStatsModifier(value);
    }
    TransferModifiers[statsType] = statsModifier;
    ApplyStatsModifier(statsModifier);
  }
}
