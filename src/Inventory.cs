/*
 * Holds a fixed array of slots for one inventory kind, and the constructor shapes those slots by
 * type. Equipment and potion inventories get EquipmentSlot entries tagged with a slot type. Skill,
 * support gem and pet inventories limit which item type each slot accepts. The stone repository
 * pins each slot to one item id and lifts its stack limit. Slots keep InventoryIdx 0 until
 * SetInventoryIdx copies the inventory's index into each of them.
 */
#nullable enable
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class Inventory
{
    /// <summary>
    /// Equals the number of ids listed for the stone repository; a StoneRepository built with more
    /// slots throws when the constructor runs out of ids.
    /// </summary>
    public const int StoneRepositorySize = 24;
    /// <summary>
    /// The constructor fills every entry, and the ! operators in this class rely on that.
    /// </summary>
    public InventorySlot?[] Slots;

    public int ItemCount;

    public InventoryType Type;
    public int InventoryIdx;

    public Inventory(int size, InventoryType type)
    {
        ItemCount = 0;
        Type = type;

        if (type == InventoryType.Equipment)
        {
            Slots = new EquipmentSlot[size];
            for (var i = 0; i < Slots.Length; i++)
            {
                // Indices 0 to 11 are cast straight to EquipmentSlotType values; every later
                // index, such as 12 or 13, becomes a Ring slot.
                Slots[i] = new EquipmentSlot(this, i);
                // 0~11
                if (i < 12)
                    ((EquipmentSlot)Slots[i])!.EquipmentSlotType = (EquipmentSlotType)i;
                else
                    ((EquipmentSlot)Slots[i])!.EquipmentSlotType = EquipmentSlotType.Ring;
            }
        }
        else
        {
            Slots = new InventorySlot[size];
            for (var i = 0; i < Slots.Length; i++)
                Slots[i] = new InventorySlot(this, i);
        }


        if (type == InventoryType.SkillEquip)
            for (var i = 0; i < Slots.Length; i++)
                Slots[i]!.AllowedItemTypes.Add(ItemType.SkillStone);

        if (type == InventoryType.SupportGem)
            for (var i = 0; i < Slots.Length; i++)
                Slots[i]!.AllowedItemTypes.Add(ItemType.SupportGem);

        if (type == InventoryType.Potion)
        {
            // A Potion inventory first goes through the plain-slot branch above, then this array
            // replaces it; slot i gets type 13 + i, so two slots use 13 and 14.
            Slots = new EquipmentSlot[size];
            for (var i = 0; i < Slots.Length; i++)
            {
                Slots[i] = new EquipmentSlot(this, i);
                ((EquipmentSlot)Slots[i]!).EquipmentSlotType = (EquipmentSlotType)(13 + i);
            }
        }

        if (type == InventoryType.PetBattle || type == InventoryType.PetExpedition)
            for (var i = 0; i < Slots.Length; i++)
                Slots[i]!.AllowedItemTypes.Add(ItemType.Pet);

        if (type == InventoryType.StoneRepository)
        {
            var reqItemIds = new[]
            {
                ItemDB.MagicStoneFragment, ItemDB.RefineStoneFragment, ItemDB.LuckyStoneFragment, ItemDB.MagicStone,
                ItemDB.MysticalStone, ItemDB.RefineStone, ItemDB.AscensionStone, ItemDB.ChaosStone, ItemDB.CuttingStone,
                ItemDB.BlendingStone, ItemDB.PerfectBlendStone, ItemDB.AdvanChaosStone, ItemDB.LuckyStone,
                ItemDB.MirrorStone, ItemDB.LegancyStatsModifyStone,
                ItemDB.PetGrowthMaterialLow, ItemDB.PetGrowthMaterialMiddle, ItemDB.PetGrowthMaterialHigh,
                ItemDB.PetPropertyMaterialLow, ItemDB.PetPropertyMaterialMiddle, ItemDB.PetPropertyMaterialHigh,
                ItemDB.PetPassiveMaterialLow, ItemDB.PetPassiveMaterialMiddle, ItemDB.PetPassiveMaterialHigh
            };

            // Slot i accepts only reqItemIds[i], in list order, with no stack size limit.
            for (var i = 0; i < Slots.Length; i++)
            {
                Slots[i]!.IsIgnoreStackSize = true;
                Slots[i]!.IsReqItemID = true;
                Slots[i]!.ReqItemId = reqItemIds[i];
            }
        }
    }

    public void SetInventoryIdx(int idx)
    {
        InventoryIdx = idx;
        // Each slot carries its own copy of the index, so all of them are updated along with the
        // field.
        for (var i = 0; i < Slots.Length; i++)
            Slots[i]!.InventoryIdx = idx;
    }

    /// <summary>
    /// Empties the contents of every slot, but each slot's lock, allowed types and required id stay
    /// as they were.
    /// </summary>
    public void Clear()
    {
        for (var i = 0; i < Slots.Length; i++)
        {
            Slots[i]!.Item = null;
            Slots[i]!.Amount = 0;
        }
        ItemCount = 0;
    }
}
