// Stands in for UnityEngine.SceneManagement.SceneManager: loads by name, carried out by EngineLoop at the start of the next frame; leaves out async loads, unloading and events.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static Scene active = new Scene("");

		public static Scene GetActiveScene() => active;

		/// <summary>Replaces the scene at the start of the next frame (see EngineLoop.SceneLoader).</summary>
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

		public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineLoop.QueueSceneLoad(sceneName, mode);

		internal static void SetActive(string sceneName) => active = new Scene(sceneName);
	}
}
