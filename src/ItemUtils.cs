/*
 * Lookup helpers for items. One maps an equipment type to the slot it occupies. The other maps a
 * material item ID to a fixed filter index between 0 and 11.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using QFramework;
using DamageNumbersPro;

/// <summary>
/// Registered as a QFramework utility. It holds no state, so each method depends only on its
/// argument.
/// </summary>
public class ItemUtils:IUtility
{
    /// <summary>
    /// All weapon types share the Weapon slot, and all offhand types share the Offhand slot. Armor,
    /// accessories and both potions each map to their own slot. Unrecognized types fall through to
    /// EquipmentSlotTypeMax.
    /// </summary>
    public EquipmentSlotType GetEquipmentSlotType(EquipmentType equipmentType)
    {
        switch (equipmentType)
        {
            case EquipmentType.Weapon_Sword:
            case EquipmentType.Weapon_GiantSword:
            case EquipmentType.Weapon_Spear:
            case EquipmentType.Weapon_Wand:
            case EquipmentType.Weapon_Staff:
            case EquipmentType.Weapon_Bow:
            case EquipmentType.Weapon_Crossbow:
            case EquipmentType.Weapon_Hammer:
            case EquipmentType.Weapon_Stick:
            case EquipmentType.Weapon_Dagger:
            case EquipmentType.Weapon_GiantCrossbow:
            case EquipmentType.Weapon_Flail:
                {
                    return EquipmentSlotType.Weapon;

                }
            case EquipmentType.Offhand_Shield:
            case EquipmentType.Offhand_Magic:
            case EquipmentType.Offhand_Quiver:
                {
                    return EquipmentSlotType.Offhand;
                }
            case EquipmentType.Helmet:
            case EquipmentType.Chest:
            case EquipmentType.Belt:
            case EquipmentType.Legs:
            case EquipmentType.Boots:
            case EquipmentType.Gloves:
            case EquipmentType.Cloak:
            case EquipmentType.Necklace:
            case EquipmentType.Trinket:
            case EquipmentType.Ring:
            case EquipmentType.BloodPotion:
            case EquipmentType.MagicPotion:
                {
                    // The inner switch handles every type from the outer group, so the break below
                    // is reached only if a case is added to the outer list and not to this one.
                    switch (equipmentType)
                    {
                        case EquipmentType.Helmet:
                            {
                                return EquipmentSlotType.Helmet;
                            }
                        case EquipmentType.Chest:
                            {
                                return EquipmentSlotType.Chest;
                            }
                        case EquipmentType.Belt:
                            {
                                return EquipmentSlotType.Belt;
                            }
                        case EquipmentType.Legs:
                            {
                                return EquipmentSlotType.Legs;
                            }
                        case EquipmentType.Boots:
                            {
                                return EquipmentSlotType.Boots;
                            }
                        case EquipmentType.Gloves:
                            {
                                return EquipmentSlotType.Gloves;
                            }
                        case EquipmentType.Cloak:
                            {
                                return EquipmentSlotType.Cloak;
                            }
                        case EquipmentType.Necklace:
                            {
                                return EquipmentSlotType.Necklace;
                            }
                        case EquipmentType.Trinket:
                            {
                                return EquipmentSlotType.Trinket;
                            }
                        case EquipmentType.Ring:
                            {
                                return EquipmentSlotType.Ring;
                            }
                        case EquipmentType.BloodPotion:
                            {
                                return EquipmentSlotType.BloodPotion;
                            }
                        case EquipmentType.MagicPotion:
                            {
                                return EquipmentSlotType.MagicPotion;
                            }
                    }
                    break;
                }
        }
        return EquipmentSlotType.EquipmentSlotTypeMax;
    }

    /// <summary>
    /// Returns a position in a fixed order: MagicStone is 0, RefineStone is 1, and so on up to
    /// LegancyStatsModifyStone at 11. An unknown ID also returns 0, so a result of 0 by itself does
    /// not tell MagicStone apart from an unknown material.
    /// </summary>
    public int GetMaterialFilterIdx(int materialId)
    {
        if (materialId == ItemDB.MagicStone)
        {
            return 0;
        }
        if (materialId == ItemDB.RefineStone)
        {
            return 1;
        }
        if (materialId == ItemDB.LuckyStone)
        {
            return 2;
        }
        if (materialId == ItemDB.MysticalStone)
        {
            return 3;
        }
        if (materialId == ItemDB.AscensionStone)
        {
            return 4;
        }
        if (materialId == ItemDB.ChaosStone)
        {
            return 5;
        }
        if (materialId == ItemDB.CuttingStone)
        {
            return 6;
        }
        if (materialId == ItemDB.BlendingStone)
        {
            return 7;
        }
        if (materialId == ItemDB.PerfectBlendStone)
        {
            return 8;
        }
        if (materialId == ItemDB.AdvanChaosStone)
        {
            return 9;
        }
        if (materialId == ItemDB.MirrorStone)
        {
            return 10;
        }
        if (materialId == ItemDB.LegancyStatsModifyStone)
        {
            return 11;
        }
        return 0;
    }
}
