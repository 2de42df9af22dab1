/*
 * Saves one GameSaveData object as a binary file in the app's persistent data folder and reads it
 * back. A save serializes the whole object to a temp file and swaps it over the main file. It then
 * copies the result to a timestamped backup and keeps only the ten newest backups. A load tries
 * the main file, then each backup from newest to oldest, and finally a fresh object. Every object
 * read from disk passes through MigrateData, which upgrades fields according to its stored version
 * string, and then NormalizeSaveData, which fills in missing collections and rebuilds the stone
 * repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using QFramework;
using UnityEngine;

/// <summary>
/// Holds no state beyond three paths, which are computed once from Application.persistentDataPath
/// when the instance is built.
/// </summary>
public class SaveUtils : IUtility
{
    private readonly string savePath = Application.persistentDataPath + "/gamesave.dat";
    private readonly string tempPath = Application.persistentDataPath + "/gamesave_temp.dat";
    /// <summary>
    /// The prefix plus a timestamp plus ".dat" must keep matching the "gamesave_backup_*.dat"
    /// pattern that LoadBackup and ManageBackups search for; otherwise backups are neither found
    /// nor trimmed.
    /// </summary>
    private readonly string backupPrefix = Application.persistentDataPath + "/gamesave_backup_";
    /// <summary>
    /// 保存游戏数据
    /// </summary>
    /// <param name="data">要保存的数据</param>
    public void SaveGame(GameSaveData data)
    {
        // Every failure in the save chain, including in the backup steps after the main file has
        // already been replaced, is only logged, so the caller cannot tell whether the save
        // happened.
        try
        {
            // Stamping the running build's version means the next load skips every migration step
            // at or below this build.
            data.version = Application.version;
            data.LastSaveTime = DateTime.Now;
            
            byte[] serializedData = SerializeData(data);
            // Writing to the temp file first means an interrupted write leaves the previous main
            // file untouched.
            File.WriteAllBytes(tempPath, serializedData);
                        if (File.Exists(savePath))
            {
                // Passing null as the backup name makes File.Replace swap the temp file into place
                // without keeping a copy of the old one; afterwards the temp file no longer
                // exists.
                File.Replace(tempPath, savePath, null);
            }
            else
            {
                // On the very first save there is nothing to replace, so the temp file is simply
                // renamed.
                File.Move(tempPath, savePath);
            }
            
            // The backup is copied from the main file after the swap, so it holds the data just
            // written.
            CreateBackup();
            
            ManageBackups();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// 加载游戏数据
    /// </summary>
    /// <returns>加载的游戏数据，如果失败则返回新的存档数据</returns>
    public GameSaveData LoadGame()
    {
        // Falls back in order: main file, then backups, then a new object. A new object is never
        // migrated, only normalized below.
        GameSaveData data = LoadGame(savePath);
        if (data == null)
        {
            data = LoadBackup();
        }
        
        if (data == null)
        {
            data = new GameSaveData();
        }
        
        NormalizeSaveData(data);
        return data;
    }
    
    /// <summary>
    /// 内部加载方法
    /// </summary>
    private GameSaveData LoadGame(string path)
    {
        // A missing file returns null. Read errors from File.ReadAllBytes are not caught here and
        // propagate to the caller.
        if (File.Exists(path))
        {
            byte[] dataBytes = File.ReadAllBytes(path);
            GameSaveData data = DeserializeData(dataBytes);

            if (data != null)
            {
                // Migration runs before normalization, so each step sees the fields as they were
                // stored rather than already padded with defaults.
                MigrateData(data);
                NormalizeSaveData(data);
                return data;
            }
        }
        return null;
    }
    
    /// <summary>
    /// 加载备份文件
    /// </summary>
    private GameSaveData LoadBackup()
    {
        // Backups are sorted by last write time, newest first, and the first one that deserializes
        // wins; older ones are not read.
        var backups = Directory.GetFiles(Application.persistentDataPath, "gamesave_backup_*.dat")
            .Select(f => new FileInfo(f))
            .OrderByDescending(f => f.LastWriteTime)
            .ToList();
            
        foreach (var backup in backups)
        {
            GameSaveData data = LoadGame(backup.FullName);
            if (data != null)
            {
                return data;
            }
        }
        return null;
    }
    
    /// <summary>
    /// 序列化数据
    /// </summary>
    private byte[] SerializeData(GameSaveData data)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(ms, data);
            return ms.ToArray();
        }
    }
    
    /// <summary>
    /// 反序列化数据
    /// </summary>
    private GameSaveData DeserializeData(byte[] dataBytes)
    {
        using (MemoryStream ms = new MemoryStream(dataBytes))
        {
            // The binder rejects disallowed type names by throwing, which the catch below turns
            // into a null result.
            BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveDataBinder() };
            try
            {
                // A payload whose root is not a GameSaveData makes the cast throw, and that is
                // also reported as null.
                return (GameSaveData)formatter.Deserialize(ms);
            }
            catch (Exception )
            {
                return null;
            }
        }
    }
    
    /// <summary>
    /// 数据迁移
    /// </summary>
    private void MigrateData(GameSaveData data)
    {
        // 版本低于0.0.7需要迁移的数据
        if (CompareVersions(data.version, "0.0.7") < 0)
        {
            // Each version block below tests the stored version on its own, so an old save passes
            // through every later step in order. For example, a save stamped 0.9.14 skips the
            // blocks up to 0.9.13 and runs those for 0.9.15, 1.0.2, 1.0.3, 1.1.11 and 1.2.6. This
            // first step replaces each hero's pet shop eggs (3 slots) and merged egg (1 slot) with
            // new empty inventories.
            foreach (var hero in data.HeroSaveDatas)
            {
                if (hero != null)
                {
                    hero.PetShopEggs = new Inventory(3, InventoryType.PetShop);
                    hero.MergedEgg = new Inventory(1, InventoryType.MergedEgg);
                }
            }
        }
        
        // 版本低于0.2.2需要迁移的数据
        if (CompareVersions(data.version, "0.2.2") < 0)
        {
            // Resets each hero's idle filters to defaults: the old rules are emptied, stone levels
            // are set to 0, and all stone types and the eight materials are enabled.
            for (int j = 0; j < data.HeroSaveDatas.Length; j++)
            {
                if (data.HeroSaveDatas[j] != null)
                {
                    data.HeroSaveDatas[j].IdleOptionInfo.ItemFilterRules = new List<ItemFilterRule>();

                    data.HeroSaveDatas[j].IdleOptionInfo.StoneLevelFilters = new int[3];
                    data.HeroSaveDatas[j].IdleOptionInfo.StoneTypeFilters = new bool[3];
                    data.HeroSaveDatas[j].IdleOptionInfo.MaterialFilters = new bool[8];
                    
                    Array.Fill(data.HeroSaveDatas[j].IdleOptionInfo.StoneLevelFilters, 0);
                    Array.Fill(data.HeroSaveDatas[j].IdleOptionInfo.StoneTypeFilters, true);
                    Array.Fill(data.HeroSaveDatas[j].IdleOptionInfo.MaterialFilters, true);

                    // A hero whose current mission is HardStoryStage35 gets that mission rebuilt
                    // with the arguments below. A null mission fails the comparison and is left
                    // alone.
                    if (data.HeroSaveDatas[j].CurrentMission?.MissionEnum == MissionEnum.HardStoryStage35)
                    {
                        data.HeroSaveDatas[j].CurrentMission = new Mission(MissionEnum.HardStoryStage35, QuestType.CompleteStory, 14, ChallengeType.None, FunctionType.None, Difficulty.Hard);
                    }
                }
            }

            var oldChest = data.Chest;
            // The chest gets at least 640 slots and never fewer than before. For example, 500 old
            // slots become 640 and 700 stay 700, so every old index exists in the new inventory.
            data.Chest = new Inventory(Math.Max(640, oldChest?.Slots?.Length ?? 0), InventoryType.Repository);

            // If the chest or its slots are null, the lifted comparison with a null length is
            // false and the loop does not run.
            for (int j = 0; j < oldChest?.Slots?.Length; j++)
            {
                var oldSlot = oldChest.Slots[j];
                var newSlot = data.Chest.Slots[j];
                if (oldSlot != null && oldSlot.Item != null)
                {
                    newSlot.Item = oldSlot.Item;
                    newSlot.Amount = oldSlot.Amount;
                    // Each copied slot is re-pointed at its new index and at the new inventory's
                    // type and index, and the item count is rebuilt from zero.
                    newSlot.SlotIdx = j;
                    newSlot.InventoryType = data.Chest.Type;
                    newSlot.InventoryIdx = data.Chest.InventoryIdx;
                    data.Chest.ItemCount++;
                }
            }
        }

        if (CompareVersions(data.version, "0.9.13") < 0)
        {
            for (int i = 0; i < data.HeroSaveDatas.Length; i++)
            {
                if (data.HeroSaveDatas[i] != null)
                {
                    var filterList = data.HeroSaveDatas[i].IdleOptionInfo.MaterialFilters?.ToList() ?? new List<bool>();
                    // Appends two enabled material flags, for example growing the eight entries
                    // set by the 0.2.2 step to ten. Normalization later pads the array to twelve.
                    filterList.AddRange(new[] { true, true });

                    data.HeroSaveDatas[i].IdleOptionInfo.MaterialFilters = filterList.ToArray();
                }
            }
        }

        if (CompareVersions(data.version, "0.9.15") < 0 && data.HeroSaveDatas.Length < 50)
        {
            // Array.Resize pads the array with null entries up to 50 heroes. Every loop in this
            // class skips null heroes.
            Array.Resize(ref data.HeroSaveDatas, 50);
        }

        if (CompareVersions(data.version, "1.0.2") < 0)
        {
            for (int i = 0; i < data.HeroSaveDatas.Length; i++)
            {
                if (data.HeroSaveDatas[i] != null)
                {
                    data.HeroSaveDatas[i].IdleOptionInfo.ItemFilterRules?.Clear();
                }
            }
        }

        if (CompareVersions(data.version, "1.0.3") < 0)
        {
            for (int i = 0; i < data.HeroSaveDatas.Length; i++)
            {
                if (data.HeroSaveDatas[i] != null)
                {
                    var oldInventory = data.HeroSaveDatas[i].Inventory;
                    // Same rebuild as the chest step, with each hero's inventory growing to at
                    // least 250 slots and keeping item positions.
                    data.HeroSaveDatas[i].Inventory = new Inventory(Math.Max(250, oldInventory?.Slots?.Length ?? 0), InventoryType.Inventory);

                    for (int j = 0; j < oldInventory?.Slots?.Length; j++)
                    {
                        var oldSlot = oldInventory.Slots[j];
                        var newSlot = data.HeroSaveDatas[i].Inventory.Slots[j];
                        if (oldSlot != null && oldSlot.Item != null)
                        {
                            newSlot.Item = oldSlot.Item;
                            newSlot.Amount = oldSlot.Amount;
                            newSlot.SlotIdx = j;
                            newSlot.InventoryType = data.HeroSaveDatas[i].Inventory.Type;
                            newSlot.InventoryIdx = data.HeroSaveDatas[i].Inventory.InventoryIdx;
                            data.HeroSaveDatas[i].Inventory.ItemCount++;
                        }
                    }
                }
            }
        }
        
        if (CompareVersions(data.version, "1.1.11") < 0)
        {
            for (int i = 0; i < data.HeroSaveDatas.Length; i++)
            {
                if (data.HeroSaveDatas[i] != null)
                {
                    // Guarantees at least seven challenge flags, padding with false, and resets
                    // both demon abyss floors to 1.
                    EnsureBoolArray(ref data.HeroSaveDatas[i].UnlockedChallengeTypes, 7, false);
                    data.HeroSaveDatas[i].SelectedDemonAbyssFloor = 1;
                    data.HeroSaveDatas[i].UnlockedDemonAbyssFloor = 1;
                }
            }
        }

        if (CompareVersions(data.version, "1.2.6") < 0)
        {
            // Converts each hero's old-format filters into FilterRules, but only when no new rules
            // exist yet. The old list is then cleared and the advanced filter is hidden. Heroes
            // with a null old list are left as they are.
            var filterManager = new FilterManager();
            for (int i = 0; i < data.HeroSaveDatas.Length; i++)
            {
                if (data.HeroSaveDatas[i] != null)
                {
                    var idleInfo = data.HeroSaveDatas[i].IdleOptionInfo;
                    idleInfo.FilterRules = idleInfo.FilterRules ?? new List<FilterRule>();
                    if (idleInfo.ItemFilterRules != null)
                    {
                        if (idleInfo.FilterRules.Count == 0)
                        {
                            idleInfo.FilterRules.AddRange(filterManager.MigrateFromOldFormat(
                                idleInfo.ItemFilterRules,
                                idleInfo.StoneLevelFilters,
                                idleInfo.StoneTypeFilters,
                                idleInfo.MaterialFilters));
                        }
                        idleInfo.ItemFilterRules.Clear();
                        idleInfo.ShowAdvancedFilter = false;
                    }
                    // The local is written back so the changes persist even when this member is a
                    // value type.
                    data.HeroSaveDatas[i].IdleOptionInfo = idleInfo;
                }
            }
        }

        // 更新版本号
        if (CompareVersions(data.version, Application.version) < 0)
        {
            // The version only ever moves up. A save written by a newer build keeps its own,
            // higher version.
            data.version = Application.version;
        }
    }

    /// <summary>
    /// Returns early when the hero array is null, which also skips the stone repository rebuild at
    /// the end.
    /// </summary>
    private void NormalizeSaveData(GameSaveData data)
    {
        if (data == null || data.HeroSaveDatas == null)
        {
            return;
        }

        // Guarantees at least 14 tutorial flags; new entries are false and longer arrays are kept
        // as they are.
        EnsureBoolArray(ref data.IsTutorialUsed, 14, false);
        data.PetExpeditionInventory ??= new Inventory(5, InventoryType.PetExpedition);
        data.PetExpeditionRewards ??= new List<PetExpeditionReward>();
        data.UnlockedLegengGuideItemTypeIdsDict ??= new Dictionary<EquipmentType, List<int>>();
        // Each equipment type value from 0 through Ring ends up with a non-null list of unlocked
        // legend ids.
        for (int typeValue = 0; typeValue <= (int)EquipmentType.Ring; typeValue++)
        {
            EquipmentType equipmentType = (EquipmentType)typeValue;
            if (!data.UnlockedLegengGuideItemTypeIdsDict.TryGetValue(equipmentType, out var unlockedLegendIds) || unlockedLegendIds == null)
            {
                data.UnlockedLegengGuideItemTypeIdsDict[equipmentType] = new List<int>();
            }
        }
        data.UnlockedTransmogDict ??= new Dictionary<EquipmentType, HashSet<EquipTransmogInfo>>();
        // Only types that are missing or mapped to null are seeded, starting with an entry for
        // ItemID -1. Types after Offhand_Quiver also get ItemID -2, and every unlocked legend id
        // for that type is added. Sets that already exist are left untouched.
        for (int typeValue = (int)EquipmentType.Weapon_None; typeValue <= (int)EquipmentType.Ring; typeValue++)
        {
            EquipmentType equipmentType = (EquipmentType)typeValue;
            if (!data.UnlockedTransmogDict.TryGetValue(equipmentType, out var unlockedItemIds) || unlockedItemIds == null)
            {
                var transmogSet = new HashSet<EquipTransmogInfo>
                {
                    new EquipTransmogInfo { ItemID = -1, IsEnhance = false }
                };
                if (typeValue > (int)EquipmentType.Offhand_Quiver)
                {
                    transmogSet.Add(new EquipTransmogInfo { ItemID = -2, IsEnhance = false });
                }

                if (data.UnlockedLegengGuideItemTypeIdsDict != null &&
                    data.UnlockedLegengGuideItemTypeIdsDict.TryGetValue(equipmentType, out var unlockedLegendIds) &&
                    unlockedLegendIds != null)
                {
                    foreach (int legendId in unlockedLegendIds)
                    {
                        transmogSet.Add(new EquipTransmogInfo { ItemID = legendId, IsEnhance = false });
                    }
                }

                data.UnlockedTransmogDict[equipmentType] = transmogSet;
            }
        }
        for (int heroIndex = 0; heroIndex < data.HeroSaveDatas.Length; heroIndex++)
        {
            var heroSaveData = data.HeroSaveDatas[heroIndex];
            if (heroSaveData == null)
            {
                continue;
            }

            // Nullness is recorded before padding, so the default unlocks (challenge 0 and
            // function 8) apply only to arrays created here. An existing short array is padded
            // with false instead.
            bool wasMissingChallenges = heroSaveData.UnlockedChallengeTypes == null;
            bool wasMissingFunctions = heroSaveData.UnlockedFunctionTypes == null;
            EnsureBoolArray(ref heroSaveData.UnlockedChallengeTypes, 7, false);
            EnsureBoolArray(ref heroSaveData.UnlockedFunctionTypes, 9, false);
            if (wasMissingChallenges)
            {
                heroSaveData.UnlockedChallengeTypes[0] = true;
            }

            if (wasMissingFunctions)
            {
                heroSaveData.UnlockedFunctionTypes[8] = true;
            }

            heroSaveData.EquipTransmogDict ??= new Dictionary<EquipmentSlotType, EquipTransmogInfo>();
            // Every slot type below the EquipmentSlotTypeMax sentinel gets an entry with ItemID -1
            // if it has none.
            for (int slotValue = 0; slotValue < (int)EquipmentSlotType.EquipmentSlotTypeMax; slotValue++)
            {
                EquipmentSlotType slotType = (EquipmentSlotType)slotValue;
                if (!heroSaveData.EquipTransmogDict.ContainsKey(slotType))
                {
                    heroSaveData.EquipTransmogDict[slotType] = new EquipTransmogInfo
                    {
                        ItemID = -1,
                        IsEnhance = false
                    };
                }
            }

            var idleOptionInfo = heroSaveData.IdleOptionInfo;
            idleOptionInfo.ItemFilterRules ??= new List<ItemFilterRule>();
            // Each old rule's AffixFilterIds is padded to two entries with -1, and the rule is
            // written back into the list.
            for (int i = 0; i < idleOptionInfo.ItemFilterRules.Count; i++)
            {
                var rule = idleOptionInfo.ItemFilterRules[i];
                EnsureIntArray(ref rule.AffixFilterIds, 2, -1);
                idleOptionInfo.ItemFilterRules[i] = rule;
            }
            EnsureIntArray(ref idleOptionInfo.StoneLevelFilters, 3, 0);
            EnsureBoolArray(ref idleOptionInfo.StoneTypeFilters, 3, true);
            EnsureBoolArray(ref idleOptionInfo.MaterialFilters, 12, true);
            idleOptionInfo.FilterRules ??= new List<FilterRule>();

            // Performs the same one-time conversion as the 1.2.6 migration. Because the old list
            // was made non-null above, it is always cleared afterwards.
            var filterManager = new FilterManager();
            if (idleOptionInfo.ItemFilterRules != null)
            {
                if (idleOptionInfo.FilterRules.Count == 0)
                {
                    idleOptionInfo.FilterRules.AddRange(filterManager.MigrateFromOldFormat(
                        idleOptionInfo.ItemFilterRules,
                        idleOptionInfo.StoneLevelFilters,
                        idleOptionInfo.StoneTypeFilters,
                        idleOptionInfo.MaterialFilters));
                }
                idleOptionInfo.ItemFilterRules.Clear();
            }

            // The loop walks backwards so RemoveAt does not shift rules that are still unvisited.
            // Each rule is normalized and then dropped unless its item type counts as an advanced
            // rule type.
            for (int i = idleOptionInfo.FilterRules.Count - 1; i >= 0; i--)
            {
                var rule = idleOptionInfo.FilterRules[i];
                filterManager.NormalizeRule(ref rule);
                if (!filterManager.IsAdvancedRuleItemType(rule.ItemType))
                {
                    idleOptionInfo.FilterRules.RemoveAt(i);
                }
                else
                {
                    idleOptionInfo.FilterRules[i] = rule;
                }
            }
            // Caps the list at 99 rules by trimming from the end; for example, 120 rules lose the
            // last 21.
            while (idleOptionInfo.FilterRules.Count > 99)
            {
                idleOptionInfo.FilterRules.RemoveAt(idleOptionInfo.FilterRules.Count - 1);
            }
            data.HeroSaveDatas[heroIndex].IdleOptionInfo = idleOptionInfo;
        }

        RestoreStoneRepository(data);
    }

    /// <summary>
    /// Always replaces the stone repository with a fresh 24-slot inventory. Empty slots and slots
    /// with no positive amount are dropped. Pet materials are moved into shared currency counts,
    /// and any other item keeps its index if that index is below both old and new sizes. For
    /// example, a stone in old slot 30 is dropped, while a pet material in slot 30 is still
    /// converted.
    /// </summary>
    private void RestoreStoneRepository(GameSaveData data)
    {
        data.SharedCurrencyDict ??= new Dictionary<SharedCurrencyType, int>();

        var oldRepository = data.StoneRepository;
        data.StoneRepository = new Inventory(24, InventoryType.StoneRepository);
        if (oldRepository == null || oldRepository.Slots == null)
        {
            return;
        }

        int capacity = Math.Min(oldRepository.Slots.Length, data.StoneRepository.Slots.Length);
        for (int i = 0; i < oldRepository.Slots.Length; i++)
        {
            var oldSlot = oldRepository.Slots[i];
            if (oldSlot == null || oldSlot.Item == null || oldSlot.Amount <= 0)
            {
                continue;
            }

            if (TryGetPetMaterialCurrency(oldSlot.Item.ItemID, out var currencyType))
            {
                // Adds the stack to the current amount from GetSharedCurrency, so several slots of
                // the same material add up.
                data.SharedCurrencyDict[currencyType] = data.GetSharedCurrency(currencyType) + oldSlot.Amount;
                continue;
            }

            if (i >= capacity)
            {
                continue;
            }

            var newSlot = data.StoneRepository.Slots[i];
            newSlot.Item = oldSlot.Item;
            newSlot.Amount = oldSlot.Amount;
            data.StoneRepository.ItemCount++;
        }
    }

    /// <summary>
    /// Maps each of the nine pet material item ids to its currency type. Any other id yields None
    /// and false.
    /// </summary>
    private bool TryGetPetMaterialCurrency(int itemId, out SharedCurrencyType currencyType)
    {
        if (itemId == ItemDB.PetGrowthMaterialLow) { currencyType = SharedCurrencyType.PetGrowthMaterialLow; return true; }
        if (itemId == ItemDB.PetGrowthMaterialMiddle) { currencyType = SharedCurrencyType.PetGrowthMaterialMiddle; return true; }
        if (itemId == ItemDB.PetGrowthMaterialHigh) { currencyType = SharedCurrencyType.PetGrowthMaterialHigh; return true; }
        if (itemId == ItemDB.PetPropertyMaterialLow) { currencyType = SharedCurrencyType.PetPropertyMaterialLow; return true; }
        if (itemId == ItemDB.PetPropertyMaterialMiddle) { currencyType = SharedCurrencyType.PetPropertyMaterialMiddle; return true; }
        if (itemId == ItemDB.PetPropertyMaterialHigh) { currencyType = SharedCurrencyType.PetPropertyMaterialHigh; return true; }
        if (itemId == ItemDB.PetPassiveMaterialLow) { currencyType = SharedCurrencyType.PetPassiveMaterialLow; return true; }
        if (itemId == ItemDB.PetPassiveMaterialMiddle) { currencyType = SharedCurrencyType.PetPassiveMaterialMiddle; return true; }
        if (itemId == ItemDB.PetPassiveMaterialHigh) { currencyType = SharedCurrencyType.PetPassiveMaterialHigh; return true; }
        currencyType = SharedCurrencyType.None;
        return false;
    }

    /// <summary>
    /// Only grows arrays and never trims them. Null becomes a new array filled with the default,
    /// and a shorter array keeps its values and gets the default in the new tail. For example, [5]
    /// with length 3 and default -1 becomes [5, -1, -1].
    /// </summary>
    private void EnsureIntArray(ref int[] values, int length, int defaultValue)
    {
        if (values == null)
        {
            values = new int[length];
            Array.Fill(values, defaultValue);
            return;
        }
        if (values.Length >= length)
        {
            return;
        }
        int oldLength = values.Length;
        Array.Resize(ref values, length);
        for (int i = oldLength; i < values.Length; i++)
        {
            values[i] = defaultValue;
        }
    }

    /// <summary>
    /// Works the same as EnsureIntArray for bool arrays: null is created and filled, short arrays
    /// are padded with the default, and longer ones are kept.
    /// </summary>
    private void EnsureBoolArray(ref bool[] values, int length, bool defaultValue)
    {
        if (values == null)
        {
            values = new bool[length];
            Array.Fill(values, defaultValue);
            return;
        }
        if (values.Length >= length)
        {
            return;
        }
        int oldLength = values.Length;
        Array.Resize(ref values, length);
        for (int i = oldLength; i < values.Length; i++)
        {
            values[i] = defaultValue;
        }
    }
    
    /// <summary>
    /// Compares versions numerically part by part, so "1.10" ranks above "1.9". When all shared
    /// parts are equal, the one with more parts ranks higher, so "1.0.0" ranks above "1.0". A
    /// non-numeric part makes int.Parse throw, and a null version throws at Split.
    /// </summary>
    private int CompareVersions(string version1, string version2)
    {
        string[] v1 = version1.Split('.');
        string[] v2 = version2.Split('.');
        
        for (int i = 0; i < Mathf.Min(v1.Length, v2.Length); i++)
        {
            int part1 = int.Parse(v1[i]);
            int part2 = int.Parse(v2[i]);
            
            if (part1 != part2)
            {
                return part1.CompareTo(part2);
            }
        }
        
        return v1.Length.CompareTo(v2.Length);
    }
    private void CreateBackup()
    {
        // The timestamp has second resolution, so two saves in the same second write the same
        // backup file, and overwrite is set to allow that.
        string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        string backupPath = backupPrefix + timestamp + ".dat";
        File.Copy(savePath, backupPath, true);
    }
    
    private void ManageBackups()
    {
        // Sorted oldest first, so taking from the front removes all but the ten newest backups.
        var backups = Directory.GetFiles(Application.persistentDataPath, "gamesave_backup_*.dat")
            .Select(f => new FileInfo(f))
            .OrderBy(f => f.LastWriteTime)
            .ToList();
            
        if (backups.Count > 10)
        {
            foreach (var oldBackup in backups.Take(backups.Count - 10))
            {
                oldBackup.Delete();
            }
        }
    }

    /// <summary>
    /// Lets through only the types a save holds: the game's own, and the system's primitives,
    /// strings, enums and generic collections of them. Any other type named in the file stops the
    /// load, as a damaged file does.
    /// </summary>
    private sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A name that does not resolve to a type is rejected in the same way as a disallowed
            // one.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsSaveType(type))
            {
                throw new SerializationException("Type not allowed in a save: " + typeName);
            }
            return type;
        }

        private static bool IsSaveType(Type type)
        {
            // An array is judged by its element type, recursively, so jagged arrays are checked
            // down to their innermost element.
            if (type.IsArray)
            {
                return IsSaveType(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                // A generic type passes only if it is defined in the game's assembly or in
                // System.Collections.Generic and every type argument passes too. For example,
                // Dictionary<EquipmentType, List<int>> passes because an enum, int and List<int>
                // all pass.
                return (type.Assembly == typeof(GameSaveData).Assembly || type.Namespace == "System.Collections.Generic")
                    && type.GetGenericArguments().All(IsSaveType);
            }
            // Any enum is accepted whatever assembly defines it. DateTime has to be allowed
            // because each save stores its save time.
            return type.Assembly == typeof(GameSaveData).Assembly || type.IsPrimitive || type.IsEnum
                || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan);
        }
    }
}
