/*
 * Tracks which grid tiles hold map objects of the types that some construction type requires to be
 * built on. The set of types is fixed at construction time from all construction types. After
 * that, the positions follow the objects manager's add and remove events. Objects already on a map
 * that has finished caching are added right away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class BuildOnObjectManager
	{
		MapInstance map;
		private Dictionary<MapObjectType, HashSet<GridPosition>> buildLimitsObjToPos = new Dictionary<MapObjectType, HashSet<GridPosition>>();

		HashSet<MapObjectType> typesToMonitor = new HashSet<MapObjectType>();

		public BuildOnObjectManager(MapInstance map)
		{
			this.map = map;

			foreach(var construction in TypesManager.Instance.GetAllEntities<ConstructionType>())
			{
				foreach(var bOO in construction.TypeComponents.GetComponentsOfType<ConstructionComponentBuildOnObject>())
				{
					typesToMonitor.Add(bOO.RequiredObj);
					buildLimitsObjToPos[bOO.RequiredObj] = new HashSet<GridPosition>();
				}
			}

			map.ObjectsManager.onObjectAdded += ObjectAdded;
			map.ObjectsManager.onObjectRemoved += ObjectRemoved;

			if(map.IsFinishedCaching)
			{
				foreach(var obj in map.MapObjects)
				{
					ObjectAdded(obj);
				}
			}
		}

		/// <summary>
		/// Only the monitored types are keys, so asking about any other type throws from the
		/// dictionary indexer.
		/// </summary>
		public bool DoesTileHaveObj(MapObjectType type, GridPosition tile)
		{
			return buildLimitsObjToPos[type].Contains(tile);
		}

		void ObjectAdded(MapObject obj)
		{
			if(typesToMonitor.Contains(obj.Type))
			{
				HashSet<GridPosition> positions = buildLimitsObjToPos[obj.Type];
				foreach (GridPosition pos in obj.Positions)
				{
					positions.Add(pos);
				}
			}
		}

		void ObjectRemoved(MapObject obj)
		{
			if (typesToMonitor.Contains(obj.Type))
			{
				HashSet<GridPosition> positions = buildLimitsObjToPos.GetOrAddNew(obj.Type);
				foreach (GridPosition pos in obj.Positions)
				{
					positions.Remove(pos);
				}
			}
		}
	}
}
