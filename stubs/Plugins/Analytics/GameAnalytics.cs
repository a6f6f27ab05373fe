// Stand-in for the GameAnalytics SDK: logs each event it is given to the console and sends nothing.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined = 0,
		Start = 1,
		Complete = 2,
		Fail = 3,
	}

	public static class GameAnalytics
	{
		private static string build;

		public static void SetBuildAllPlatforms(string build)
		{
			GameAnalytics.build = build;
		}

		public static void Initialize()
		{
			Debug.Log("GameAnalytics (not sent): initialized for build " + build);
		}

		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03 = null)
		{
			Debug.Log($"GameAnalytics (not sent): progression {status} {progression01}:{progression02}" + (progression03 == null ? "" : ":" + progression03));
		}

		public static void NewDesignEvent(string eventName)
		{
			Debug.Log("GameAnalytics (not sent): design " + eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Debug.Log($"GameAnalytics (not sent): design {eventName} = {eventValue}");
		}
	}
}
