/// <summary>
/// Names the UI panels, numbered from Inventory at 0 to Transmog at 21; there is no count member,
/// and the number of panels is 22.
/// </summary>
public enum UIPanelType
{
    Inventory = 0,
    SkillBook,
    PetPanel,
    TalentTree,
    Shop,
    BlackSmith,
    BlackMarket,
    Bar,
    QuestBoard,
    RaidEnter,
    DifficultySelect,
    Chest,
    PetExpedition,
    EquipmentGuide,
    PlayerInfo,
    PetShop,
    PetDetail,
    SkillPick,
    IdelPanel,
    StarMap,
    DpsRecord,
    Transmog
}
