using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Finds the tiles of a region lying minDistance..maxDistance steps (without diagonals) inside
	/// its border. Border tiles, distance 0, are region tiles with a side neighbour outside the
	/// region or off the map.
	/// </summary>
	public class DistanceFromBorderSearcher
	{
		protected HashSet<GridPosition> tiles;
		protected int minDistance;
		protected int maxDistance;
		protected GridPosition size;

		public DistanceFromBorderSearcher(HashSet<GridPosition> tiles, int minDistance, int maxDistance, GridPosition size)
		{
			this.tiles = tiles;
			this.minDistance = minDistance;
			this.maxDistance = maxDistance;
			this.size = size;
		}

		public List<GridPosition> GetTiles()
		{
			var result = new List<GridPosition>();
			var distances = new Dictionary<GridPosition, int>();
			var queue = new Queue<GridPosition>();
			foreach (var tile in tiles)
			{
				foreach (var d in MapSearcher.directNeighbors)
				{
					var n = tile + d;
					if (!n.IsInBounds(size) || !tiles.Contains(n))
					{
						distances[tile] = 0;
						queue.Enqueue(tile);
						break;
					}
				}
			}
			while (queue.Count > 0)
			{
				var pos = queue.Dequeue();
				int dist = distances[pos];
				if (dist >= minDistance)
				{
					result.Add(pos);
				}
				if (dist >= maxDistance)
				{
					continue;
				}
				foreach (var d in MapSearcher.directNeighbors)
				{
					var n = pos + d;
					if (tiles.Contains(n) && !distances.ContainsKey(n))
					{
						distances[n] = dist + 1;
						queue.Enqueue(n);
					}
				}
			}
			return result;
		}
	}
}
