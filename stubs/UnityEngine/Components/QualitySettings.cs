// Stand-in for the engine's QualitySettings: keeps the settings the game sets; leaves out the per-level presets.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static int qualityLevel = 0;

		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static float shadowDistance { get; set; } = 150f;
		public static int masterTextureLimit { get; set; }

		public static int GetQualityLevel() => qualityLevel;
	}
}
