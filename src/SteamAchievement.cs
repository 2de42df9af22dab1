using Steamworks;
using UnityEngine;

/// <summary>
/// Unlocks Steam achievements and raises the Steam stats the game counts (enemies and bosses
/// killed, adventures completed, quests completed, items polished and refined). Each change is
/// stored at once.
/// </summary>
public class SteamAchievement : MonoBehaviour
{
    private const string EnemyKilledStat = "STAT_ENEMY_KILLED";
    private const string BossKilledStat = "STAT_BOSS_KILLED";
    private const string AdventureCompletedStat = "STAT_ADVENTURE_COMPLETED";
    private const string QuestCompletedStat = "STAT_QUEST_COMPLETED";
    private const string PolishCountStat = "STAT_POLISH_COUNT";
    private const string RefineCountStat = "STAT_REFINE_COUNT";

    /// <summary>
    /// An achievement already unlocked is left as it is.
    /// </summary>
    public void SetAchievementUnlock(Achievement achievement)
    {
        string name = achievement.ToString();
        if (SteamUserStats.GetAchievement(name, out bool achieved) && achieved)
        {
            return;
        }
        SteamUserStats.SetAchievement(name);
        SteamUserStats.StoreStats();
    }

    public void IncreaseEnemyKilled()
    {
        IncreaseStat(EnemyKilledStat);
    }

    public void IncreaseBossKilled()
    {
        IncreaseStat(BossKilledStat);
    }

    public void IncreaseAdvCom()
    {
        IncreaseStat(AdventureCompletedStat);
    }

    public void IncreaseQuestCnt()
    {
        IncreaseStat(QuestCompletedStat);
    }

    public void IncreasePolishCnt()
    {
        IncreaseStat(PolishCountStat);
    }

    public void IncreaseRefineCnt()
    {
        IncreaseStat(RefineCountStat);
    }

    private void IncreaseStat(string statName)
    {
        SteamUserStats.GetStat(statName, out int value);
        SteamUserStats.SetStat(statName, value + 1);
        SteamUserStats.StoreStats();
    }
}
