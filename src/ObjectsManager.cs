/*
 * Extends the entity manager for map objects with two lookup indexes. One is a grid holding, per
 * tile, the objects whose Positions cover it; the other maps a resource item type to objects
 * carrying a resource component. The grid is updated in CacheObjInternal and UncacheObjInternal,
 * and the resource map through a component handler registered lazily in InitializeSelfHandlers.
 * Both therefore follow every add and remove done through the base class, and tile and range
 * queries read the grid instead of scanning all objects.
 */
using System;
using System.Collections.Generic;
using RalsaNo.State;
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class ObjectsManager : MapEntityManager<MapObject>
    {
        /// <summary>
        /// A null cell means the tile has no objects. Cells are created on first add and reset to
        /// null when their last object leaves.
        /// </summary>
        protected HashSet<MapObject>[,] objectPerTile;

        protected Dictionary<ItemType, HashSet<MapObject>> resourceObjects;

        public IEnumerable<MapObject> MapObjects
        {
            get { return Objects.Cast<MapObject>(); }
        }

        public bool IsMoving { get; protected set; }

        protected ObjectsManagerState State
        {
            get { return (ObjectsManagerState)state; }
        }

        public ObjectsManager(ObjectsManagerState state, MapInstance map) : base(state, map)
        {
            resourceObjects = new Dictionary<ItemType, HashSet<MapObject>>();
            objectPerTile = new HashSet<MapObject>[map.Size.x, map.Size.y];

            IsMoving = false;
        }

        /// <summary>
        /// Unknown resources get a new empty set. Known ones return the live index set, so changing
        /// the returned set changes the index.
        /// </summary>
        public HashSet<MapObject> GetObjectsWithResource(ItemType resource)
        {
            if (!resourceObjects.ContainsKey(resource))
                return new HashSet<MapObject>();
            return resourceObjects[resource];
        }

        public IEnumerable<MapObject> GetObjectsInTileOrNull(GridPosition pos) { return GetObjectsInTileOrNull(pos.x, pos.y); }
        /// <summary>
        /// Unchecked variant: out-of-range coordinates throw and empty tiles return null.
        /// </summary>
        public IEnumerable<MapObject> GetObjectsInTileOrNull(int x, int y)
        {
            return objectPerTile[x, y];
        }

        /// <summary>
        /// One shared empty set is returned for out-of-bounds and empty tiles, so callers must not
        /// add to it.
        /// </summary>
        HashSet<MapObject> emptySet = new HashSet<MapObject>();
        public HashSet<MapObject> GetObjectsInTile(GridPosition pos) { return GetObjectsInTile(pos.x, pos.y); }
        public HashSet<MapObject> GetObjectsInTile(int x, int y)
        {
            if (!MapUtils.IsInBounds(x, y, map.Size.x, map.Size.y))
                return emptySet;
            var o = objectPerTile[x, y];
            return o != null ? o : emptySet;
        }

        public IEnumerable<T> GetComponentsInTile<T>(GridPosition pos)
        {
            var components = new List<T>();
            foreach (var obj in GetObjectsInTile(pos))
            {
                components.AddRange(obj.GetComponentsOfType<T>());
            }

            return components;
        }

        public IEnumerable<T> GetAllComponentsOfType<T>()
        {
            var components = new List<T>();
            foreach (var obj in this.Objects)
            {
                components.AddRange(obj.GetComponentsOfType<T>());
            }

            return components;
        }

        /// <summary>
        /// Pairs each object with every component of its type, so a type component is listed once
        /// per object of that type.
        /// </summary>
        public List<KeyValuePair<MapObject, T>> GetAllTypeComponentsOfType<T>()
        {
            var components = new List<KeyValuePair<MapObject, T>>();
            foreach (var obj in this.Objects)
            {
                foreach (var comp in obj.Type.TypeComponents.GetComponentsOfType<T>())
                {
                    components.Add(new KeyValuePair<MapObject, T>(obj, comp));
                }
            }

            return components;
        }

        /// <summary>
        /// Scans the footprint grown by the distance rounded up; for example, distance 2.5 around
        /// tiles (4,4) to (5,5) scans 1 to 8 on both axes. checkedObjs keeps multi-tile objects
        /// from being tested twice. The limit is distance times StraightCost, the scale in which
        /// GetDistanceMultiplied is compared.
        /// </summary>
        public IEnumerable<MapObject> GetObjectsInRange(MapObjectPositionCalc calc, float distance, Func<MapObject, bool> filter)
        {
            var res = new List<MapObject>();
            var checkedObjs = new HashSet<MapObject>();

            var dist = Mathf.CeilToInt(distance);
            for (int i = calc.botLeft.x - dist; i <= calc.topRight.x + dist; i++)
            {
                for (int j = calc.botLeft.y - dist; j <= calc.topRight.y + dist; j++)
                {
                    if (!map.IsInBounds(i, j))
                        continue;
                    var pos = new GridPosition(i, j); 

                    var objs = GetObjectsInTile(pos);
                    foreach (var obj in objs)
                    {
                        if (checkedObjs.Contains(obj))
                            continue;
                        checkedObjs.Add(obj);

                        var d = obj.GetDistanceMultiplied(calc);
                        if (d > (distance * DijkstraPathCalculator.StraightCost))
                            continue;

                        if (filter != null && !filter(obj))
                            continue;
                        res.Add(obj);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// IsMoving is true only during the remove and re-add, so handlers can tell a move from a
        /// real removal. The original still gets ObjectDestroyed, and the returned object is a new
        /// one built from its updated state.
        /// </summary>
        public MapObject MoveObject(MapObject origObj, WorldPosition pos, int rotation)
        {
            IsMoving = true;

            RemoveObject(origObj);
            origObj.SetPosition(pos, rotation);
            var newObj = AddObject(origObj._GetState());

            IsMoving = false;

            return newObj;
        }

        protected override void InitializeSelfHandlers()
        {
            this.RegisterComponentHandler<MapObjectComponentResource>(CacheResource, UncacheResource);

            base.InitializeSelfHandlers();
        }

        /// <summary>
        /// Construction errors are logged and turned into null, so CacheObjects drops that state
        /// instead of the whole load failing.
        /// </summary>
        protected override MapObject CreateNewEntity(GameEntityState objState)
        {
            var state = (MapObjectState)objState;
            try
            {
                return new MapObject(state, map);
            }
            catch (Exception e)
            {
                Debug.LogError("Couldn't create object, exception below.");
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Positions outside the map are skipped, so an object overhanging the edge is indexed only
        /// on its in-map tiles.
        /// </summary>
        protected override void CacheObjInternal(MapObject obj)
        {
            foreach (var pos in obj.Positions)
            {
                if (!MapUtils.IsInBounds(pos, map.Size))
                    continue;

                if (objectPerTile[pos.x, pos.y] == null)
                    objectPerTile[pos.x, pos.y] = new HashSet<MapObject>();
                objectPerTile[pos.x, pos.y].Add(obj);
            }
        }

        protected override void UncacheObjInternal(MapObject obj)
        {
            foreach (var pos in obj.Positions)
            {
                if (!MapUtils.IsInBounds(pos, map.Size))
                    continue;

                objectPerTile[pos.x, pos.y]?.Remove(obj);
                if (objectPerTile[pos.x, pos.y] != null && objectPerTile[pos.x, pos.y].Count == 0)
                    objectPerTile[pos.x, pos.y] = null;
            }
        }

        protected void CacheResource(MapObjectComponentResource component)
        {
            var res = component.Resource;
            if (!resourceObjects.ContainsKey(res))
                resourceObjects[res] = new HashSet<MapObject>();
            resourceObjects[res].Add(component.MapObject);
        }

        /// <summary>
        /// Assumes CacheResource ran for this component; an unknown resource throws
        /// KeyNotFoundException. Emptied sets stay in the dictionary.
        /// </summary>
        protected void UncacheResource(MapObjectComponentResource component)
        {
            var res = component.Resource;
            resourceObjects[res].Remove(component.MapObject);
        }
    }
}
