// Stand-in for the engine's Plane: a normal and a distance from the origin, with real ray casts and point tests; leaves out members the game never calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Plane
	{
		private Vector3 normal_;
		private float distance_;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal_ = inNormal.normalized;
			distance_ = -Vector3.Dot(normal_, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			normal_ = inNormal.normalized;
			distance_ = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a)
		{
		}

		public Vector3 normal { get => normal_; set => normal_ = value; }
		public float distance { get => distance_; set => distance_ = value; }

		public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal_, point) + distance_;
		public bool GetSide(Vector3 point) => GetDistanceToPoint(point) > 0f;
		public Vector3 ClosestPointOnPlane(Vector3 point) => point - normal_ * GetDistanceToPoint(point);

		/// <summary>Distance along the ray to the plane; false when the ray is parallel to it or points away.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, normal_);
			float ndot = -Vector3.Dot(ray.origin, normal_) - distance_;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}

		public static Plane Translate(Plane plane, Vector3 translation) => new Plane(plane.normal_, plane.distance_ - Vector3.Dot(plane.normal_, translation));
	}
}
