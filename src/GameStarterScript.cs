using RalsaNo.State;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo
{
	/// <summary>
	/// Sits in the game scene and, on Start, begins the game that was asked for before the scene
	/// loaded: a saved game if one was handed to LoadGame, otherwise a new one.
	/// </summary>
	public class GameStarterScript : MonoBehaviour
	{
		private static GameState gameToLoad;

		public static void StartNewGame()
		{
			gameToLoad = null;
			SceneManager.LoadScene("GameScene");
		}

		public static void LoadGame(GameState gameState)
		{
			gameToLoad = gameState;
			SceneManager.LoadScene("GameScene");
		}

		/// <summary>
		/// Travels to another map within the running game, without loading a scene: the new map
		/// replaces the old one's display, the destination window closes and the city lands.
		/// </summary>
		public static void LoadNewMap(GameState gameState, MapGenParams genParams)
		{
			var systemsManager = SystemsManager.Instance;
			new NewMapStarter().LoadNewMap(systemsManager, gameState, genParams);
			systemsManager.MapManager.DisplayMap(systemsManager.MapManager.CityMap);
			foreach (var window in FindObjectsOfType<DestinationSelectWindowScript>())
				window.Close();
			systemsManager.MapManager.CityMap.TakeoffManager.DoLanding();
		}

		protected void Start()
		{
			var state = gameToLoad;
			gameToLoad = null;
			// The type registries of an earlier game would make the new ones count as duplicates.
			GlobalSystemsManager.DestroyInstance();
			if (state != null)
				new LoadGameStarter().StartLoadGame(SystemsManager.Instance, state);
			else
				new NewGameStarter().StartNewGame(SystemsManager.Instance);
		}
	}
}
