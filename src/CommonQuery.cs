/*
 * Read-only QFramework queries over the save data, the inventories and player stats. Each query
 * pulls from GameCoreModel, PlayerModel, ItemManageSystem or InfoSystem in OnDo, and any parameter
 * is passed through the constructor into a public field. HeroSaveQuery resolves the hero save for
 * the selected slot, and DeployUnitTypeQuery and PlayerLevelQuery build on it by sending it
 * themselves.
 */
using System.Collections.Generic;
using QFramework;
using static GameSaveData;

public class ActiveSaveCountQuery : AbstractQuery<int>
{
    protected override int OnDo()
    {
        int count = 0;
        var gameSaveData = this.GetModel<GameCoreModel>().GameSaveData;
        // Empty save slots are null entries in HeroSaveDatas; only filled ones are counted.
        for(int i = 0; i < gameSaveData.HeroSaveDatas.Length; i++)
        {
            if(gameSaveData.HeroSaveDatas[i] != null)
            {
                count++;
            }
        }
        return count;
    }
}

public class CraftMaterialsQuery : AbstractQuery<Dictionary<int,int>>
{
    protected override Dictionary<int, int> OnDo()
    {
        var playerInventory = this.GetSystem<ItemManageSystem>();
        var slots = playerInventory.GetInventory(InventoryType.Inventory).Slots;
        // All twelve keys start at 0, so callers get an entry for each material even when the
        // player holds none.
        var materialsDict = new Dictionary<int, int>
        {
            { ItemDB.MagicStone, 0 },
            { ItemDB.RefineStone, 0},
            { ItemDB.MysticalStone, 0},
            { ItemDB.LuckyStone,0},
            { ItemDB.AscensionStone,0},
            { ItemDB.CuttingStone, 0},
            { ItemDB.BlendingStone,0},
            { ItemDB.ChaosStone,0},
            { ItemDB.PerfectBlendStone,0},
            { ItemDB.AdvanChaosStone,0},
            { ItemDB.MirrorStone,0},
            { ItemDB.LegancyStatsModifyStone,0},
        };

        for (int i = 0; i < slots.Length; i++)
        {
            var item = slots[i].Item;
            if (item != null && playerInventory.GetItemConfig(item.ItemID).Type == ItemType.CraftCurrency)
            {
                // Craft currencies outside this fixed set are skipped rather than added as new
                // keys.
                if (materialsDict.ContainsKey(item.ItemID))
                {
                    materialsDict[item.ItemID] += slots[i].Amount;
                }
            }
        }

        // Totals from both inventories are summed: 3 MagicStone in the inventory plus 5 in the
        // stone repository gives 8.
        var stoneSlots = playerInventory.GetInventory(InventoryType.StoneRepository).Slots;
        for (int i = 0; i < stoneSlots.Length; i++)
        {
            var item = stoneSlots[i].Item;
            if (item != null && playerInventory.GetItemConfig(item.ItemID).Type == ItemType.CraftCurrency)
            {
                if (materialsDict.ContainsKey(item.ItemID))
                {
                    materialsDict[item.ItemID] += stoneSlots[i].Amount;
                }
            }
        }

        return materialsDict;
    }
}

/// <summary>
/// Relies on the six currencies after each base enum value being consecutive: slots 0-5 from
/// NormalBraveDust, 6-11 from AdvancedBraveDust.
/// </summary>
public class DustMaterialsAmountQuery : AbstractQuery<int[]>
{
    protected override int[] OnDo()
    {
        int[] materialAmounts = new int[12];
        var gameSaveData = this.GetModel<GameCoreModel>().GameSaveData;
        // 杂质
        for (int i = 0; i < 6; i++)
        {
            materialAmounts[i] = gameSaveData.GetSharedCurrency(SharedCurrencyType.NormalBraveDust + i);
        }
        // 精华
        for (int i = 0; i < 6; i++)
        {
            // Example: i = 1 reads AdvancedBraveDust + 1 into slot 7.
            materialAmounts[i + 6] = gameSaveData.GetSharedCurrency(SharedCurrencyType.AdvancedBraveDust + i);
        }
        return materialAmounts;
    }
}

public class SharedCurrencyAmountQuery : AbstractQuery<int>
{
    public SharedCurrencyType SharedCurrencyType;

    public SharedCurrencyAmountQuery(SharedCurrencyType sharedCurrencyType)
    {
        SharedCurrencyType = sharedCurrencyType;
    }

    protected override int OnDo()
    {
        return this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType);
    }
}

public class DeployUnitTypeQuery : AbstractQuery<DeployUnitType>
{
    public int DeployPosition;

    public DeployUnitTypeQuery(int deployPosition)
    {
        DeployPosition = deployPosition;
    }

    protected override DeployUnitType OnDo()
    {
        // Searches the selected hero's deploy positions; the first index holding the requested
        // position becomes the result.
        var deployPositions = this.SendQuery(new HeroSaveQuery()).DeployPositions;
        for (int i = 0; i < deployPositions.Length; i++)
        {
            if (deployPositions[i] == DeployPosition)
            {
                // The array index is cast straight to the enum: if DeployPositions is {4, 7, ...}
                // and DeployPosition is 7, the result is (DeployUnitType)1.
                return (DeployUnitType)i;
            }
        }
        return DeployUnitType.None;
    }
}

public class HeroSaveQuery : AbstractQuery<HeroSaveData>
{
    protected override HeroSaveData OnDo()
    {
        // SelectSaveIdx picks the slot; since slots can hold null, the result is null when the
        // selected slot is empty.
        return this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[this.GetModel<PlayerModel>().SelectSaveIdx];
    }
}

public class PlayerLevelQuery : AbstractQuery<int>
{
    protected override int OnDo()
    {
        // Goes through HeroSaveQuery, so the selected slot has to hold a save.
        return this.SendQuery(new HeroSaveQuery()).HeroLevel.CurLevel;
    }
}

public class PlayerStatsQuery : AbstractQuery<int>
{
    public StatsType QueryStats;

    public PlayerStatsQuery(StatsType statsType)
    {
        QueryStats = statsType;
    }

    protected override int OnDo()
    {
        // The value comes from InfoSystem's computed player stats, not from the save data.
        return this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(QueryStats);
    }
}
