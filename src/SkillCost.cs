/// <summary>
/// A serializable set of four skill costs: health, mana, gold and soul points, all set by the
/// constructor.
/// </summary>
[System.Serializable]
public struct SkillCost
{
    public int HpCost;
    public int ManaCost;
    public int GoldCost;
    public int SoulPointCost;

    public SkillCost(int hpCost, int manaCost,int goldCost, int soulPointCost)
    {
        HpCost = hpCost;
        ManaCost = manaCost;
        GoldCost = goldCost;
        SoulPointCost = soulPointCost;
    }
}
