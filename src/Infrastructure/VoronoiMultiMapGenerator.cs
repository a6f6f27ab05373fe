using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Builds several named Voronoi maps over one tile area from config. Each child of the config
	/// is a map named by its key, with "quadrants" (regions across and up, one number or two),
	/// "variation" (anchor jitter in cells) and optionally "parent", an earlier map: each region
	/// then takes the parent's biome at its anchor, so finer maps nest into coarser ones.
	/// </summary>
	public class VoronoiMultiMapGenerator
	{
		protected int sizeX;
		protected int sizeY;
		protected Dictionary<string, VoronoiMap> maps = new Dictionary<string, VoronoiMap>();

		public VoronoiMultiMapGenerator(int sizeX, int sizeY)
		{
			this.sizeX = sizeX;
			this.sizeY = sizeY;
		}

		public void GenerateVoronoiMaps(ConfigEntity config)
		{
			var random = new RandomGenerator();
			foreach (var mapConfig in config.GetChildEntities())
			{
				var map = new VoronoiMap(sizeX, sizeY, mapConfig.GetValue<GridPosition>("quadrants"), mapConfig.GetValueOrDefault("variation", 0.5f), random);
				var parentName = mapConfig.GetValueOrDefault<string>("parent", null);
				if (parentName != null)
				{
					var parent = maps[parentName];
					for (int qx = 0; qx < map.QuadrantCount.x; qx++)
					{
						for (int qy = 0; qy < map.QuadrantCount.y; qy++)
						{
							var q = new GridPosition(qx, qy);
							map.SetBiome(q, parent.GetTileBiome(map.GetAnchor(q)));
						}
					}
				}
				maps[mapConfig.Key] = map;
			}
		}

		/// <summary>The map of that name; throws when no map of the name was generated.</summary>
		public IVoronoiMap GetVoronoiMap(string name)
		{
			return maps[name];
		}
	}
}
