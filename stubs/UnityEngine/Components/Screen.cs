// Stand-in for the engine's Screen: a 1920x1080 display with a few modes, whose window size and mode SetResolution changes; leaves out DPI, orientation and safe areas.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		/// <summary>The display modes of the stand-in monitor, smallest first.</summary>
		public static Resolution[] resolutions => new[]
		{
			Mode(1024, 768), Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080)
		};

		/// <summary>The display's mode; the window's own size is width and height.</summary>
		public static Resolution currentResolution => Mode(1920, 1080);

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
		}

		private static Resolution Mode(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
	}
}
