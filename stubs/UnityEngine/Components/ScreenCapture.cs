// Stand-in for the engine's ScreenCapture: a screen-sized texture, blank since nothing is drawn; leaves out capture to file.
namespace UnityEngine
{
	public static class ScreenCapture
	{
		public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
	}
}
