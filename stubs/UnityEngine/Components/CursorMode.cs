// Stand-in for the engine's CursorMode; nothing left out.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto,
		ForceSoftware
	}
}
