/*
 * Adds an Ironman mod with a difficulty config and a score multiplier text, enables it, and starts
 * a game from the title. The test picks new game, then the last tribe, then the second ironman
 * value. The shown multiplier must change from x1 to x1.5, and the game must start in ironman with
 * a multiplier of 1.5. A default state created afterwards must choose hard. The finally block
 * clears the new-game data even when an assertion fails.
 */
using System.IO;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class NewGameWindowTests
	{
		/// <summary>
		/// Ironman's hard value turns ironman on and is worth one score point, which multiplies the
		/// score by 1.5.
		/// </summary>
		private const string DifficultyConfig = @"{
	difficulty.settings.ironman.values: {
		normal.modifiers: {}
		hard.modifiers.stats: { ~global: true, df-ironman: 1 }
	}
	difficulty.score-modifiers.1: 1.5
}";

		/// <summary>
		/// Waits up to 10 for the first active object with this name that
		/// SerializedReferences.InScene accepts. It returns null if none appears.
		/// </summary>
		private static GameObject Active(string name)
		{
			GameObject found = null;
			WorldSetup.RunUntil(() => (found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy && SerializedReferences.InScene(go))) != null, 10);
			return found;
		}

		[Fact]
		public void TheDifficultyPickedInTheNewGameWindowReachesTheGameAndIsRemembered()
		{
			using var environment = new GameTestEnvironment();
			var mod = Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, "Ironman")).FullName;
			File.WriteAllText(Path.Combine(mod, "ModConfig.json"), "{ title: \"Ironman\" }");
			File.WriteAllText(Path.Combine(mod, "Difficulty.json"), DifficultyConfig);
			// The {0} placeholder receives the multiplier, giving "Score x1" or "Score x1.5".
			File.WriteAllText(Path.Combine(mod, "Texts.json"), "{ windows.newgame.score-multiplier: \"Score x{0}\" }");
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(), true);
			try
			{
				var title = SettingsSession.LoadTitle();
				SettingsSession.Click(SettingsSession.Field<Component>(title, "newGameButton").gameObject);
				// The last tribe slab is the one chosen.
				SettingsSession.Click(SettingsSession.Field<TribeSelectWindowScript>(title, "tribeWindow").GetComponentsInChildren<TextButtonSlabScript>().Last().gameObject);
				var window = SettingsSession.Field<NewGameWindowScript>(title, "newGameWindow");
				var multiplier = SettingsSession.Field<TMPro.TextMeshProUGUI>(window, "scoreMultiplierText");
				// Before any choice the multiplier is 1, because the normal value adds no score
				// point.
				Assert.Equal("Score x1", multiplier.text);

				SettingsSession.Click(Active("ironman"));
				// The second slab is the second value of the ironman setting, hard, since normal
				// is listed first.
				SettingsSession.Click(Object.FindObjectsOfType<TextSelectWindowScript>().Single().GetComponentsInChildren<TextButtonSlabScript>()[1].gameObject);
				// Hard is worth one score point, and score-modifiers.1 maps one point to 1.5.
				Assert.Equal("Score x1.5", multiplier.text);
				SettingsSession.Click(SettingsSession.Field<Component>(window, "startButton").gameObject);
				WorldSetup.RunUntil(() => SceneManager.GetActiveScene().name == "GameScene" && MapInstance.CurrentMap != null, 10);

				Assert.True(SystemsManager.Instance.GameState.difficultyManagerState.IsIronman);
				Assert.True(GameUtils.IsIronmanMode);
				Assert.Equal(1.5f, SystemsManager.Instance.DifficultyManager.Multiplier);
				// A fresh default state now picks hard for ironman, which shows the choice was
				// remembered.
				Assert.Equal("hard", DifficultyManager.CreateDefaultState(true).difficultySettings["ironman"]);
			}
			finally
			{
				// CurrentNewGameData is static, so clearing it here keeps the choice from reaching
				// the next test.
				NewGameWindowScript.CurrentNewGameData = null;
			}
		}
	}
}
