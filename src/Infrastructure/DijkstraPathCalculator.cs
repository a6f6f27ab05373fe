using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Shortest distances from every tile to the nearest of a set of targets, in eight directions
	/// around blocked tiles. A straight step costs 100, a diagonal 141, and a diagonal is taken only
	/// when both tiles beside it are free. Targets are reached even when blocked themselves.
	/// </summary>
	public class DijkstraPathCalculator
	{
		public const int StraightCost = 100;
		public const int DiagonalCost = 141;

		protected GridPosition size;
		protected bool[,] blocked;
		protected int[,] distances;
		protected GridPosStruct[,] parents;

		public DijkstraPathCalculator(GridPosition size, bool[,] blocked)
		{
			this.size = size;
			this.blocked = blocked;
		}

		public void Calculate(IEnumerable<GridPosition> targets)
		{
			distances = new int[size.x, size.y];
			parents = new GridPosStruct[size.x, size.y];
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					distances[x, y] = int.MaxValue;
					parents[x, y] = GridPosStruct.Null;
				}
			}
			var open = new PriorityQueue<GridPosStruct, int>();
			foreach (var t in targets)
			{
				if (t.IsInBounds(size))
				{
					distances[t.x, t.y] = 0;
					open.Enqueue(t.ToStruct(), 0);
				}
			}
			while (open.TryDequeue(out var node, out int dist))
			{
				if (dist > distances[node.x, node.y])
				{
					continue;
				}
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						if ((dx == 0 && dy == 0) || !IsFree(node.x + dx, node.y + dy))
						{
							continue;
						}
						bool diagonal = dx != 0 && dy != 0;
						if (diagonal && (!IsFree(node.x + dx, node.y) || !IsFree(node.x, node.y + dy)))
						{
							continue;
						}
						int nd = dist + (diagonal ? DiagonalCost : StraightCost);
						int nx = node.x + dx, ny = node.y + dy;
						if (nd < distances[nx, ny])
						{
							distances[nx, ny] = nd;
							parents[nx, ny] = node;
							open.Enqueue(new GridPosStruct(nx, ny), nd);
						}
					}
				}
			}
		}

		/// <summary>Distance times 100 to the nearest target; int.MaxValue where none is reachable.</summary>
		public int GetDistanceMultiplied(int x, int y)
		{
			return distances[x, y];
		}

		/// <summary>The next tile toward the nearest target; null on targets and unreachable tiles.</summary>
		public GridPosition GetParent(int x, int y)
		{
			var p = parents[x, y];
			return p == GridPosStruct.Null ? null : new GridPosition(p.x, p.y);
		}

		protected bool IsFree(int x, int y)
		{
			return x >= 0 && y >= 0 && x < size.x && y < size.y && !blocked[x, y];
		}
	}
}
