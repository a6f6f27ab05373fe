// Stand-in for the engine's Collider: on/off, trigger flag and world bounds (a point at its position; shapes widen it); its only contacts are the trigger messages that Physics sends when bounds meet.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The world-space box around the collider.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}
}
