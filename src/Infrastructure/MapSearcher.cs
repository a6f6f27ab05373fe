using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Breadth-first search over the tiles of a map. Direction indexes match ConnectionDirections:
	/// 0-3 the direct sides clockwise from up, 4-7 the diagonals, diagonal i lying between direct
	/// sides i and i+1. Diagonal steps are allowed unless SetAllowDiagonal(false) is called.
	/// </summary>
	public class MapSearcher
	{
		public const int Up = 0;
		public const int Left = 3;
		/// <summary>Index of the down-left diagonal within diagonalNeighbors alone.</summary>
		public const int SoloDownLeft = 2;

		public static readonly GridPosition[] directNeighbors = { GridPosition.Up, GridPosition.Right, GridPosition.Down, GridPosition.Left };
		public static readonly GridPosition[] diagonalNeighbors = { new GridPosition(1, 1), new GridPosition(1, -1), new GridPosition(-1, -1), new GridPosition(-1, 1) };
		public static readonly GridPosition[] allNeighbors = { directNeighbors[0], directNeighbors[1], directNeighbors[2], directNeighbors[3], diagonalNeighbors[0], diagonalNeighbors[1], diagonalNeighbors[2], diagonalNeighbors[3] };
		public static readonly ConnectionDirections directDirections = new ConnectionDirections(0, 1, 2, 3);
		public static readonly ConnectionDirections diagonalDirections = new ConnectionDirections(4, 5, 6, 7);

		protected GridPosition size;
		protected bool allowDiagonal = true;
		protected int minDistance;
		protected int maxDistance = int.MaxValue;
		protected Func<int, int, bool> isValid;

		public MapSearcher(GridPosition size)
		{
			this.size = size;
		}

		/// <summary>Direction index (0-7) of a one-step offset, or -1 for any other offset.</summary>
		public static int GridPositionToDirection(GridPosition delta)
		{
			return Array.IndexOf(allNeighbors, delta);
		}

		public MapSearcher SetAllowDiagonal(bool allow)
		{
			allowDiagonal = allow;
			return this;
		}

		/// <summary>Results keep only tiles whose step count from the sources lies in min..max.</summary>
		public MapSearcher SetSearchDistance(int min, int max)
		{
			minDistance = min;
			maxDistance = max;
			return this;
		}

		/// <summary>Only tiles passing the test are entered and returned; null allows every tile.</summary>
		public MapSearcher SetValidFunc(Func<int, int, bool> isValid)
		{
			this.isValid = isValid;
			return this;
		}

		public List<GridPosition> GetConnectedNeighbors(GridPosition source)
		{
			return GetConnectedNeighbors(new[] { source });
		}

		/// <summary>
		/// Valid tiles reachable from the sources through valid tiles, nearest first. The search
		/// always starts from the sources; a source is returned only if it is valid itself.
		/// </summary>
		public List<GridPosition> GetConnectedNeighbors(IEnumerable<GridPosition> sources)
		{
			var result = new List<GridPosition>();
			Search(sources, (pos, dist) =>
			{
				if (dist >= minDistance)
				{
					result.Add(pos);
				}
				return false;
			});
			return result;
		}

		public HashSet<GridPosition> GetConnectedNeighborsHashSet(IEnumerable<GridPosition> sources)
		{
			return new HashSet<GridPosition>(GetConnectedNeighbors(sources));
		}

		/// <summary>Calls action on every tile GetConnectedNeighbors(source) would return.</summary>
		public void IterateNeighbors(GridPosition source, Action<GridPosition> action)
		{
			foreach (var pos in GetConnectedNeighbors(source))
			{
				action(pos);
			}
		}

		/// <summary>
		/// The valid tile closest to source in steps, searching across invalid tiles too; source
		/// itself when it is valid, NA when no tile of the map is valid.
		/// </summary>
		public GridPosition GetClosestValidNeighbor(GridPosition source)
		{
			var test = isValid;
			var found = GridPosition.NA;
			isValid = null;
			var max = maxDistance;
			maxDistance = int.MaxValue;
			try
			{
				Search(new[] { source }, (pos, dist) =>
				{
					if (test == null || test(pos.x, pos.y))
					{
						found = pos;
						return true;
					}
					return false;
				});
			}
			finally
			{
				isValid = test;
				maxDistance = max;
			}
			return found;
		}

		/// <summary>
		/// Tiles from start to the nearest valid tile that isTarget accepts, both included, through
		/// valid tiles within the search distance; null when none is reached.
		/// </summary>
		public List<GridPosition> GetBFSRoute(GridPosition start, Func<GridPosition, bool> isTarget)
		{
			var parents = new GridPosition[size.x, size.y];
			List<GridPosition> route = null;
			Search(new[] { start }, (pos, dist) =>
			{
				if (!isTarget(pos))
				{
					return false;
				}
				route = new List<GridPosition>();
				for (var p = pos; p != null; p = parents[p.x, p.y])
				{
					route.Insert(0, p);
				}
				return true;
			}, parents);
			return route;
		}

		/// <summary>Visits tiles in order of step count; visit returns true to stop.</summary>
		protected void Search(IEnumerable<GridPosition> sources, Func<GridPosition, int, bool> visit, GridPosition[,] parents = null)
		{
			var distances = new int[size.x, size.y];
			var queue = new Queue<GridPosition>();
			foreach (var s in sources)
			{
				if (s == null || !s.IsInBounds(size) || distances[s.x, s.y] != 0)
				{
					continue;
				}
				distances[s.x, s.y] = 1;
				queue.Enqueue(s);
			}
			var neighbors = allowDiagonal ? allNeighbors : directNeighbors;
			while (queue.Count > 0)
			{
				var pos = queue.Dequeue();
				int dist = distances[pos.x, pos.y] - 1;
				if ((isValid == null || isValid(pos.x, pos.y)) && visit(pos, dist))
				{
					return;
				}
				if (dist >= maxDistance)
				{
					continue;
				}
				foreach (var d in neighbors)
				{
					int nx = pos.x + d.x, ny = pos.y + d.y;
					if (nx < 0 || ny < 0 || nx >= size.x || ny >= size.y || distances[nx, ny] != 0 || (isValid != null && !isValid(nx, ny)))
					{
						continue;
					}
					distances[nx, ny] = dist + 2;
					queue.Enqueue(new GridPosition(nx, ny));
					if (parents != null)
					{
						parents[nx, ny] = pos;
					}
				}
			}
		}
	}
}
