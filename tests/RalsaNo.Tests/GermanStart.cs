/*
 * Walks the German start path the way a player would. It picks "de" on the launch scene, opens the
 * title's settings, mods and load windows and three settings tabs, then goes through the new-game
 * windows into the game and opens the game menu with Escape. After each step it collects every
 * non-empty text shown by an active TMP_Text. At the end no collected text may look like a raw
 * dotted key, and a fixed list of German labels must all have appeared.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace RalsaNo.Tests
{
	public class GermanStart
	{
		/// <summary>A text that shows its own dotted key, as GetText gives for a key with no text.</summary>
		private static readonly Regex RawKey = new Regex(@"^[a-z0-9-]+(\.[A-Za-z0-9-]+)+$");

		/// <summary>
		/// Calls every click handler on the object with a left-button event, then runs two frames
		/// so the handlers' effects take hold.
		/// </summary>
		private static void Click(GameObject target)
		{
			foreach (var handler in target.GetComponents<IPointerClickHandler>())
			{
				handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
			NewGame.RunFrames(2);
		}

		private static void Click(string name)
		{
			GameObject target = null;
			// The lambda assigns target, so once the wait ends it holds the match. That match is
			// the first active object with this name that SerializedReferences.InScene accepts,
			// waited for up to 10.
			WorldSetup.RunUntil(() => (target = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy && SerializedReferences.InScene(go))) != null, 10);
			Click(target);
		}

		private static IEnumerable<string> ShownTexts()
		{
			// Only active objects with text count, so the texts of hidden windows are left out.
			return Object.FindObjectsOfType<TMP_Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)).Select(t => t.text);
		}

		[Fact]
		public void PickingGermanShowsTheTitleItsWindowsAndTheGameMenuInGermanWithNoRawKey()
		{
			using var environment = new GameTestEnvironment();
			EngineLoop.SceneLoader = Player.Program.BuildScene;
			SceneManager.LoadScene("LaunchScene");
			NewGame.RunFrames(2);
			Click("de");
			WorldSetup.RunUntil(() => SceneManager.GetActiveScene().name == "TitleScene", 10);
			NewGame.RunFrames(3);
			// A set keeps each text once, however many screens show it.
			var shown = new HashSet<string>(ShownTexts());

			foreach (var button in new[] { "settingsButton", "modsButton", "loadButton" })
			{
				Click(button);
				shown.UnionWith(ShownTexts());
			}
			// The settings tabs, key bindings aside: that window needs a designer-built subtitle prefab.
			foreach (var tab in Object.FindObjectsOfType<SettingsWindowScript>().Single().GetComponentsInChildren<TabButtonSlabScript>().Take(3))
			{
				Click(tab.gameObject);
				shown.UnionWith(ShownTexts());
			}
			Click("newGameButton");
			shown.UnionWith(ShownTexts());
			// startButton is clicked twice. The first click's texts are collected, and only the
			// second click is followed by the wait for GameScene.
			Click("startButton");
			shown.UnionWith(ShownTexts());
			Click("startButton");
			WorldSetup.RunUntil(() => SceneManager.GetActiveScene().name == "GameScene", 10);
			// Thirty frames let the game scene settle before Escape is sent.
			NewGame.RunFrames(30);
			// Escape is held for one frame and then released. The menu's texts, such as "Menü",
			// are expected afterwards.
			Input.SetKey(KeyCode.Escape, true);
			NewGame.RunFrames(1);
			Input.SetKey(KeyCode.Escape, false);
			NewGame.RunFrames(2);
			shown.UnionWith(ShownTexts());

			// A text such as "windows.langselect.title" matches the pattern. "Neues Spiel" does
			// not, because of its capital letter and space.
			Assert.Empty(shown.Where(text => RawKey.IsMatch(text)));
			// Assert.Subset takes the superset first, so every listed German label must be among
			// the collected texts.
			Assert.Subset(shown, new HashSet<string> { "Neues Spiel", "Einstellungen", "Gesamtlautstärke", "Spiel laden", "Wähle einen Stamm", "Plünderer", "Starten", "Menü" });
		}
	}
}
