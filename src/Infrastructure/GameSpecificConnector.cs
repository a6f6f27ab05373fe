using System;

namespace Infrastructure
{
	/// <summary>
	/// Hands the game's config to the library. The game registers its instance in _gameConfig;
	/// when none is there yet, onConfigRequired is raised so the game can make one.
	/// </summary>
	public static class GameSpecificConnector
	{
		public static IGameConfig _gameConfig;

		public static event Action onConfigRequired;

		public static IGameConfig GameConfig
		{
			get
			{
				if (_gameConfig == null)
				{
					onConfigRequired?.Invoke();
				}
				return _gameConfig;
			}
		}

		public static ConfigEntity Config => GameConfig?.ConfigManager.config;

		public static TextsManager Texts => GameConfig?.TextsManager;
	}
}
