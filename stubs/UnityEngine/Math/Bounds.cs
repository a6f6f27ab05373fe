// Stand-in for the engine's Bounds: an axis-aligned box with real containment and intersection tests; leaves out members the game never calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 center_;
		private Vector3 extents_;

		public Bounds(Vector3 center, Vector3 size)
		{
			center_ = center;
			extents_ = size * 0.5f;
		}

		public Vector3 center { get => center_; set => center_ = value; }
		public Vector3 extents { get => extents_; set => extents_ = value; }
		public Vector3 size { get => extents_ * 2f; set => extents_ = value * 0.5f; }
		public Vector3 min { get => center_ - extents_; set => SetMinMax(value, max); }
		public Vector3 max { get => center_ + extents_; set => SetMinMax(min, value); }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			extents_ = (max - min) * 0.5f;
			center_ = min + extents_;
		}

		public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		public static bool operator ==(Bounds a, Bounds b) => a.center_ == b.center_ && a.extents_ == b.extents_;
		public static bool operator !=(Bounds a, Bounds b) => !(a == b);

		public bool Equals(Bounds other) => center_.Equals(other.center_) && extents_.Equals(other.extents_);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		/// <summary>
		/// Unlike Unity, which xors the hashes of center and extents with a shift, this uses
		/// HashCode.Combine, which is seeded per process, so the value changes between runs.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(center_, extents_);
		public override string ToString() => "Center: " + center_ + ", Extents: " + extents_;
	}
}
