using System;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A tile of the map grid. Tile (x, y) covers world x..x+1 and y..y+1 (world y is the engine's z).
	/// </summary>
	[Serializable]
	public class GridPosition : IEquatable<GridPosition>, IComparable<GridPosition>
	{
		/// <summary>Corner indexes of GetWorldCorners, clockwise seen from above.</summary>
		public const int BottomLeftCornerIndex = 0;
		public const int TopLeftCornerIndex = 1;
		public const int TopRightCornerIndex = 2;
		public const int BottomRightCornerIndex = 3;

		/// <summary>Marks "no position"; it equals null, so either check finds it.</summary>
		public static readonly GridPosition NA = new GridPosition(int.MinValue, int.MinValue);
		public static readonly GridPosition Zero = new GridPosition(0, 0);
		public static readonly GridPosition One = new GridPosition(1, 1);
		public static readonly GridPosition Up = new GridPosition(0, 1);
		public static readonly GridPosition Right = new GridPosition(1, 0);
		public static readonly GridPosition Down = new GridPosition(0, -1);
		public static readonly GridPosition Left = new GridPosition(-1, 0);

		public int x;
		public int y;

		public GridPosition(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public GridPosStruct ToStruct() => new GridPosStruct(x, y);

		/// <summary>Bottom-left corner of the tile.</summary>
		public WorldPosition ToWorldPosition() => new WorldPosition(x, y);

		public WorldPosition ToWorldCenter() => new WorldPosition(x + 0.5f, y + 0.5f);

		public WorldPosition ToWorldTopRight() => new WorldPosition(x + 1, y + 1);

		/// <summary>A random point of the tile, keeping margin from its edges.</summary>
		public WorldPosition ToWorldRandom(float margin = 0f)
		{
			return new WorldPosition(x + RandomGenerator.StaticFloat(margin, 1f - margin), y + RandomGenerator.StaticFloat(margin, 1f - margin));
		}

		/// <summary>The four corners, indexed by the *CornerIndex constants.</summary>
		public WorldPosition[] GetWorldCorners()
		{
			return new[] { new WorldPosition(x, y), new WorldPosition(x, y + 1), new WorldPosition(x + 1, y + 1), new WorldPosition(x + 1, y) };
		}

		/// <summary>The point of the tile closest to pos; with inside the point is kept off the edges.</summary>
		public WorldPosition GetClosestWorldPosition(WorldPosition pos, bool inside = false)
		{
			float margin = inside ? 0.01f : 0f;
			return new WorldPosition(Mathf.Clamp(pos.x, x + margin, x + 1 - margin), Mathf.Clamp(pos.y, y + margin, y + 1 - margin));
		}

		public int GetDistanceSquared(GridPosition other)
		{
			int dx = other.x - x, dy = other.y - y;
			return dx * dx + dy * dy;
		}

		/// <summary>The bottom-left and top-right corners of the rectangle spanned by this and other.</summary>
		public void GetRect(GridPosition other, out GridPosition bottomLeft, out GridPosition topRight)
		{
			bottomLeft = new GridPosition(Math.Min(x, other.x), Math.Min(y, other.y));
			topRight = new GridPosition(Math.Max(x, other.x), Math.Max(y, other.y));
		}

		public bool IsInBounds(GridPosition size) => x >= 0 && y >= 0 && x < size.x && y < size.y;

		public static GridPosition operator +(GridPosition a, GridPosition b) => new GridPosition(a.x + b.x, a.y + b.y);
		public static GridPosition operator -(GridPosition a, GridPosition b) => new GridPosition(a.x - b.x, a.y - b.y);
		public static GridPosition operator *(GridPosition a, int m) => new GridPosition(a.x * m, a.y * m);
		public static GridPosition operator /(GridPosition a, int d) => new GridPosition(a.x / d, a.y / d);

		public static bool operator ==(GridPosition a, GridPosition b)
		{
			bool aNone = a is null || a.x == int.MinValue && a.y == int.MinValue;
			bool bNone = b is null || b.x == int.MinValue && b.y == int.MinValue;
			return aNone || bNone ? aNone && bNone : a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(GridPosition a, GridPosition b) => !(a == b);

		public bool Equals(GridPosition other) => this == other;

		public override bool Equals(object obj) => (obj is null || obj is GridPosition) && this == (GridPosition)obj;

		public override int GetHashCode() => x * 7919 + y;

		/// <summary>Orders by x, then y.</summary>
		public int CompareTo(GridPosition other) => x != other.x ? x.CompareTo(other.x) : y.CompareTo(other.y);

		public override string ToString() => x + ", " + y;

		public static explicit operator string(GridPosition pos) => pos?.ToString() ?? "null";
	}
}
