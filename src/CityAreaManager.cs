/*
 * Tracks which grid tiles carry a floor component, forming the city area, and keeps edges: for
 * each floor tile, the directions, diagonals included, toward neighbouring tiles without a floor.
 * Floor additions and removals reach it through a delayed register and are noted in changedTiles;
 * floors that already exist are added in the constructor. Simulate must be called each tick: it
 * runs the register's handlers, updates edges around every changed tile, clears the changes and
 * raises onFloorsChanged once if any were processed.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;

    public class CityAreaManager
    {
        public event Action onFloorsChanged;

        /// <summary>
        /// Floor callbacks from ObjectsManager pass through this register; Simulate calls its
        /// CallHandlers before processing changes.
        /// </summary>
        private DelayedAddRegister<MapObjectComponentFloor> floorsAdder;
        private Dictionary<GridPosition, MapObjectComponentFloor> floors = new Dictionary<GridPosition, MapObjectComponentFloor>();
        private HashSet<GridPosition> freeFloors = new HashSet<GridPosition>();
        /// <summary>
        /// A tile with no remaining directions is removed, so only floor tiles that border a
        /// floorless tile have an entry.
        /// </summary>
        private Dictionary<GridPosition, ConnectionDirections> edges = new Dictionary<GridPosition, ConnectionDirections>();
        /// <summary>
        /// Tiles touched since the last Simulate, true if the tile now has a floor; a later change
        /// to the same tile overwrites an earlier one.
        /// </summary>
        private Dictionary<GridPosition, bool> changedTiles = new Dictionary<GridPosition, bool>();

        private MapInstance map;
        private PubsubManager pubsub;

        public CityAreaManager(MapInstance map)
        {
            this.map = map;
            Register();
            CacheExistingObjets();
        }

        public Dictionary<GridPosition, ConnectionDirections> AllEdges => edges;
        public IEnumerable<GridPosition> CityTiles => floors.Keys;

        /// <summary>
        /// For each changed tile and its neighbours at distance 1, diagonals included: a new floor
        /// clears the neighbour's edge pointing back at it and gains an edge toward each floorless
        /// neighbour. A removed floor gives each floored neighbour an edge toward it and then loses
        /// its own entry. A lone floor thus gets an edge to every in-map neighbour, and a second
        /// floor beside it removes the first one's edge toward it.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            floorsAdder.CallHandlers();
            var anyChanged = false;
            foreach (var changedTilePair in changedTiles)
            {
                anyChanged = true;
                var searcher = new MapSearcher(map.Size).SetAllowDiagonal(true).SetSearchDistance(1, 1);
                var pos = changedTilePair.Key;
                var hasAFloor = changedTilePair.Value;
                foreach (var neighbor in searcher.GetConnectedNeighbors(pos))
                {
                    var iToN = GetDirectionIndex(pos, neighbor);
                    var iToC = GetDirectionIndex(neighbor, pos);
                    var neighborHasFloor = floors.ContainsKey(neighbor);
                    if (hasAFloor)
                    {
                        var neighborEdges = edges.GetOrDefault(neighbor);
                        if (neighborEdges[iToC])
                            RemoveEdge(neighbor, iToC);
                        if (!neighborHasFloor)
                            AddEdge(pos, iToN);
                    }
                    else if (neighborHasFloor)
                    {
                        AddEdge(neighbor, iToC);
                    }
                }

                if (!hasAFloor)
                    edges.Remove(pos);
            }

            changedTiles.Clear();

            if (anyChanged)
                onFloorsChanged?.Invoke();
        }

        public MapObjectComponentFloor GetFloor(GridPosition pos)
        {
            return floors.GetOrDefault(pos);
        }

        public ConnectionDirections GetEdgeData(GridPosition pos)
        {
            return edges.GetOrDefault(pos);
        }

        public bool IsCityTile(GridPosition pos)
        {
            return floors.ContainsKey(pos);
        }

        public bool IsCityTile(int x, int y)
        {
            return IsCityTile(new GridPosition(x, y));
        }

        public HashSet<GridPosition> GetExpansionTilesToKeepFree()
        {
            var freeTiles = this.CityTiles.ToHashSet();
            var freeRadius = GameConfig.Config.GetValue<int>("city.free-tiles-from-city");
            var neighborHandler = new MapSearcher(map.Size).SetAllowDiagonal(false).SetSearchDistance(1, freeRadius);
            // The loop runs over a copy of the city tiles, so tiles added during the loop are not
            // expanded again; each city tile adds its non-diagonal neighbours out to the
            // configured radius.
            foreach (var tile in freeTiles.ToArray())
            {
                neighborHandler.IterateNeighbors(tile, x => freeTiles.Add(x));
            }
            return freeTiles;
        }

        protected void Register()
        {
            floorsAdder = new DelayedAddRegister<MapObjectComponentFloor>(AddFloor, RemoveFloor);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentFloor>(floorsAdder.ObjectAdded, floorsAdder.ObjectRemoved);
        }

        protected void AddFloor(MapObjectComponentFloor obj)
        {
            foreach (var gridPosition in obj.GridPositions)
            {
                floors[gridPosition] = obj;
                changedTiles[gridPosition] = true;
            }
        }

        protected void RemoveFloor(MapObjectComponentFloor obj)
        {
            foreach (var gridPosition in obj.GridPositions)
            {
                floors.Remove(gridPosition);
                changedTiles[gridPosition] = false;
            }
        }
        
        protected void CacheExistingObjets()
        {
            foreach (var floor in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentFloor>())
                AddFloor(floor);
        }

        protected void RemoveEdge(GridPosition pos, int directionIndex)
        {
            // Removing the last direction drops the tile's entry, keeping only tiles with edges in
            // the map.
            edges[pos] = edges[pos].Remove(directionIndex);
            if (edges[pos].ConnectionsCount == 0)
                edges.Remove(pos);
        }

        protected void AddEdge(GridPosition pos, int directionIndex)
        {
            edges[pos] = edges.GetOrDefault(pos).Add(directionIndex);
        }

        /// <summary>
        /// Direction of dst as seen from src, from their difference; Simulate takes it both ways
        /// for each tile and neighbour pair.
        /// </summary>
        protected int GetDirectionIndex(GridPosition src, GridPosition dst)
        {
            return MapSearcher.GridPositionToDirection(dst - src);
        }
    }
}
