/*
 * Adds AddExp to the shared Experience currency via ItemManageSystem, then sends a
 * PlayerResourceModifyEvent for EXP announcing the change.
 */
using QFramework;

public class AddExpCommand : AbstractCommand
{
    public int AddExp;

    public AddExpCommand(int addExp)
    {
        AddExp = addExp;
    }

    protected override void OnExecute()
    {
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Experience, AddExp);
        this.SendEvent<PlayerResourceModifyEvent>(new PlayerResourceModifyEvent(ResourceType.EXP));
    }
}
