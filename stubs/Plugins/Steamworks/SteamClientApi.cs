// Stand-in for Steamworks.NET's SteamUtils, SteamUser and SteamFriends: answers as a client that is not running (zero ids, no overlay).
using UnityEngine;

namespace Steamworks
{
	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(0);
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID();
		}
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToWebPage(string url)
		{
			Debug.Log("No Steam overlay: " + url);
		}
	}
}
