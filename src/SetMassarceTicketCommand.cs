/*
 * Selects the main-inventory ticket at TicketIndex for Massarce mode, or clears the selection when
 * the index is -1. Each change moves the inventory slot lock from the previously selected index to
 * the new one, with -1 as the new index on clearing. The model stores a new MassarceTicket built
 * from the slot's ticket. The event carries the slot's own ticket, or null after a clear.
 */
using QFramework;

public class SetMassarceTicketCommand : AbstractCommand
{
    public int TicketIndex;

    public SetMassarceTicketCommand(int ticketIndex)
    {
        TicketIndex = ticketIndex;
    }

    protected override void OnExecute()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        // Clear ticket
        if (TicketIndex == -1)
        {
            playerModel.MassarceModeInfo.MassarceTicket = null;
            var lastTicketSlotIdx = playerModel.MassarceModeInfo.SelectedTicketIndex;
            playerModel.MassarceModeInfo.SelectedTicketIndex = -1;
            itemManageSystem.ModifyLockedSlotIndex(-1, lastTicketSlotIdx, InventoryType.Inventory, InventoryType.Inventory);
            // 此处传null
            this.SendEvent(new MassarceTicketModifyEvent(null));
        }
        else
        {
            var lastTicketSlotIdx = playerModel.MassarceModeInfo.SelectedTicketIndex;
            playerModel.MassarceModeInfo.SelectedTicketIndex = TicketIndex;
            itemManageSystem.ModifyLockedSlotIndex(TicketIndex, lastTicketSlotIdx, InventoryType.Inventory, InventoryType.Inventory);
            var newTicket = itemManageSystem.GetInventory(InventoryType.Inventory).Slots[TicketIndex].Item as MassarceTicket;
            // Set new ticket
            playerModel.MassarceModeInfo.MassarceTicket = new MassarceTicket(newTicket);
            this.SendEvent(new MassarceTicketModifyEvent(newTicket));
        }
    }
}
