using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// Generates a square map by running the steps listed under "steps" in its config, in order;
	/// each entry names its step class by "class" and is handed to that step. Step classes are
	/// looked up among the given step types and in their namespaces and this one. Steps share
	/// results as named data (mapData), which stays readable after generation.
	/// </summary>
	public class TileBasedMapGenerator
	{
		/// <summary>IdMapper of terrain keys to the ids in generated terrain grids.</summary>
		public const string TerrainIdsName = "~terrain-ids";
		/// <summary>Tiles kept for the city, a HashSet of GridPosition.</summary>
		public const string CityPositionsName = "~~city-positions~~";

		public GridPosition size;
		/// <summary>Map width, the reference for sizes given relative to the map.</summary>
		public int sizeRef;
		public Dictionary<string, object> mapData = new Dictionary<string, object>();

		protected ConfigEntity config;
		protected List<Type> stepTypes;

		public TypesManager TypesManager { get; protected set; }

		/// <summary>A mapSize of 0 or less takes the config's "size".</summary>
		public TileBasedMapGenerator(ConfigEntity config, int mapSize, List<Type> stepTypes, TypesManager typesManager)
		{
			this.config = config;
			this.stepTypes = stepTypes ?? new List<Type>();
			TypesManager = typesManager;
			sizeRef = mapSize > 0 ? mapSize : config.GetValue<int>("size");
			size = new GridPosition(sizeRef, sizeRef);
		}

		/// <summary>
		/// Runs every step; a non-zero seed reseeds the shared random numbers first, so the same
		/// seed and config give the same map.
		/// </summary>
		public TileBasedMapGenerator GenerateMap(int seed)
		{
			if (seed != 0)
			{
				Utils.SetRandomSeed(seed);
			}
			if (!mapData.ContainsKey(TerrainIdsName))
			{
				mapData[TerrainIdsName] = new IdMapper<string>();
			}
			foreach (var stepConfig in config.GetChild("steps").GetChildEntities())
			{
				var type = GetStepType(stepConfig.GetValue<string>(InfraConfigConstants.PropertyClass));
				var step = (TileMapGenStep)Activator.CreateInstance(type, this, stepConfig);
				step.PerformStep();
			}
			return this;
		}

		/// <summary>
		/// The data of that name; throws when missing, except that a missing RandomGenerator is
		/// made (drawing its seed from the shared one) and kept under the name.
		/// </summary>
		public T GetData<T>(string name)
		{
			if (!mapData.TryGetValue(name, out var value))
			{
				if (typeof(T) != typeof(RandomGenerator))
				{
					throw new KeyNotFoundException("No map generation data named " + name);
				}
				mapData[name] = value = new RandomGenerator();
			}
			return (T)value;
		}

		public T GetDataOrDefault<T>(string name, T defaultValue = default)
		{
			return mapData.TryGetValue(name, out var value) && value is T t ? t : defaultValue;
		}

		public void SetData(string name, object value)
		{
			mapData[name] = value;
		}

		public HashSet<GridPosition> GetCityPositions()
		{
			return GetDataOrDefault<HashSet<GridPosition>>(CityPositionsName) ?? new HashSet<GridPosition>();
		}

		protected Type GetStepType(string name)
		{
			var type = stepTypes.FirstOrDefault(t => t.Name == name || t.FullName == name);
			var assemblies = stepTypes.Select(t => t.Assembly).Append(typeof(TileMapGenStep).Assembly).Distinct().ToList();
			foreach (var ns in stepTypes.Select(t => t.Namespace).Append(typeof(TileMapGenStep).Namespace).Distinct())
			{
				type = type ?? assemblies.Select(a => a.GetType(ns + "." + name)).FirstOrDefault(t => t != null);
			}
			if (type == null || !typeof(TileMapGenStep).IsAssignableFrom(type))
			{
				throw new TypeLoadException("No map generation step class " + name);
			}
			return type;
		}
	}
}
