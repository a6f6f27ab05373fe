// Stands in for UnityEngine.EventSystems.RaycastResult, one UI element under the pointer; leaves out distance, module and world hit data.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
