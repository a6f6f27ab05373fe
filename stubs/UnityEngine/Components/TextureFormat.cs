// Stand-in for the engine's TextureFormat; only the formats the game names.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}
}
