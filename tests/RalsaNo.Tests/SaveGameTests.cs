/*
 * Tests saving and loading. It covers a quick save restored into a new map, a named save and its
 * metadata, the rotation of quick save files, how the save list is ordered and how it skips
 * unreadable files, a save that needs the player to agree before it loads, and an autosave. State
 * is compared through sorted string snapshots of the map objects and the shared storage, so the
 * order of collections doesn't matter. Files are read from Application.persistentDataPath.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class SaveGameTests
	{
		/// <summary>
		/// CallerFilePath is filled in from this source file's path at compile time. The folder
		/// therefore resolves next to this test file.
		/// </summary>
		private static string ConfigFolder([CallerFilePath] string path = null)
		{
			return Path.Combine(Path.GetDirectoryName(path), "SaveGameConfig");
		}

		private static string[] Objects(MapInstance map)
		{
			// Only the part of DebugName before the first '-' is kept, plus the grid position.
			// This lets objects be matched between the old and loaded maps.
			return map.MapObjects.Select(o => o.DebugName.Split('-')[0] + "@" + (string)o.GridPosition).OrderBy(x => x).ToArray();
		}

		private static string[] Storage()
		{
			// Zero-amount entries are dropped, so an item listed with 0 doesn't make two equal
			// storages differ.
			return GameUtils.SharedInventory.Items.Where(i => i.Amount != 0).Select(i => i.ItemType.Key + "=" + i.Amount).OrderBy(x => x).ToArray();
		}

		[Fact]
		public void AQuickSaveLoadsBackIntoTheSameGame()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			NewGame.RunFrames(30);
			var objects = Objects(map);
			var storage = Storage();
			var time = SystemsManager.Instance.TimeManager.GameTime;
			var player = PlayerCharacter.Instance.Position;

			SystemsManager.Instance.SaveSystem.QuickSave();
			Assert.True(SystemsManager.Instance.SaveSystem.HasQuickSave);
			SavedGame.Load(SaveGameSystem.GetLatestQuicksave());

			// A load builds a new map instance rather than restoring into the old one.
			Assert.NotSame(map, MapInstance.CurrentMap);
			Assert.Equal(objects, Objects(MapInstance.CurrentMap));
			Assert.Equal(storage, Storage());
			Assert.True(MapUtils.GetDistanceSquared(player, PlayerCharacter.Instance.Position) < 0.01f);
			// The load runs one frame, so game time may advance by up to about a frame; 1.5 frames
			// leaves margin.
			Assert.InRange(SystemsManager.Instance.TimeManager.GameTime, time, time + NewGame.FrameSeconds * 1.5f);
		}

		[Fact]
		public void ASaveByNameIsWrittenAndListedWithItsMetadata()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			NewGame.RunFrames(30);
			var time = SystemsManager.Instance.TimeManager.GameTime;

			SystemsManager.Instance.SaveSystem.SaveGame(SaveGameSystem.GetCurrentMetadata(SaveGameSystem.GetFileNameFromSaveName("My City?"), "My City?"));

			var save = Assert.Single(SaveGameSystem.GetAllMetadatas());
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, save.fileName)));
			Assert.Equal("My City?", save.name);
			// Play time is compared to 3 decimal places.
			Assert.Equal(time, save.playTime, 3);
			Assert.Equal(GameConfig.VersionBuildNumber, save.buildNum);
		}

		[Fact]
		public void QuickSavesKeepFiveFilesAndTheSixthReplacesTheOldest()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var saves = new string[6];
			for (int i = 0; i < 6; i++)
			{
				SystemsManager.Instance.SaveSystem.QuickSave();
				saves[i] = SaveGameSystem.GetLatestQuicksave();
				NewGame.RunFrames(1);
			}

			// Six quick saves give five distinct files, and the sixth reuses the first file name,
			// so only five .game files exist.
			Assert.Equal(5, saves.Take(5).Distinct().Count());
			Assert.Equal(saves[0], saves[5]);
			Assert.Equal(5, Directory.GetFiles(Application.persistentDataPath, "*.game").Length);
		}

		[Fact]
		public void TheSaveListSkipsAnUnreadableFileAndPutsTheNewestFirst()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var saveSystem = SystemsManager.Instance.SaveSystem;
			saveSystem.SaveGame(SaveGameSystem.GetCurrentMetadata(SaveGameSystem.GetFileNameFromSaveName("old"), "old"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Broken.game"), "not a save");
			// The first save is backdated by a minute, so it sorts as older than the second save
			// written just after.
			File.SetLastWriteTime(Path.Combine(Application.persistentDataPath, SaveGameSystem.GetFileNameFromSaveName("old")), System.DateTime.Now.AddMinutes(-1));
			saveSystem.SaveGame(SaveGameSystem.GetCurrentMetadata(SaveGameSystem.GetFileNameFromSaveName("new"), "new"));

			// The unreadable Broken.game is left out, and the newest save comes first.
			Assert.Equal(new[] { "new", "old" }, SaveGameSystem.GetAllMetadatas().Select(m => m.name));
		}

		[Fact]
		public void ASaveBelowTheRecommendedVersionLoadsOnlyOnceThePlayerAgrees()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			SystemsManager.Instance.SaveSystem.QuickSave();
			// The config is rebuilt from Data plus the test's SaveGameConfig folder before the
			// load.
			GameConfig.ResetConfig(new[] { "Data", ConfigFolder() });

			SavedGame.Load(SaveGameSystem.GetLatestQuicksave());
			// Load only shows the yes/no window; the current map stays until the player confirms.
			Assert.Same(map, MapInstance.CurrentMap);
			var window = Object.FindObjectsOfType<YesNoWindowScript>().Single();
			window.GetComponentsInChildren<Button>().Single(b => b.name == "yesButton").onClick.Invoke();
			NewGame.RunFrames(1);

			Assert.NotSame(map, MapInstance.CurrentMap);
			Assert.True(SystemsManager.Instance.GameState.incompatibleSaveFlag);
		}

		[Fact]
		public void AnAutosaveShowsTheSavingMessageAndWritesAnAutosaveFile()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			bool done = false;

			// The saving message is already shown before any frame runs, and the callback fires
			// only after one frame.
			SystemsManager.Instance.SaveSystem.AutoSave(true, () => done = true);
			Assert.True(SystemsManager.Instance.savingMessagePanel.activeSelf);
			NewGame.RunFrames(1);

			Assert.True(done);
			Assert.False(SystemsManager.Instance.savingMessagePanel.activeSelf);
			Assert.StartsWith("Savegame_Auto", Assert.Single(SaveGameSystem.GetAllMetadatas()).fileName);
		}
	}
}
