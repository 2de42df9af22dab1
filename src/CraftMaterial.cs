/*
 * Builds a crafting material from its config, copying ID and name, with price 1.
 */
using UnityEngine;
using System;

//素材
[Serializable]
public class CraftMaterial : Item
{
    public CraftMaterial(ItemConfigSO itemConfig)
    {
        this.ItemID   = itemConfig.ItemID;
        this.ItemName = itemConfig.ItemName;
        this.Price    = 1;
    }
}
