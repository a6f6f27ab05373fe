using System;

namespace Infrastructure
{
	/// <summary>
	/// The set of directions in which a tile connects, one bit per direction index (0-3 the direct
	/// sides clockwise from up, 4-7 the diagonals). A value type: Add and Remove change this copy
	/// and return it.
	/// </summary>
	[Serializable]
	public struct ConnectionDirections
	{
		public const int ShapeIndexOneSide = 0;
		public const int ShapeIndexTwoOpposites = 1;
		public const int ShapeIndexL = 2;
		public const int ShapeIndexT = 3;
		public const int ShapeIndexAllSides = 4;
		public const int ShapeIndexDiagonals = 5;

		public byte mask;

		public ConnectionDirections(params int[] directions)
		{
			mask = 0;
			foreach (int direction in directions)
			{
				Add(direction);
			}
		}

		public bool this[int direction] => IsOn(direction);

		public int ConnectionsCount
		{
			get
			{
				int count = 0;
				for (int bits = mask; bits != 0; bits >>= 1)
				{
					count += bits & 1;
				}
				return count;
			}
		}

		public bool IsOn(int direction) => (mask & (1 << direction)) != 0;

		public ConnectionDirections Add(int direction)
		{
			mask |= (byte)(1 << direction);
			return this;
		}

		public ConnectionDirections Remove(int direction)
		{
			mask &= (byte)~(1 << direction);
			return this;
		}

		/// <summary>Removes every direction that other holds.</summary>
		public ConnectionDirections Remove(ConnectionDirections other)
		{
			mask &= (byte)~other.mask;
			return this;
		}

		public static bool operator ==(ConnectionDirections a, ConnectionDirections b) => a.mask == b.mask;

		public static bool operator !=(ConnectionDirections a, ConnectionDirections b) => a.mask != b.mask;

		public override bool Equals(object obj) => obj is ConnectionDirections other && other.mask == mask;

		public override int GetHashCode() => mask;

		public override string ToString() => Convert.ToString(mask, 2).PadLeft(8, '0');
	}
}
