using System.Collections.Generic;

[System.Serializable]
public class MassarceTicket : Item, IHasQuality, IHasPrefix
{
    public MonsterType MonsterType;
    public int EnemyLevel;
    public List<StatsEntry> PrefixStats;
    public QualityType Quality;

    public MassarceTicket(ItemConfigSO itemConfig)
    {
        ItemID = itemConfig.ItemID;
        ItemName = itemConfig.ItemName;
        PrefixStats = new List<StatsEntry>();
    }

    /// <summary>
    /// The copy gets its own prefix list, but the StatsEntry values in it are shared. ItemID
    /// and ItemName are copied; the other base fields are not.
    /// </summary>
    public MassarceTicket(MassarceTicket other)
    {
        ItemID = other.ItemID;
        ItemName = other.ItemName;
        MonsterType = other.MonsterType;
        EnemyLevel = other.EnemyLevel;
        PrefixStats = new List<StatsEntry>();          // 새 리스트로 초기화
        PrefixStats.AddRange(other.PrefixStats);
        Quality = other.Quality;
    }

    public List<StatsEntry> GetPrefixStatsEntries()
    {
        return PrefixStats;
    }

    public QualityType GetQuality()
    {
        return Quality;
    }

    public void SetQuality(QualityType quality)
    {
        Quality = quality;
    }
}
