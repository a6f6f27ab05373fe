// Stand-in for the engine's CursorLockMode; nothing left out.
namespace UnityEngine
{
	public enum CursorLockMode
	{
		None,
		Locked,
		Confined
	}
}
