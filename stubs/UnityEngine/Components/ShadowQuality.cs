// Stand-in for the engine's ShadowQuality; nothing left out.
namespace UnityEngine
{
	public enum ShadowQuality
	{
		Disable,
		HardOnly,
		All
	}
}
