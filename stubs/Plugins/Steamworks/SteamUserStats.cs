// Stand-in for Steamworks.NET's SteamUserStats: keeps the achievements set in memory; nothing is sent anywhere.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static readonly HashSet<string> achievements = new HashSet<string>();

		public static bool RequestCurrentStats()
		{
			return false;
		}

		public static bool SetAchievement(string name)
		{
			return achievements.Add(name);
		}

		public static bool StoreStats()
		{
			return false;
		}
	}
}
