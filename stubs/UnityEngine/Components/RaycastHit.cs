// Stand-in for the engine's RaycastHit: what a ray hit, where and how far along; leaves out texture coordinates.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
	}
}
