using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Islands of a generated map and the bridges between them. Island 1 is the starting island;
	/// ids run up to HighestIslandId, though an id may have no tiles. A tile holds its island id,
	/// 0 on walkable land outside any island (bridges), or a negative value when blocked.
	/// Distances count bridges crossed.
	/// </summary>
	public class IslandsMap
	{
		[Serializable]
		public class State
		{
			public int[,] tileIslands;
			public int highestIslandId;
			/// <summary>Per island, the ids it has a bridge to.</summary>
			public int[][] connections;
			/// <summary>Per island, the island tile where its bridge toward the start leaves; null for none.</summary>
			public GridPosition[] connectionPoints;
		}

		protected State state;
		protected HashSet<GridPosition>[] islandTiles;

		public GridPosition[] islandConnectionPoints => state.connectionPoints;
		public int HighestIslandId => state.highestIslandId;

		public IslandsMap(State state)
		{
			this.state = state;
			islandTiles = new HashSet<GridPosition>[state.highestIslandId + 1];
			for (int x = 0; x < state.tileIslands.GetLength(0); x++)
			{
				for (int y = 0; y < state.tileIslands.GetLength(1); y++)
				{
					int id = state.tileIslands[x, y];
					if (id > 0 && id <= state.highestIslandId)
					{
						(islandTiles[id] ?? (islandTiles[id] = new HashSet<GridPosition>())).Add(new GridPosition(x, y));
					}
				}
			}
		}

		public int GetTileIsland(int x, int y)
		{
			return state.tileIslands[x, y];
		}

		/// <summary>The island's tiles, or null when the id has none.</summary>
		public HashSet<GridPosition> GetIslandTiles(int islandId)
		{
			return islandId > 0 && islandId < islandTiles.Length ? islandTiles[islandId] : null;
		}

		/// <summary>Bridges to cross from fromIsland to each island id; -1 where none leads.</summary>
		public int[] GetDistances(int fromIsland)
		{
			var distances = new int[state.highestIslandId + 1];
			for (int i = 0; i < distances.Length; i++)
			{
				distances[i] = -1;
			}
			var queue = new Queue<int>();
			distances[fromIsland] = 0;
			queue.Enqueue(fromIsland);
			while (queue.Count > 0)
			{
				int id = queue.Dequeue();
				foreach (int next in state.connections[id] ?? new int[0])
				{
					if (distances[next] < 0)
					{
						distances[next] = distances[id] + 1;
						queue.Enqueue(next);
					}
				}
			}
			return distances;
		}

		/// <summary>Ids reachable from fromIsland in minDistance..maxDistance bridges that pass filter.</summary>
		public List<int> GetIslandsInDistnace(int fromIsland, int minDistance, int maxDistance, Func<int, bool> filter)
		{
			var distances = GetDistances(fromIsland);
			var result = new List<int>();
			for (int i = 1; i < distances.Length; i++)
			{
				if (distances[i] >= minDistance && distances[i] <= maxDistance && (filter == null || filter(i)))
				{
					result.Add(i);
				}
			}
			return result;
		}
	}
}
