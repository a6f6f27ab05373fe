using System;
using System.IO;
using RalsaNo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaNo.Tests
{
	/// <summary>
	/// Gives a test its own persistent data folder (player prefs, mods, saves), fresh config and an
	/// empty engine, and clears them again afterwards.
	/// </summary>
	public sealed class GameTestEnvironment : IDisposable
	{
		public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "RalsaNoTests", Guid.NewGuid().ToString("N"));

		static GameTestEnvironment()
		{
			// The player's start step, once a process: it lets the library build the config that it
			// asks for (the texts) after a reset.
			EngineLoop.RunInitializers(typeof(GameConfig).Assembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
		}

		public GameTestEnvironment()
		{
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("RALSANO_DATA_PATH", DataPath);
			Reset();
		}

		public void Dispose()
		{
			Reset();
			Environment.SetEnvironmentVariable("RALSANO_DATA_PATH", null);
			Directory.Delete(DataPath, true);
		}

		private static void Reset()
		{
			EngineLoop.Reset();
			PlayerPrefs.DeleteAll();
			GameConfig.ResetConfig(new[] { "Data" });
			// What the previous test's scenes left in statics that a new process starts without: the
			// title screen's input manager and the new-game window's settings.
			InputManager.ClearInstance();
			NewGameWindowScript.CurrentNewGameData = null;
		}
	}
}
