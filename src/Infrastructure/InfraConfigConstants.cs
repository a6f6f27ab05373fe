namespace Infrastructure
{
	/// <summary>
	/// Key names that the library's config readers share with the game's data files.
	/// </summary>
	public static class InfraConfigConstants
	{
		public const string PropertyClass = "class";
	}
}
