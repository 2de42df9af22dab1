/*
 * An inventory slot that admits equipment items and records which equipment slot type it is.
 */
using System;
using QFramework;
using UnityEngine;

[Serializable]
public class EquipmentSlot : InventorySlot
{
    // 初始化
    public EquipmentSlot(Inventory parent, int slotIdx) : base(parent, slotIdx)
    {
        this.AllowedItemTypes.Add(ItemType.Equipment);
    }

    // 装备槽类型
    public EquipmentSlotType EquipmentSlotType;
}
