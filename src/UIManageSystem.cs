/*
 * Tracks open UI panels. ShowPanel and HidePanel broadcast UIActiveEvent or UIInactiveEvent,
 * adjust a counter and update PlayerModel.ActivePanelSet, while two predicates sort panel types
 * into groups.
 */
using QFramework;

public struct UIActiveEvent
{
    public UIPanelType PanelType;
    public UIActiveEvent(UIPanelType panelType)
    {
        this.PanelType = panelType;
    }
}
public struct UIInactiveEvent
{
    public UIPanelType PanelType;
    public UIInactiveEvent(UIPanelType panelType)
    {
        this.PanelType = panelType;
    }
}
public class UIManageSystem : AbstractSystem
{
    /// <summary>
    /// Counts Show calls minus Hide calls, not distinct panels. Showing one type twice leaves the
    /// count at 2 but only one set entry, so HasActiveUIPanel stays true until both are hidden.
    /// </summary>
    private int _ActivePanelCnt;
    public bool HasActiveUIPanel => _ActivePanelCnt > 0;
    protected override void OnInit()
    {
        _ActivePanelCnt = 0;
    }

    public bool IsLeftUI(UIPanelType panelType)
    {
        return panelType == UIPanelType.SkillBook || panelType == UIPanelType.PetPanel
            || panelType == UIPanelType.BlackMarket || panelType == UIPanelType.BlackSmith || panelType == UIPanelType.Chest
            || panelType == UIPanelType.Shop || panelType == UIPanelType.PetExpedition
            || panelType == UIPanelType.RaidEnter || panelType == UIPanelType.PlayerInfo
            || panelType == UIPanelType.PetShop || panelType == UIPanelType.EquipmentGuide
            || panelType == UIPanelType.Transmog;
    }
    public bool IsExtraPanel(UIPanelType panelType)
    {
        return panelType == UIPanelType.PetDetail || panelType == UIPanelType.SkillPick || panelType == UIPanelType.IdelPanel;
    }
    public void ShowPanel(UIPanelType panelType)
    {
        // The event goes out before the counter and set change.
        this.SendEvent(new UIActiveEvent(panelType));
        _ActivePanelCnt++;
        this.GetModel<PlayerModel>().ActivePanelSet.Add(panelType);
    }
    public void HidePanel(UIPanelType panelType)
    {
        this.SendEvent(new UIInactiveEvent(panelType));
        _ActivePanelCnt--;
        this.GetModel<PlayerModel>().ActivePanelSet.Remove(panelType);

    }
}
