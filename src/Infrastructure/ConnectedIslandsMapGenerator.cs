using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// Generates islands joined by bridges. The start island covers the given start tiles (a 7x7
	/// square in the middle when none are given). A coarse Voronoi map of about wantedBaseQuadCount
	/// regions forms a maze: a random spanning tree links all regions, each other pair of
	/// neighbouring regions stays linked unless dropped with removeNeighborChance, and
	/// connectionsToRestore dropped links come back. Then each iteration cuts a Voronoi map with
	/// cells of one of its guide sizes; every new island is a free cell (shrunk by one tile on each
	/// side) next to an existing island, joined to it by a shortest bridge of up to
	/// MaxBridgeLength tiles, only where the two lie in the same or linked maze regions. Map values:
	/// island id, 0 for bridges, -1 for blocked. Randomness comes from RandomGenerator.Instance, so
	/// the same seed gives the same map.
	/// </summary>
	public class ConnectedIslandsMapGenerator
	{
		public const int MaxBridgeLength = 6;

		public class Settings
		{
			public GridPosition mapSize;
			public int wantedBaseQuadCount;
			public VoronoiIslandIterationDef[] iterationDefs;
			public float removeNeighborChance;
			public float voronoiVariation;
			public int connectionsToRestore;

			public Settings()
			{
			}

			/// <summary>
			/// Reads "base-quad-count", "remove-neighbor-chance", "voronoi-variation",
			/// "connections-to-restore" and "iterations", a list of objects with "guide-sizes" (a
			/// list of sizes) and "max-islands-min"/"max-islands-max".
			/// </summary>
			public Settings(GridPosition size, ConfigEntity config)
			{
				mapSize = size;
				wantedBaseQuadCount = config.GetValue<int>("base-quad-count");
				removeNeighborChance = config.GetValue<float>("remove-neighbor-chance");
				voronoiVariation = config.GetValue<float>("voronoi-variation");
				connectionsToRestore = config.GetValueOrDefault("connections-to-restore", 0);
				iterationDefs = config.GetValue<List<ConfigEntity>>("iterations").Select(x => new VoronoiIslandIterationDef()
				{
					guideSizes = x.GetValue<List<GridPosition>>("guide-sizes").ToArray(),
					maxIslandsMin = x.GetValue<int>("max-islands-min"),
					maxIslandsMax = x.GetValue<int>("max-islands-max"),
				}).ToArray();
			}
		}

		public int[,] map;

		protected Settings settings;
		protected GridPosition size;
		protected List<GridPosition> startTiles;
		protected RandomGenerator random;
		protected VoronoiMap baseQuads;
		protected HashSet<long> baseLinks;
		protected List<HashSet<int>> connections;
		protected List<GridPosition> connectionPoints;

		public ConnectedIslandsMapGenerator(Settings settings, IEnumerable<GridPosition> startTiles)
		{
			this.settings = settings;
			size = settings.mapSize;
			this.startTiles = startTiles.Where(x => x.IsInBounds(size)).ToList();
		}

		public int HighestIslandId => connections.Count - 1;

		/// <summary>Steps through the generation; map is final once the enumerator ends.</summary>
		public IEnumerator GenerateMap()
		{
			random = new RandomGenerator();
			map = new int[size.x, size.y];
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					map[x, y] = -1;
				}
			}
			connections = new List<HashSet<int>> { new HashSet<int>(), new HashSet<int>() };
			connectionPoints = new List<GridPosition> { null, null };
			if (startTiles.Count == 0)
			{
				for (int dx = -3; dx <= 3; dx++)
				{
					for (int dy = -3; dy <= 3; dy++)
					{
						startTiles.Add(new GridPosition(size.x / 2 + dx, size.y / 2 + dy));
					}
				}
			}
			foreach (var t in startTiles.Where(x => x.IsInBounds(size)))
			{
				map[t.x, t.y] = 1;
			}
			yield return null;

			BuildBaseMaze();
			yield return null;

			int wanted = 0;
			foreach (var def in settings.iterationDefs ?? new VoronoiIslandIterationDef[0])
			{
				var guide = def.guideSizes[random.RangeInt(0, def.guideSizes.Length)];
				var cells = GetFreeCells(new VoronoiMap(size.x, size.y, new GridPosition(Math.Max(1, size.x / guide.x), Math.Max(1, size.y / guide.y)), settings.voronoiVariation, random));
				int count = random.RangeInt(def.maxIslandsMin, def.maxIslandsMax + 1);
				wanted += count;
				for (int i = 0; i < count && AddIsland(cells); i++)
				{
					yield return null;
				}
			}
			if (wanted > 0 && HighestIslandId < 2)
			{
				throw new MapGenException("No island could be placed next to the start island");
			}
		}

		/// <summary>The islands of the finished map.</summary>
		public IslandsMap.State GetIslandsState()
		{
			return new IslandsMap.State()
			{
				tileIslands = map,
				highestIslandId = HighestIslandId,
				connections = connections.Select(x => x.ToArray()).ToArray(),
				connectionPoints = connectionPoints.ToArray(),
			};
		}

		protected void BuildBaseMaze()
		{
			int perAxis = Math.Max(1, (int)Math.Round(Math.Sqrt(Math.Max(1, settings.wantedBaseQuadCount))));
			baseQuads = new VoronoiMap(size.x, size.y, new GridPosition(perAxis, perAxis), settings.voronoiVariation, random);
			var neighbors = new List<long>();
			var known = new HashSet<long>();
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					int a = baseQuads.GetTileQuadrantIndex(x, y);
					foreach (var n in new[] { (x + 1, y), (x, y + 1) })
					{
						if (n.Item1 < size.x && n.Item2 < size.y && baseQuads.GetTileQuadrantIndex(n.Item1, n.Item2) != a && known.Add(LinkKey(a, baseQuads.GetTileQuadrantIndex(n.Item1, n.Item2))))
						{
							neighbors.Add(LinkKey(a, baseQuads.GetTileQuadrantIndex(n.Item1, n.Item2)));
						}
					}
				}
			}
			// Random spanning tree from the start region, so every region stays reachable.
			baseLinks = new HashSet<long>();
			var visited = new HashSet<int> { baseQuads.GetTileQuadrantIndex(startTiles[0].x, startTiles[0].y) };
			var open = new List<long>(neighbors);
			while (true)
			{
				var frontier = open.Where(k => visited.Contains((int)(k >> 32)) != visited.Contains((int)k)).ToList();
				if (frontier.Count == 0)
				{
					break;
				}
				var link = frontier[random.RangeInt(0, frontier.Count)];
				baseLinks.Add(link);
				open.Remove(link);
				visited.Add((int)(link >> 32));
				visited.Add((int)link);
			}
			var dropped = new List<long>();
			foreach (var link in open)
			{
				if (random.GetRandomValue() < settings.removeNeighborChance)
				{
					dropped.Add(link);
				}
				else
				{
					baseLinks.Add(link);
				}
			}
			for (int i = 0; i < settings.connectionsToRestore && dropped.Count > 0; i++)
			{
				int index = random.RangeInt(0, dropped.Count);
				baseLinks.Add(dropped[index]);
				dropped.RemoveAt(index);
			}
		}

		protected static long LinkKey(int a, int b)
		{
			return ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
		}

		protected bool AreLinked(GridPosition a, GridPosition b)
		{
			int qa = baseQuads.GetTileQuadrantIndex(a.x, a.y), qb = baseQuads.GetTileQuadrantIndex(b.x, b.y);
			return qa == qb || baseLinks.Contains(LinkKey(qa, qb));
		}

		/// <summary>
		/// Per region, its tiles whose four neighbours lie in the same region, off the map's outer
		/// ring; only regions of at least four such tiles that are all still blocked.
		/// </summary>
		protected List<List<GridPosition>> GetFreeCells(VoronoiMap cellsMap)
		{
			var cells = new Dictionary<int, List<GridPosition>>();
			var taken = new HashSet<int>();
			for (int x = 1; x < size.x - 1; x++)
			{
				for (int y = 1; y < size.y - 1; y++)
				{
					int q = cellsMap.GetTileQuadrantIndex(x, y);
					if (cellsMap.GetTileQuadrantIndex(x - 1, y) != q || cellsMap.GetTileQuadrantIndex(x + 1, y) != q
						|| cellsMap.GetTileQuadrantIndex(x, y - 1) != q || cellsMap.GetTileQuadrantIndex(x, y + 1) != q)
					{
						continue;
					}
					if (map[x, y] != -1)
					{
						taken.Add(q);
					}
					if (!cells.TryGetValue(q, out var list))
					{
						cells[q] = list = new List<GridPosition>();
					}
					list.Add(new GridPosition(x, y));
				}
			}
			return cells.Where(x => !taken.Contains(x.Key) && x.Value.Count >= 4).Select(x => x.Value).ToList();
		}

		/// <summary>Turns one free cell next to the islands into a new island with its bridge.</summary>
		protected bool AddIsland(List<List<GridPosition>> cells)
		{
			// Steps from the nearest island tile over blocked tiles, up to the longest bridge.
			var steps = new int[size.x, size.y];
			var parents = new GridPosition[size.x, size.y];
			var queue = new Queue<GridPosition>();
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					steps[x, y] = map[x, y] > 0 ? 0 : int.MaxValue;
					if (map[x, y] > 0)
					{
						queue.Enqueue(new GridPosition(x, y));
					}
				}
			}
			while (queue.Count > 0)
			{
				var pos = queue.Dequeue();
				if (steps[pos.x, pos.y] > MaxBridgeLength)
				{
					continue;
				}
				foreach (var d in MapSearcher.directNeighbors)
				{
					var next = pos + d;
					if (next.IsInBounds(size) && map[next.x, next.y] == -1 && steps[next.x, next.y] == int.MaxValue)
					{
						steps[next.x, next.y] = steps[pos.x, pos.y] + 1;
						parents[next.x, next.y] = pos;
						queue.Enqueue(next);
					}
				}
			}
			var candidates = new List<(List<GridPosition> cell, GridPosition end, GridPosition island)>();
			foreach (var cell in cells)
			{
				if (cell.Any(t => map[t.x, t.y] != -1))
				{
					continue;
				}
				var end = cell.OrderBy(t => steps[t.x, t.y]).First();
				int dist = steps[end.x, end.y];
				if (dist < 2 || dist == int.MaxValue)
				{
					continue;
				}
				var island = end;
				while (map[island.x, island.y] <= 0)
				{
					island = parents[island.x, island.y];
				}
				if (AreLinked(end, island))
				{
					candidates.Add((cell, end, island));
				}
			}
			if (candidates.Count == 0)
			{
				return false;
			}
			var chosen = candidates[random.RangeInt(0, candidates.Count)];
			int id = connections.Count;
			int other = map[chosen.island.x, chosen.island.y];
			foreach (var t in chosen.cell)
			{
				map[t.x, t.y] = id;
			}
			for (var p = parents[chosen.end.x, chosen.end.y]; map[p.x, p.y] == -1; p = parents[p.x, p.y])
			{
				map[p.x, p.y] = 0;
			}
			connections.Add(new HashSet<int> { other });
			connections[other].Add(id);
			connectionPoints.Add(chosen.end);
			cells.Remove(chosen.cell);
			return true;
		}
	}
}
