using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Searches over the tiles of a map instance.
	/// </summary>
	public static class MapInstanceExtensions
	{
		public static List<GridPosition> GetConnectedNeighbors(this IMapInstance map, GridPosition source, int minDistance, int maxDistance, Func<GridPosition, GridPosition, bool> canStep, bool allowDiagonal = false)
		{
			return map.GetConnectedNeighbors(new[] { source }, minDistance, maxDistance, canStep, allowDiagonal);
		}

		/// <summary>
		/// Tiles reachable from the sources in minDistance..maxDistance steps, nearest first; a step
		/// from src to dst is taken only where canStep(src, dst) holds. The sources count as step 0.
		/// </summary>
		public static List<GridPosition> GetConnectedNeighbors(this IMapInstance map, IEnumerable<GridPosition> sources, int minDistance, int maxDistance, Func<GridPosition, GridPosition, bool> canStep, bool allowDiagonal = false)
		{
			var size = map.Size;
			var result = new List<GridPosition>();
			var steps = new int[size.x, size.y];
			var queue = new Queue<GridPosition>();
			foreach (var s in sources)
			{
				if (s != null && s.IsInBounds(size) && steps[s.x, s.y] == 0)
				{
					steps[s.x, s.y] = 1;
					queue.Enqueue(s);
				}
			}
			var neighbors = allowDiagonal ? MapSearcher.allNeighbors : MapSearcher.directNeighbors;
			while (queue.Count > 0)
			{
				var pos = queue.Dequeue();
				int dist = steps[pos.x, pos.y] - 1;
				if (dist >= minDistance)
				{
					result.Add(pos);
				}
				if (dist >= maxDistance)
				{
					continue;
				}
				foreach (var d in neighbors)
				{
					var next = pos + d;
					if (next.IsInBounds(size) && steps[next.x, next.y] == 0 && canStep(pos, next))
					{
						steps[next.x, next.y] = dist + 2;
						queue.Enqueue(next);
					}
				}
			}
			return result;
		}
	}
}
