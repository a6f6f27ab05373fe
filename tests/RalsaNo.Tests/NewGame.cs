using System.IO;
using System.Linq;
using RalsaNo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Starts a new game in the game scene as the player builds it, with the seed set in a config
	/// folder added after Data/.
	/// </summary>
	internal static class NewGame
	{
		public const float FrameSeconds = 1f / 30f;

		public static MapInstance Start(GameTestEnvironment environment, int seed, params string[] extraFolders)
		{
			var seedFolder = Path.Combine(environment.DataPath, "Seed" + seed);
			Directory.CreateDirectory(seedFolder);
			File.WriteAllText(Path.Combine(seedFolder, "Config.json"), "{ config.seed: " + seed + " }");
			GameConfig.ResetConfig(new[] { "Data", seedFolder }.Concat(extraFolders).ToArray());
			EngineLoop.SceneLoader = Player.Program.BuildScene;
			SceneManager.LoadScene("GameScene");
			RunFrames(3);
			return MapInstance.CurrentMap;
		}

		/// <summary>Presses a key for one frame, then runs a frame with it released.</summary>
		public static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			RunFrames(1);
			Input.SetKey(key, false);
			RunFrames(1);
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				EngineLoop.RunFrame(FrameSeconds);
			}
		}
	}
}
