/// <summary>
/// Holds what the pointer is currently over or carrying in the interface, with null or -1 meaning
/// nothing.
/// </summary>
public class MouseData
{
    public InventorySlotView InventorySlotViewMouseOver;
    public SkillSlotView SkillSlotViewMouseOver;
    public SkillStone SkillStoneStoneToPickSkill;
    public SupportGem SupportGemToPick;
    public bool IsPickingSkill;
    public int MouseOverDeployPosition;
    public int MouseOverTicketId;
    public bool IsDragInventoryItem, CanSoldItem;
    public AttackProgressBar AttackProgressBarOver;
    public BuffView BuffViewOver;
    public MouseData()
    {
        InventorySlotViewMouseOver = null;
        SkillSlotViewMouseOver = null;
        SkillStoneStoneToPickSkill = null;
        SupportGemToPick = null;
        // -1 marks no deploy position under the pointer; the ticket id uses the same convention.
        MouseOverDeployPosition = -1;
        IsPickingSkill = false;
        // IsDragInventoryItem and CanSoldItem are not set here and stay false.
        MouseOverTicketId = -1;
        AttackProgressBarOver = null;
        BuffViewOver = null;
    }
}
