/*
 * Runs one polish craft on the item in the given slot with the selected craft material, then pays
 * for it. Any selected dust currency is spent by a generated amount. Skill-stone upgrade materials
 * are paid as shared currency, and any other material as one item from its stored slot. Afterwards
 * dust is switched off when it can no longer be picked or afforded, mission and guidance progress
 * is recorded, the polish count rises, and UI events report the changed slot.
 */
using UnityEngine;
using QFramework;

public class PolishItemCommand : AbstractCommand
{
    public InventorySlot PolishItemInventorySlot;
    
    public PolishItemCommand(InventorySlot inventorySlot)
    {
        PolishItemInventorySlot = inventorySlot;
    }

    protected override void OnExecute()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var craftSystem = this.GetSystem<CraftSystem>();
        var questSystem = this.GetSystem<QuestSystem>();
        var inventoryType = PolishItemInventorySlot.InventoryType;
        var normalEquipment = PolishItemInventorySlot.Item;
        var itemConfig = itemManageSystem.GetItemConfig(normalEquipment.ItemID);

        // Only potions and eggs get a guidance topic, taken before the craft and passed to Crafted
        // at the end.
        var guidanceCraftTopic = normalEquipment is Potion || normalEquipment is Egg
            ? GuidanceProgressStore.Describe(normalEquipment)
            : null;

        //精锻极品装备
        craftSystem.PolishItem(normalEquipment, itemConfig,
            playerModel.CraftInfo.CraftMaterialId);

        //消耗灰烬货币
        if (playerModel.CraftInfo.CurrentDustCurrencyID != -1)
        {
            var useAmount = craftSystem.GenerateDustConsumeAmount();
            itemManageSystem.ModifySharedCurrency(itemManageSystem.GetItemConfig(playerModel.CraftInfo.CurrentDustCurrencyID).CurrencyType,
                -useAmount);
        }
        if (playerModel.CraftInfo.CraftMaterialId >= ItemDB.SkillStoneUpgradeMaterialLv1
            && playerModel.CraftInfo.CraftMaterialId <= ItemDB.SkillStoneUpgradeMaterialLv3)
        {
            // Each id in the upgrade-material range becomes a shared currency type by its offset
            // from the Lv1 id, and one unit of it is spent.
            itemManageSystem.ModifySharedCurrency((SharedCurrencyType)(23 + playerModel.CraftInfo.CraftMaterialId - ItemDB.SkillStoneUpgradeMaterialLv1),
                -1);
        }
        else
        {
            //消耗精锻材料道具
            itemManageSystem.ConsumeItem(playerModel.CraftInfo.CraftMaterialIndex, playerModel.CraftInfo.craftMaterialInventoryType, 1);
            // When the consumed stack is used up, the next slot holding the same material is found
            // and selected for later crafts.
            if (itemManageSystem.GetInventory(playerModel.CraftInfo.craftMaterialInventoryType).Slots[playerModel.CraftInfo.CraftMaterialIndex].Item == null)
            {
                //材料没了，自动选择下一个材料
                var newMaterialSlot = itemManageSystem.GetMaterialSlotIndex(playerModel.CraftInfo.CraftMaterialId);
                craftSystem.SetCraftMaterial(newMaterialSlot);
            }
        }

        // 货币不够，设置取消拾取灰烬了
        if (!craftSystem.CanPickDust() || !craftSystem.IsDustEnough(playerModel.CraftInfo.CurrentDustCurrencyID))
            craftSystem.SetDust(-1);

        questSystem.TryCompleteMission(QuestType.PolishItem);

        if (normalEquipment is Equipment && !(normalEquipment is Potion))
        {
            GuidanceProgressStore.Complete(GuidanceTopic.EquipmentCraft, null);
        }

        GuidanceProgressStore.Crafted(normalEquipment, guidanceCraftTopic);

        SystemManager.instance.steamAchievement.IncreasePolishCnt();
        //继续精锻极品装备
        this.SendEvent<InventorySlotModifyEvent>(new InventorySlotModifyEvent(inventoryType, PolishItemInventorySlot.SlotIdx, 0));
        if (!playerModel.IsRightClickCraft)
            this.SendEvent<CraftItemModifyEvent>(new CraftItemModifyEvent(PolishItemInventorySlot.SlotIdx,
                CraftItemType.Item));
    }
}
