/*
 * Turns the egg in a main-inventory slot into a pet. PetSystem picks the pet id from the egg and
 * initializes the generated pet from it. Then one egg is consumed, the pet is added, and the
 * egg-hatch guidance is marked complete.
 */
using QFramework;

public class HatchEggCommand : AbstractCommand
{
    public int SlotIndex;
    public HatchEggCommand(int slotIndx)
    {
        this.SlotIndex = slotIndx;
    }
    
    protected override void OnExecute()
    {
        var petSystem = this.GetSystem<PetSystem>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        
        Egg egg = itemManageSystem.GetInventory(InventoryType.Inventory).Slots[SlotIndex].Item as Egg;
        int petId = petSystem.GeneratePetId(egg);
        Pet pet = itemManageSystem.GenerateItem(petId) as Pet;
        petSystem.InitPet(pet, egg);
        itemManageSystem.ConsumeItem(SlotIndex, InventoryType.Inventory, 1);
        itemManageSystem.AddItem(pet, 1, InventoryType.Inventory);
        GuidanceProgressStore.Complete(GuidanceTopic.EggHatch, null);
    }
}
