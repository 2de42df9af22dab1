/// <summary>
/// Base for stored items: ItemID starts at -1 until a subclass sets it, and CopyStack makes a
/// shallow duplicate.
/// </summary>
[System.Serializable]
public abstract class Item
{
    public int ItemID;
    public string ItemName;
    public int Price;
    public bool IsLocked;

    // 혼돈 조각 합성 이력 표시용
    public bool IsChaos;
    public StatsEntry ChaosStats;


    public Item()
    {
        ItemID = -1;
    }

    public Item CopyStack()
    {
        return (Item)MemberwiseClone();
    }
}
