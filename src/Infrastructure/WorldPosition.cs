using System;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A point on the map plane in tile units: x is the engine's x and y the engine's z, so tile
	/// (x, y) spans x..x+1 and y..y+1.
	/// </summary>
	[Serializable]
	public class WorldPosition : IEquatable<WorldPosition>
	{
		public static readonly WorldPosition Zero = new WorldPosition(0f, 0f);

		public float x;
		public float y;

		public WorldPosition(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>Takes the ground plane of v: x and z.</summary>
		public static WorldPosition FromVector3(Vector3 v) => new WorldPosition(v.x, v.z);

		public static WorldPosition FromVector2(Vector2 v) => new WorldPosition(v.x, v.y);

		/// <summary>The engine point at the given height.</summary>
		public Vector3 ToVector3(float height = 0f) => new Vector3(x, height, y);

		public Vector2 ToVector2() => new Vector2(x, y);

		/// <summary>The tile holding this point.</summary>
		public GridPosition ToGridPosition() => new GridPosition(Mathf.FloorToInt(x), Mathf.FloorToInt(y));

		public GridPosStruct ToGridPositionStruct() => new GridPosStruct(Mathf.FloorToInt(x), Mathf.FloorToInt(y));

		public float GetDistanceSquared(WorldPosition other)
		{
			float dx = other.x - x, dy = other.y - y;
			return dx * dx + dy * dy;
		}

		public float GetMagnitudeSquared() => x * x + y * y;

		public bool IsZero() => x == 0f && y == 0f;

		public static WorldPosition operator +(WorldPosition a, WorldPosition b) => new WorldPosition(a.x + b.x, a.y + b.y);
		/// <summary>Moves a by the ground part (x, z) of v.</summary>
		public static WorldPosition operator +(WorldPosition a, Vector3 v) => new WorldPosition(a.x + v.x, a.y + v.z);
		public static WorldPosition operator -(WorldPosition a, WorldPosition b) => new WorldPosition(a.x - b.x, a.y - b.y);
		public static WorldPosition operator *(WorldPosition a, float m) => new WorldPosition(a.x * m, a.y * m);
		public static WorldPosition operator /(WorldPosition a, float d) => new WorldPosition(a.x / d, a.y / d);

		public static bool operator ==(WorldPosition a, WorldPosition b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			return !(a is null) && !(b is null) && a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(WorldPosition a, WorldPosition b) => !(a == b);

		public bool Equals(WorldPosition other) => this == other;

		public override bool Equals(object obj) => obj is WorldPosition other && this == other;

		public override int GetHashCode() => x.GetHashCode() * 31 + y.GetHashCode();

		public override string ToString() => x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + y.ToString(System.Globalization.CultureInfo.InvariantCulture);

		public static explicit operator string(WorldPosition pos) => pos?.ToString() ?? "null";
	}
}
