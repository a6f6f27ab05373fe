/*
 * Drives the launch scene as a player would, clicking the "de" language button. It then waits for
 * the title scene. Click polls for an active object with the given name for up to 10 tries and
 * calls every click handler on it.
 */
using System.Linq;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace RalsaNo.Tests
{
	public class StartTests
	{
		private static void Click(string name)
		{
			GameObject target = null;
			WorldSetup.RunUntil(() => (target = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null, 10);
			foreach (var handler in target.GetComponents<IPointerClickHandler>())
			{
				handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
		}

		[Fact]
		public void TheLanguagePickedAtLaunchLeadsToTheTitleScreen()
		{
			using var environment = new GameTestEnvironment();
			EngineLoop.SceneLoader = Player.Program.BuildScene;
			SceneManager.LoadScene("LaunchScene");
			NewGame.RunFrames(2);
			// A fresh launch has no language chosen yet.
			Assert.False(GameConfig.IsLcSelected());

			Click("de");
			WorldSetup.RunUntil(() => SceneManager.GetActiveScene().name == "TitleScene", 10);

			Assert.Equal("de", GameConfig.GetLocalizationKey());
			Assert.NotEmpty(Object.FindObjectsOfType<TitleScreenMenuScript>());
		}
	}
}
