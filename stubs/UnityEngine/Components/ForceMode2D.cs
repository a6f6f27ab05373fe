// Stand-in for the engine's ForceMode2D; nothing left out.
namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force,
		Impulse
	}
}
