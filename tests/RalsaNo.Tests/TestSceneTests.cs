/*
 * Loads two developer test scenes through the player's scene builder. On TestMapGen it checks the
 * generated 220-wide image for yellow and blue pixels. On TestSteeringRunner it presses the mouse
 * and checks that the unit under Units stays within the 0 to 39 grid.
 */
using System.Linq;
using Testing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RalsaNo.Tests
{
	public class TestSceneTests
	{
		[Fact]
		public void TheDevelopersTestScenesPlayFromThePlayer()
		{
			using var environment = new GameTestEnvironment();
			EngineLoop.SceneLoader = Player.Program.BuildScene;
			EngineLoop.RunInitializers(typeof(GameConfig).Assembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
			try
			{
				SceneManager.LoadScene("TestMapGen");
				NewGame.RunFrames(2);
				var map = (Texture2D)Object.FindObjectsOfType<TestMapGen>().Single().drawImage.texture;
				// Collects the distinct colors of all 220 × 220 pixels, read row by row.
				var colors = Enumerable.Range(0, 220 * 220).Select(i => map.GetPixel(i % 220, i / 220)).Distinct().ToList();
				Assert.Equal(220, map.width);
				Assert.Contains(Color.yellow, colors);
				Assert.Contains(Color.blue, colors);

				SceneManager.LoadScene("TestSteeringRunner");
				NewGame.RunFrames(1);
				Input.SetMouseButton(0, true);
				NewGame.RunFrames(1);
				var unit = Object.FindObjectsOfType<TestSteeringUnit>().Single(u => u.transform.parent?.name == "Units");
				Assert.InRange(unit.GridPosition.x, 0, 39);
				Assert.InRange(unit.GridPosition.y, 0, 39);
			}
			finally
			{
				// Runs even if an assert fails, so the mouse button pressed above and the input
				// manager don't carry into later tests.
				InputManager.ClearInstance();
			}
		}
	}
}
