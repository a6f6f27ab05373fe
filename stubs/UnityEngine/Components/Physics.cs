// Stand-in for the engine's Physics queries: rays and boxes tested against the world bounds of the enabled colliders; trigger messages sent once a frame on bounds overlap; no forces or collisions are simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static bool queriesHitTriggers { get; set; } = true;
		private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers)
		{
			bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in EngineLoop.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()))
			{
				if (c.enabled && (hitTriggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0)
				{
					yield return c;
				}
			}
		}

		public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

		/// <summary>Every collider whose bounds the ray enters within maxDistance, in no set order.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
			{
				if (IntersectRay(c.bounds, ray, out float distance, out Vector3 normal) && distance <= maxDistance)
				{
					hits.Add(new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance), normal = normal });
				}
			}
			return hits.ToArray();
		}

		/// <summary>Every collider whose bounds overlap the axis-aligned box.</summary>
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
		{
			var box = new Bounds(center, halfExtents * 2f);
			var found = new List<Collider>();
			foreach (Collider c in Colliders(DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal))
			{
				if (box.Intersects(c.bounds))
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		/// <summary>Stand-in only (the player's loop calls it once a frame): OnTriggerEnter when an enabled trigger's bounds start to overlap another collider's and one of the two has a Rigidbody (not the same one), OnTriggerExit when they stop while both are still there; each of the two objects hears it with the other collider.</summary>
		internal static void SendTriggers()
		{
			var colliders = Colliders(~0, QueryTriggerInteraction.Collide).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Length; i++)
			{
				for (int j = i + 1; j < colliders.Length; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody bodyA = a.GetComponentInParent<Rigidbody>(), bodyB = b.GetComponentInParent<Rigidbody>();
					if ((a.isTrigger || b.isTrigger) && (bodyA != null || bodyB != null) && bodyA != bodyB && a.bounds.Intersects(b.bounds))
					{
						now.Add(touching.Contains((b, a)) ? (b, a) : (a, b));
					}
				}
			}
			foreach (var (a, b) in now.Where(pair => !touching.Contains(pair)).ToArray())
			{
				EngineLoop.SendTrigger(a, b, true);
				EngineLoop.SendTrigger(b, a, true);
			}
			foreach (var (a, b) in touching.Where(pair => !now.Contains(pair)).ToArray())
			{
				if (colliders.Contains(a) && colliders.Contains(b))
				{
					EngineLoop.SendTrigger(a, b, false);
					EngineLoop.SendTrigger(b, a, false);
				}
			}
			touching = now;
		}

		/// <summary>Slab test: the distance along the ray to where it enters the box (0 when it starts inside).</summary>
		private static bool IntersectRay(Bounds b, Ray ray, out float distance, out Vector3 normal)
		{
			float near = 0f, far = float.PositiveInfinity;
			normal = -ray.direction;
			Vector3 min = b.min, max = b.max, o = ray.origin, d = ray.direction;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(d[axis]) < 1E-9f)
				{
					if (o[axis] < min[axis] || o[axis] > max[axis])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
				if (t1 > t2)
				{
					(t1, t2) = (t2, t1);
				}
				if (t1 > near)
				{
					near = t1;
					normal = Vector3.zero;
					normal[axis] = -Mathf.Sign(d[axis]);
				}
				far = Mathf.Min(far, t2);
				if (near > far)
				{
					distance = 0f;
					return false;
				}
			}
			distance = near;
			return true;
		}
	}
}
