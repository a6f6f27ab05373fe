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
		private static void RunUntil(System.Func<bool> condition)
		{
			for (int i = 0; i < 300 && !condition(); i++)
			{
				NewGame.RunFrames(1);
			}
			Assert.True(condition());
		}

		private static void Click(string name)
		{
			GameObject target = null;
			RunUntil(() => (target = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null);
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
			Assert.False(GameConfig.IsLcSelected());

			Click("de");
			RunUntil(() => SceneManager.GetActiveScene().name == "TitleScene");

			Assert.Equal("de", GameConfig.GetLocalizationKey());
			Assert.NotEmpty(Object.FindObjectsOfType<TitleScreenMenuScript>());
		}
	}
}
