/*
 * Snapshots a map's size, terrain grid, placed objects, units, rail links and access points into a
 * serializable state, saves it as a binary file in a save folder, and rebuilds a city map from it.
 * CreateData fills the state through Initialize. SaveToFile and LoadFromFile go through
 * GetObjectData and the serialization constructor, which share one key for the state. Types are
 * kept by their string keys, so CreateCityMapFromData resolves them again through TypesManager,
 * then builds terrain, objects and units in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Infrastructure;
using UnityEngine;

//This is used for saving/loading maps that contain certain static information if it should be initialized with a new seed
namespace RalsaNo
{
	[System.Serializable]
	public class MapCreationData : ISerializable
	{
		/// <summary>
		/// Relative path, so it resolves against the process working directory; every save and load
		/// path is built from it.
		/// </summary>
		protected static string saveDir = "MapSaves";

		[System.Serializable]
		public class MapCreationDataState
		{
			public GridPosition size;
			/// <summary>
			/// Per tile, indexed [x, y], an index into terrainIds rather than a terrain id.
			/// </summary>
			public int[,] terrains;
			public string[] terrainIds;
			public Dictionary<string, ObjectData[]> objects;
			public Dictionary<string, UnitData[]> units;
			public HashSet<KeyValuePair<GridPosition, GridPosition>> railConnections;
			/// <summary>
			/// Each entry maps an input-side grid position to the output-side position and the
			/// slot's item id, with -1 when the slot has no item type.
			/// </summary>
			public HashSet<KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>> accessPoints;
		}

		[System.Serializable]
		public struct ObjectData
		{
			public WorldPosition worldPosition;
			public int rotation;
		}

		[System.Serializable]
		public struct UnitData
		{
			public WorldPosition worldPosition;
		}

		/// <summary>
		/// Filled by Initialize or by the serialization constructor; the private constructor leaves
		/// it null until CreateData calls Initialize.
		/// </summary>
		protected MapCreationDataState state;

		/// <summary>
		/// Returns bare file names without the folder, ready to pass to LoadFromFile; an empty list
		/// when the folder does not exist yet.
		/// </summary>
		public static List<string> GetAllFiles()
		{
			List<string> files = new List<string>();
			if(Directory.Exists(saveDir))
			{
				return Directory.GetFiles(saveDir).Select(Path.GetFileName).ToList();
			}
			return files;
		}

		protected static string GetFilePath(string filename)
		{
			return saveDir + Path.DirectorySeparatorChar + filename;
		}

		public static MapCreationData CreateData(MapInstance map)
		{
			MapCreationData data = new MapCreationData();
			data.Initialize(map);
			return data;
		}

		/// <summary>
		/// Needs a populated state. Maps each palette index to the id of the terrain type with that
		/// key now, then translates every tile; a stored index with no palette entry makes the
		/// lookup throw KeyNotFoundException.
		/// </summary>
		public MapInstance CreateCityMapFromData(SystemsManager systemsManager)
		{
			GridPosition size = state.size;
			int[,] terrains = new int[size.x, size.y];
			Dictionary<int, int> terrainLookup = new Dictionary<int, int>();

			for(int i=0; i < state.terrainIds.Length; i++)
			{
				string terrName = state.terrainIds[i];
				terrainLookup[i] = TypesManager.Instance.GetByKey<TerrainType>(terrName).Id;
			}

			for(int x=0; x < size.x; x++)
			{
				for(int y=0; y < size.y; y++)
				{
					terrains[x, y] = terrainLookup[state.terrains[x, y]];
				}
			}

			MapInstance mapInstance = systemsManager.MapManager.CreateCityMap(size, terrains, null);

			//Add map objects
			foreach(var kv in state.objects)
			{
				MapObjectType tObj = TypesManager.Instance.GetByKey<MapObjectType>(kv.Key);
				foreach(ObjectData data in kv.Value)
				{
					mapInstance.AddMapObject(tObj.CreateObjectState(data.worldPosition, data.rotation, null));
				}
			}

			//Add units
			foreach(var kv in state.units)
			{
				UnitType tObj = TypesManager.Instance.GetByKey<UnitType>(kv.Key);
				foreach(UnitData data in kv.Value)
				{
					mapInstance.AddUnit(tObj.CreateUnitState(data.worldPosition));
				}
			}

			return mapInstance;
		}

		private MapCreationData()
		{

		}

		/// <summary>
		/// Size must be set first, since SetTerrains allocates its grid from it.
		/// </summary>
		private void Initialize(MapInstance map)
		{
			state = new MapCreationDataState();
			state.size = map.Size;
			SetTerrains(map);
			SetObjects(map);
			SetUnits(map);
		}

		/// <summary>
		/// Builds a palette in first-seen order, scanning x outer and y inner. Example: tiles
		/// (0,0)=A, (0,1)=B, (1,0)=A, (1,1)=B give terrainIds [A, B] and cells 0, 1, 0, 1.
		/// </summary>
		private void SetTerrains(MapInstance map)
		{
			state.terrains = new int[state.size.x, state.size.y];
			var terrainList = new List<string>();
			var terrainInds = new Dictionary<TerrainType, int>();
			for(int x = 0; x < state.size.x; x++)
			{
				for(int y=0; y < state.size.y; y++)
				{
					var terr = map.GetTerrainIntile(x, y);
					if(!terrainInds.ContainsKey(terr))
					{
						int ind = terrainList.Count;
						terrainInds[terr] = ind;
						terrainList.Add(terr.Key);
					}
					state.terrains[x, y] = terrainInds[terr];
				}
			}
			state.terrainIds = terrainList.ToArray();
		}

		private void SetObjects(MapInstance map)
		{
			var objectDic = new Dictionary<MapObjectType, List<ObjectData>>();
			var objRailConnections = new HashSet<KeyValuePair<GridPosition, GridPosition>>();
			var objAccessPoints = new HashSet<KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>>();

			foreach(MapObject obj in map.ObjectsManager.Objects)
			{
				// Types flagged IgnoreInMapGenData are skipped entirely, including their rail
				// links and access points.
				if(!obj.Type.IgnoreInMapGenData)
				{
					objectDic.GetOrAddNew(obj.Type).Add(new ObjectData(){worldPosition = obj.CenterPosition, rotation = obj.Rotation});
					// Only the first transport component is read; its node and each destination
					// become one directed pair, duplicates collapsing in the set.
					var railConns = obj.GetComponentsOfType<MapObjectComponentTransport>().FirstOrDefault();
					if (railConns != null)
					{
						GridPosition from = railConns.NodePosition;
						foreach (GridPosition dest in railConns.GetDestinations())
						{
							objRailConnections.Add(new KeyValuePair<GridPosition, GridPosition>(from, dest));
						}
					}
					var accessPoints = map.TransportSystem.InputOutputManager.GetObjSlots(obj);
					foreach(var slot in accessPoints)
					{
						// Normalizes each slot to read input then output: for an output slot the
						// slot position is the output and the object's closest tile the input, and
						// the reverse for an input slot.
						GridPosition gout = slot.IsOutput ? slot.position : obj.GetClosestPosition(slot.position);
						GridPosition gin = slot.IsOutput ? obj.GetClosestPosition(slot.position) : slot.position;
						int itemid = slot.ItemType?.Id ?? -1;
						objAccessPoints.Add(new KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>(gin, new KeyValuePair<GridPosition, int>(gout, itemid)));
					}
				}
			}

			// Keyed by each type's Key string; two types sharing a key would make ToDictionary
			// throw ArgumentException.
			state.objects = objectDic.ToDictionary(x => x.Key.Key, x=>x.Value.ToArray());
			state.railConnections = objRailConnections;
			state.accessPoints = objAccessPoints;
		}

		private void SetUnits(MapInstance map)
		{
			var unitDic = new Dictionary<UnitType, List<UnitData>>();
			foreach(Unit obj in map.UnitsManager.Objects)
			{
				unitDic.GetOrAddNew(obj.Type).Add(new UnitData(){worldPosition = obj.CenterPosition});
			}
			state.units = unitDic.ToDictionary(x => x.Key.Key, x=>x.Value.ToArray());
		}

		//Serialization
		public MapCreationData(SerializationInfo info, StreamingContext ctxt)
		{
			// This key must match the one written in GetObjectData.
			state = (MapCreationDataState)info.GetValue("mapCreationState", typeof(MapCreationDataState));
			Debug.Log("State is null: "+(state == null).ToString());
		}

		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("mapCreationState", state);
		}

		public void SaveToFile(string fileName)
		{
			string filePath = GetFilePath(fileName);

			if (!Directory.Exists(saveDir))
			{
				Directory.CreateDirectory(saveDir);
			}

			// FileMode.Create overwrites an existing file of the same name.
			Stream stream = File.Open(filePath, FileMode.Create);
			BinaryFormatter bFormatter = new BinaryFormatter();
			bFormatter.Binder = new VersionDeserializationBinder(); 
			Debug.Log("Writing map creation data to disk");
			bFormatter.Serialize(stream, this);
			stream.Close();
		}

		public static MapCreationData LoadFromFile(string fileName)
		{
			string filePath = GetFilePath(fileName);
			// FileMode.Open throws if the file does not exist.
			Stream stream = File.Open(filePath, FileMode.Open);
			BinaryFormatter bFormatter = new BinaryFormatter();
			bFormatter.Binder = new VersionDeserializationBinder();
			Debug.Log("Loading map creation data");
			// The as cast yields null when the stream holds a different type.
			var ret = bFormatter.Deserialize(stream) as MapCreationData;
			stream.Close();
			return ret;
		}
	}
}
