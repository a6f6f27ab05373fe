// Stand-in for the engine's BoxCollider: a box in the object's space, whose world bounds follow the transform; its only contacts are the trigger messages that Physics sends when bounds meet.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The world-space box around the eight corners, moved, turned and scaled with the transform.</summary>
		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 scale = t.lossyScale;
				Bounds b = new Bounds(t.position + t.rotation * Vector3.Scale(center, scale), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
					b.Encapsulate(t.position + t.rotation * Vector3.Scale(corner, scale));
				}
				return b;
			}
		}
	}
}
