// Stand-in for Steamworks.NET (Steamworks): no Steam client is contacted. SteamUserStats keeps
// the achievements and stats set during the run in memory, and StoreStats has nowhere to send them.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly List<string> achieved = new List<string>();
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        /// <summary>Stand-in only: the achievements set so far, in the order they were set (as the overlay showed them).</summary>
        public static IReadOnlyList<string> Achieved => achieved;

        public static bool SetAchievement(string pchName) { if (!achieved.Contains(pchName)) achieved.Add(pchName); return true; }
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = achieved.Contains(pchName); return true; }
        public static bool SetStat(string pchName, int nData) { stats[pchName] = nData; return true; }
        public static bool GetStat(string pchName, out int pData) { stats.TryGetValue(pchName, out pData); return true; }
        public static bool StoreStats() => true;
        public static bool ResetAllStats(bool bAchievementsToo) { stats.Clear(); if (bAchievementsToo) achieved.Clear(); return true; }
    }
}
