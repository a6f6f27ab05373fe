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
		}
	}
}
