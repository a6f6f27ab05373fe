using System;

namespace Infrastructure
{
	/// <summary>
	/// Value-type twin of GridPosition for path searches that must not allocate.
	/// </summary>
	[Serializable]
	public struct GridPosStruct : IEquatable<GridPosStruct>
	{
		/// <summary>Marks "no position", e.g. the parent of a search's source.</summary>
		public static readonly GridPosStruct Null = new GridPosStruct(int.MinValue, int.MinValue);

		public int x;
		public int y;

		public GridPosStruct(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public bool IsNull => this == Null;

		public GridPosition ToGridPosition() => new GridPosition(x, y);

		public WorldPosition ToWorldCenter() => new WorldPosition(x + 0.5f, y + 0.5f);

		public bool IsInBounds(GridPosition size) => x >= 0 && y >= 0 && x < size.x && y < size.y;

		public static bool operator ==(GridPosStruct a, GridPosStruct b) => a.x == b.x && a.y == b.y;

		public static bool operator !=(GridPosStruct a, GridPosStruct b) => a.x != b.x || a.y != b.y;

		public bool Equals(GridPosStruct other) => this == other;

		public override bool Equals(object obj) => obj is GridPosStruct other && this == other;

		public override int GetHashCode() => x * 7919 + y;

		public override string ToString() => x + ", " + y;
	}
}
