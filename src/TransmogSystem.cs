/*
 * Manages the equipment looks a hero can wear. Unlocked looks live in the save's
 * UnlockedTransmogDict, keyed by EquipmentType. Looks applied to the selected hero live in that
 * hero's EquipTransmogDict, keyed by slot. GetUnlockedTransmogs first repairs the unlocked
 * dictionary in place and then filters it against the item database, while SetPlayerOutfit and
 * ClearTransmog write the selected hero's data and announce the change by events. OnInit caches
 * both models, and the instance methods rely on it having run.
 */
using QFramework;
using System.Collections.Generic;
using System.Linq;

public class TransmogSystem : AbstractSystem
{
    private GameCoreModel _GameCoreModel;
    private PlayerModel _PlayerModel;
    protected override void OnInit()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    /// <summary>
    /// Moves each entry filed under the wrong key into the bucket named by its item config's
    /// EquipmentType, creating that bucket if needed. Entries with out-of-range IDs or
    /// non-equipment items stay where they are.
    /// </summary>
    public static void RepairUnlockedCategories(Dictionary<EquipmentType, HashSet<EquipTransmogInfo>> unlocked, IList<ItemConfigSO> items)
    {
        // Both loops walk ToList snapshots because the dictionary gains keys and the sets lose
        // entries inside them, which would make live enumeration throw.
        foreach (var kv in unlocked.ToList())
        {
            var correctCategory = kv.Key;
            foreach (var info in kv.Value.ToList())
            {
                if (info.ItemID < 0 || info.ItemID >= items.Count)
                {
                    continue;
                }
                if (items[info.ItemID] is not EquipmentConfigSO equipmentConfigSO)
                {
                    continue;
                }
                var itemCategory = equipmentConfigSO.EquipmentType;
                if (itemCategory == correctCategory)
                {
                    continue;
                }
                if (!unlocked.TryGetValue(itemCategory, out var bucket))
                {
                    unlocked[itemCategory] = bucket = new HashSet<EquipTransmogInfo>();
                }
                bucket.Add(info);
                kv.Value.Remove(info);
            }
        }
    }
    public List<EquipTransmogInfo> GetUnlockedTransmogs(EquipmentType type)
    {
        var unlocked = _GameCoreModel.GameSaveData.UnlockedTransmogDict;
        var items = this.GetModel<GameDBModel>().ItemDB.Items;
        // The repair changes the saved dictionary itself. After it, unlocked[type] throws
        // KeyNotFoundException if no bucket exists for type.
        RepairUnlockedCategories(unlocked, items);
        return unlocked[type].Where(info => {
            // IDs -1 and -2 pass without an item lookup, and ClearTransmog writes -1.
            if (info.ItemID == -1 || info.ItemID == -2)
            {
                return true;
            }
            else if (info.ItemID < 0 || info.ItemID >= items.Count)
            {
                return false;
            }
            if (items[info.ItemID] is EquipmentConfigSO  equipmentConfigSO && equipmentConfigSO.EquipmentType == type)
            {
                // A plain look needs ItemIcon, and an enhanced look needs EnhanceItemIcon.
                if (!info.IsEnhance)
                {
                    return equipmentConfigSO.ItemIcon != null;
                }
                else
                {
                    return !equipmentConfigSO.IsLegendary && equipmentConfigSO.EnhanceItemIcon != null; //阻止传奇装备变身
                }
            }
            return false;
        }).ToList();
    }
    public void SetPlayerOutfit(Dictionary<PlayerPartType, int> playerPartDict, Dictionary<EquipmentSlotType, EquipTransmogInfo> equipTransmogDict)
    {
        // New dictionaries are built from the arguments, so later edits to the caller's
        // dictionaries don't reach the save.
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PlayerPartDict = new Dictionary<PlayerPartType, int>(playerPartDict);
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>(equipTransmogDict);
        this.SendEvent<PlayerOutfitSetEvent>();
        this.SendEvent<PlayerAppearanceSetEvent>();
    }
    
    public void ClearTransmog()
    {
        var currentTransmogDict = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].EquipTransmogDict;
        // Keys are copied to a list first, and then every slot already present is set to ItemID
        // -1. Only PlayerOutfitSetEvent is sent, not PlayerAppearanceSetEvent.
        var equipTypes = currentTransmogDict.Keys.ToList();
        for (int i = 0; i < equipTypes.Count; i++)
        {
            currentTransmogDict[equipTypes[i]] = new EquipTransmogInfo { ItemID = -1, IsEnhance = false };
        }
        this.SendEvent<PlayerOutfitSetEvent>();
    }
    public EquipmentType GetTransmogEquipmentType(EquipmentSlotType equipmentSlotType)
    {
        // Weapon and offhand report the type of the item in the matching slot of equipment
        // inventory 0, indexed by the slot enum's value, when it holds an item and IsAvaliable is
        // true. Armour slots map directly, and anything else yields Weapon_None.
        switch (equipmentSlotType)
        {
            case EquipmentSlotType.Weapon:
                var weaponSlot = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots[(int)EquipmentSlotType.Weapon] as EquipmentSlot;
                if (weaponSlot.Item != null && weaponSlot.IsAvaliable)
                {
                    return (weaponSlot.Item as Equipment).EquipmentType;
                }
                break;
            case EquipmentSlotType.Offhand:
                var offhandSlot = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots[(int)EquipmentSlotType.Offhand] as EquipmentSlot;
                if (offhandSlot.Item != null && offhandSlot.IsAvaliable)
                {
                    return (offhandSlot.Item as Equipment).EquipmentType;
                }
                break;
            case EquipmentSlotType.Helmet:
                return EquipmentType.Helmet;
            case EquipmentSlotType.Chest:
                return EquipmentType.Chest;
            case EquipmentSlotType.Legs:
                return EquipmentType.Legs;
            case EquipmentSlotType.Boots:
                return EquipmentType.Boots;
            case EquipmentSlotType.Gloves:
                return EquipmentType.Gloves;
            case EquipmentSlotType.Cloak:
                return EquipmentType.Cloak;
        }
        return EquipmentType.Weapon_None;

    }
}
