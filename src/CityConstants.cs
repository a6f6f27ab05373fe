namespace RalsaNo
{
	/// <summary>
	/// Paths shared by the city displays.
	/// </summary>
	public static class CityConstants
	{
		/// <summary>
		/// Folder, under Prefabs, of the marker prefabs shown on the city map.
		/// </summary>
		public const string CityDisplayPrefabsFolder = "Markers/";
	}
}
