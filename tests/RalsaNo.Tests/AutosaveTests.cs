/*
 * Enables an Autosave mod whose config sets an interval of 2 and a minimum gap of 1. It then
 * checks that no autosave exists after 30 frames and that exactly one, listed in the save
 * metadata, exists after 45 more.
 */
using System.IO;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	public class AutosaveTests
	{
		[Fact]
		public void TheTimedAutosaveWritesASaveOnceTheIntervalHasPassed()
		{
			using var environment = new GameTestEnvironment();
			var mod = Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, "Autosave")).FullName;
			File.WriteAllText(Path.Combine(mod, "ModConfig.json"), "{ title: \"Autosave\" }");
			File.WriteAllText(Path.Combine(mod, "Config.json"), "{ config.autosave-interval: 2, config.min-time-between-autosave: 1 }");
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(), true);
			NewGame.Start(environment, 1234);
			NewGame.RunFrames(30);
			Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "Savegame_Auto*"));

			NewGame.RunFrames(45);

			var save = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "Savegame_Auto*"));
			// The written file must also appear in the save metadata, matched by its file name.
			Assert.Contains(SaveGameSystem.GetAllMetadatas(), m => m.fileName == Path.GetFileName(save));
		}
	}
}
