// Stand-in for the engine's Collision: the collider that was hit; leaves out contacts and impulses (no physics runs to make them).
namespace UnityEngine
{
	public class Collision
	{
		public Collision(Collider collider)
		{
			this.collider = collider;
		}

		public Collider collider { get; }
		public GameObject gameObject => collider?.gameObject;
		public Transform transform => collider?.transform;
	}
}
