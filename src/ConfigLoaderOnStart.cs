/*
 * At assembly load, hooks a handler onto the config-required event; reading GameConfig.Config
 * there lazily builds the config.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ConfigLoaderOnStart
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
		static void LoadOnStart()
		{
			GameSpecificConnector.onConfigRequired += CreateGameConfigIfNeeded;
		}

		static void CreateGameConfigIfNeeded()
		{
			if (GameConfig.Config == null)
			{
				Debug.Log("Creating game config");
			}
		}
	}
}
