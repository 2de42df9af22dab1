/*
 * Stateless helpers for batch inventory work. They copy an inventory into a preview, test a slot's
 * equipment against sale filters, and move part or all of a stack between two slots.
 */
using UnityEngine;

public static class InventoryBatchRules
{
    public static Inventory CopyForPreview(Inventory original)
    {
        // The original's type is passed so the new slots get the same type-based setup, and
        // per-slot state is then copied over. Items and AllowedItemTypes lists are the same
        // objects as in the original, so a change to one shows in both. IsIgnoreStackSize keeps
        // the constructor's value.
        var preview = new Inventory(original.Slots.Length, original.Type);
        for (var i = 0; i < original.Slots.Length; i++)
        {
            var source = original.Slots[i];
            var target = preview.Slots[i];
            target.Item = source.Item;
            target.Amount = source.Amount;
            target.IsLocked = source.IsLocked;
            target.IsAvaliable = source.IsAvaliable;
            target.IsReqItemID = source.IsReqItemID;
            target.ReqItemId = source.ReqItemId;
            target.AllowedItemTypes = source.AllowedItemTypes;
        }
        return preview;
    }

    public static bool MatchesSale(InventorySlot slot, int category, int quality, int tierFrom, int tierTo)
    {
        // Rejects a null slot, an empty slot, a lock on the slot or on the item, and any item that
        // is not Equipment.
        if (slot is not { IsLocked: false, Item: { IsLocked: false } } || slot.Item is not Equipment equipment)
            return false;

        var supportGems = equipment.EquipmentSkill?.SupportGems;
        // Equipment whose skill holds any support gem is never matched.
        if (supportGems != null && System.Array.Exists(supportGems.Slots, s => s.Item != null))
            return false;

        // Zero means any quality; otherwise the filter is one higher than the enum value, so 1
        // selects quality 0.
        if (quality > 0 && (int)equipment.Quality != quality - 1)
            return false;

        int equipCategory;
        var type = equipment.EquipmentType;
        // Maps type values to categories: below 12 is 1, 12 to 14 is 2, 15 to 21 is 3, 22 to 24 is
        // 4, and anything higher is 5. A category filter of 0 matches all of them.
        if ((int)type < 12)
            equipCategory = 1;
        else if ((int)type <= 14)
            equipCategory = 2;
        else if ((int)type <= 21)
            equipCategory = 3;
        else if ((int)type <= 24)
            equipCategory = 4;
        else
            equipCategory = 5;

        if (category > 0 && category != equipCategory)
            return false;

        // Legend items and cloaks skip the tier check and match only a full range: tierFrom 0 or 1
        // with tierTo 7.
        if (equipment.Quality == QualityType.Legend || type == EquipmentType.Cloak)
            return (tierFrom == 0 || tierFrom == 1) && tierTo == 7;

        // The tier is inverted, so GetTier 2 gives 5, which falls inside an inclusive range of 3
        // to 6.
        var tier = 7 - equipment.GetTier();
        return tier >= tierFrom && tier <= tierTo;
    }

    /// <summary>
    /// Returns how many units moved, or 0 if nothing moved. Capacity comes only from maxStack.
    /// </summary>
    public static int MoveStack(InventorySlot source, InventorySlot target, int maxStack)
    {
        if (source == null || target == null || ReferenceEquals(source, target) ||
            source.Item == null || source.IsLocked || target.IsLocked ||
            source.Amount <= 0 || maxStack <= 0)
            return 0;

        if (target.IsReqItemID && target.ReqItemId != source.Item.ItemID)
            return 0;

        // An occupied target must hold the same id with the same lock flag. A maxStack of 1 blocks
        // all merging.
        if (target.Item != null && (maxStack == 1 ||
            target.Item.ItemID != source.Item.ItemID ||
            target.Item.IsLocked != source.Item.IsLocked))
            return 0;

        // Source 10, target 45, maxStack 50 gives min(10, 5) = 5; a target above maxStack gives 0.
        var moved = Mathf.Min(source.Amount, Mathf.Max(0, maxStack - target.Amount));
        if (moved == 0)
            return 0;

        // On a partial move into an empty slot, the target gets a clone so the two slots do not
        // share one item. A full move hands over the same object.
        target.Item = target.Item ?? (moved < source.Amount ? source.Item.CopyStack() : source.Item);
        target.Amount += moved;
        source.Amount -= moved;
        if (source.Amount == 0)
            source.Item = null;
        return moved;
    }
}
