// Stand-in for Steamworks.NET (Steamworks): no Steam client is contacted. SteamUserStats keeps
// the achievements and stats set during the run in memory, and StoreStats has nowhere to send them.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        public static bool SetAchievement(string pchName) { achieved.Add(pchName); return true; }
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = achieved.Contains(pchName); return true; }
        public static bool SetStat(string pchName, int nData) { stats[pchName] = nData; return true; }
        public static bool GetStat(string pchName, out int pData) { stats.TryGetValue(pchName, out pData); return true; }
        public static bool StoreStats() => true;
    }
}
