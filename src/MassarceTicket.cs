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
    /// The copy gets its own prefix list, but the StatsEntry values in it are shared. ItemID,
    /// ItemName and the other base fields are not copied, so ItemID stays at -1.
    /// </summary>
    public MassarceTicket(MassarceTicket other)
    {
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
