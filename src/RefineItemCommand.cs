/*
 * Runs one refine craft on the item in the given slot with the selected material. It then consumes
 * one of that material from whatever slot GetMaterialSlotIndex finds for the material's id. If the
 * item can still be refined, the same stats entry is selected again so repeated refines keep
 * working on it. The refine count, guidance progress, and the slot and craft-item events follow.
 */
using UnityEngine;
using QFramework;

public class RefineItemCommand : AbstractCommand
{ 
    public InventorySlot RefineItemInventorySlot;
    
    public RefineItemCommand(InventorySlot inventorySlot)
    {
        RefineItemInventorySlot = inventorySlot;
    }
    
    protected override void OnExecute()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var craftSystem = this.GetSystem<CraftSystem>();
        var inventoryType = RefineItemInventorySlot.InventoryType;
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var normalEquipment = RefineItemInventorySlot.Item;

        // Only potions and eggs get a guidance topic, read before the craft runs.
        var guidanceCraftTopic = normalEquipment is Potion || normalEquipment is Egg
            ? GuidanceProgressStore.Describe(normalEquipment)
            : null;

        //精炼普通装备
        craftSystem.RefineItem(normalEquipment, playerModel.CraftInfo.CraftMaterialId);
        //消耗精炼材料道具
        var materialSlot = itemManageSystem.GetMaterialSlotIndex(playerModel.CraftInfo.CraftMaterialId);
        itemManageSystem.ConsumeItem(materialSlot.SlotIdx, materialSlot.InventoryType, 1);
        //继续精炼原生意词条
        if (craftSystem.CanCraftItemInMode(normalEquipment, CraftMode.Refine))
            craftSystem.SetStatsEntryIndex(playerModel.CraftInfo.StatsEntryIndex);
        
        SystemManager.instance.steamAchievement.IncreaseRefineCnt();

        GuidanceProgressStore.Crafted(normalEquipment, guidanceCraftTopic);

        this.SendEvent<InventorySlotModifyEvent>(new InventorySlotModifyEvent(inventoryType, RefineItemInventorySlot.SlotIdx, 0));
        this.SendEvent<CraftItemModifyEvent>(new CraftItemModifyEvent(RefineItemInventorySlot.SlotIdx, CraftItemType.Item));
    }
}
