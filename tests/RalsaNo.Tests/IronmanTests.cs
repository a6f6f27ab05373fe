/*
 * Turns ironman on through a mod placed in the data folder and enabled in PlayerPrefs, then starts
 * a game and lets time run. It opens the game menu with Escape and quits from there. Afterwards it
 * requires exactly one Savegame_Ironman_ file in the data folder and the title scene as the active
 * scene.
 */
using System.IO;
using RalsaNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RalsaNo.Tests
{
	public class IronmanTests
	{
		[Fact]
		public void AnIronmanGameRunsAndKeepsItsOneSaveWhenQuitFromTheGameMenu()
		{
			using var environment = new GameTestEnvironment();
			// Ironman is on by default through a mod, as a player would set it.
			var mod = Path.Combine(environment.DataPath, "Mods", "Ironman");
			Directory.CreateDirectory(mod);
			File.WriteAllText(Path.Combine(mod, "Difficulty.json"), "{ difficulty.settings.ironman: { default: \"hard\", values.hard.modifiers.stats: { ~global: true, df-ironman: 1 } } }");
			// This PlayerPrefs key enables the mod, and the environment deletes every pref when
			// the test ends.
			PlayerPrefs.SetInt("~MOD~ENABLED~Ironman", 1);
			NewGame.Start(environment, 1234);
			Assert.True(GameUtils.IsIronmanMode);
			float started = SystemsManager.Instance.TimeManager.GameTime;
			// At 1/30 second a frame, 30 frames is one second of play, so GameTime must have moved
			// forward.
			NewGame.RunFrames(30);
			Assert.True(SystemsManager.Instance.TimeManager.GameTime > started);

			Input.SetKey(KeyCode.Escape, true);
			NewGame.RunFrames(1);
			Input.SetKey(KeyCode.Escape, false);
			NewGame.RunFrames(1);
			Assert.True(SystemsManager.Instance.PanelManager.IsGameMenuOpen);
			var menu = Object.FindObjectsOfType<GameMenuWindowScript>()[0];
			// The quit button is read from the menu's quitButton field.
			SettingsSession.Click(SettingsSession.Field<Component>(menu, "quitButton").gameObject);
			NewGame.RunFrames(3);

			// Assert.Single requires exactly one save file to exist after quitting.
			Assert.Single(Directory.GetFiles(environment.DataPath, "Savegame_Ironman_*"));
			Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
		}
	}
}
