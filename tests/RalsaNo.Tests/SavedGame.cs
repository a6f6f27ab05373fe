using RalsaNo;
using UnityEngine;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Loads a saved game as the load window does, after the startup step the player runs first:
	/// a load resets the config, which is then rebuilt through the connector that step subscribes.
	/// </summary>
	internal static class SavedGame
	{
		static SavedGame()
		{
			EngineLoop.RunInitializers(typeof(GameConfig).Assembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
		}

		public static void Load(string fileName)
		{
			SaveGameSystem.LoadGame(fileName);
			NewGame.RunFrames(1);
		}
	}
}
