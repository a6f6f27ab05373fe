namespace Infrastructure
{
	/// <summary>
	/// What the library needs of the game's config holder.
	/// </summary>
	public interface IGameConfig
	{
		ConfigManager ConfigManager { get; }

		TextsManager TextsManager { get; }

		ModUtils ModUtils { get; }

		int VersionBuildNumberInstance { get; }
	}
}
