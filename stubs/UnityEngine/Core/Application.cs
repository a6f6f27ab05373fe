// Stands in for UnityEngine.Application: folders of this machine, quitting through EngineLoop and URL opening that only logs; leaves out platform and version queries.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>Asked before quitting; any handler returning false cancels the quit; one that throws is logged, as the engine logs a callback's exception.</summary>
		public static event Func<bool> wantsToQuit;

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>The program's own folder.</summary>
		public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		/// <summary>RALSANO_DATA_PATH where set, else ~/.local/share/RalsaNo; created on first use.</summary>
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("RALSANO_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "RalsaNo");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		public static void Quit()
		{
			if (wantsToQuit is not null)
			{
				foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
				{
					try
					{
						if (!handler())
						{
							return;
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			EngineLoop.Quit();
		}
	}
}
