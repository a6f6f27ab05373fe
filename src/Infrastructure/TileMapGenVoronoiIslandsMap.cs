using System.Collections;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Map generation step that lays out islands and bridges with ConnectedIslandsMapGenerator (its
	/// settings read from this step's config), starting from the generator's city positions. It
	/// stores a terrain id grid under "result": "land-terrain" where walkable, "blocked-terrain"
	/// elsewhere, and the islands under "islandsmap" when given. Islands saved under
	/// "~saved-islands-data~" are used instead of generating. A failed try is retried up to five
	/// times.
	/// </summary>
	public class TileMapGenVoronoiIslandsMap : TileMapGenStep
	{
		public const string SavedIslandsName = "~saved-islands-data~";
		public const int Attempts = 5;

		/// <summary>The islands made last, kept for saving them to a file.</summary>
		public static IslandsMap.State savedIslandMap;

		public TileMapGenVoronoiIslandsMap(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
		}

		public override void PerformStep()
		{
			var state = gen.GetDataOrDefault<IslandsMap.State>(SavedIslandsName) ?? Generate();
			savedIslandMap = state;
			var mapper = GetTerrainMapper();
			int land = mapper.GetId(config.GetValue<string>("land-terrain"));
			int blocked = mapper.GetId(config.GetValue<string>("blocked-terrain"));
			var terrains = new int[gen.size.x, gen.size.y];
			for (int x = 0; x < gen.size.x; x++)
			{
				for (int y = 0; y < gen.size.y; y++)
				{
					terrains[x, y] = state.tileIslands[x, y] >= 0 ? land : blocked;
				}
			}
			gen.SetData(config.GetValue<string>("result"), terrains);
			var islandsName = config.GetValueOrDefault<string>("islandsmap", null);
			if (islandsName != null)
			{
				gen.SetData(islandsName, state);
			}
		}

		protected IslandsMap.State Generate()
		{
			var settings = new ConnectedIslandsMapGenerator.Settings(gen.size, config);
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					var generator = new ConnectedIslandsMapGenerator(settings, gen.GetCityPositions());
					IEnumerator steps = generator.GenerateMap();
					while (steps.MoveNext())
					{
					}
					return generator.GetIslandsState();
				}
				catch (MapGenException e) when (attempt < Attempts)
				{
					Debug.LogWarning("Islands generation failed, trying again: " + e.Message);
				}
			}
		}
	}
}
