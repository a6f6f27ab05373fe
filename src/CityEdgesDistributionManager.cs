/*
 * Decides which grid tiles of the city area carry an edge display, and attaches or removes
 * edge-display components on the floor entities there. gridToComponent records the component
 * covering each tile. multiTileDisplays records the ordered tiles of components that span two or
 * three tiles. A change to floors or to objects tagged cancel-edge triggers CityAreaChanged, which
 * drops components whose stored directions no longer match their tile and then creates components
 * for uncovered edge tiles.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {
    public class CityEdgesDistributionManager : MonoBehaviour {
        #region Variables/Properties
        /// <summary>
        /// Only components covering more than one tile have an entry here; single-tile components
        /// appear in gridToComponent alone.
        /// </summary>
        private Dictionary<MapObjectComponentEdgeDisplay, List<GridPosition>> multiTileDisplays =
            new Dictionary<MapObjectComponentEdgeDisplay, List<GridPosition>>();
        private Dictionary<GridPosition, MapObjectComponentEdgeDisplay> gridToComponent =
            new Dictionary<GridPosition, MapObjectComponentEdgeDisplay>();
        /// <summary>
        /// Cache of tiles holding at least one cancel-edge object, read by GetEdgeData.
        /// </summary>
        private HashSet<GridPosition> edgeCancellerPositions = new HashSet<GridPosition>();

        private MapInstance map;
        private CityAreaManager cityAreaManager;
        #endregion

        #region Initialize/Destroy
        private void OnDestroy() {
            Unregister();
        }

        public static CityEdgesDistributionManager Create(Transform parent, MapInstance map,
            CityAreaManager cityAreaManager) {
            var obj = new GameObject("CityEdgesDistributionManager");
            var manager = obj.AddComponent<CityEdgesDistributionManager>();
            manager.transform.SetParent(parent);
            manager.Initialize(manager.transform, map, cityAreaManager);
            return manager;
        }

        public void Initialize(Transform parent, MapInstance map, CityAreaManager cityAreaManager) {
            this.map = map;
            this.cityAreaManager = cityAreaManager;
            Register();

            // Cancellers are collected without triggering a rebuild, and the existing edge
            // components are then indexed as they stand rather than recreated.
            SetupInitialEdgeCancellers();
            SetupInitialEdges();
        }

        protected void Register() {
            cityAreaManager.onFloorsChanged += CityAreaChanged;
            map.ObjectsManager.onObjectAdded += MapObjectAdded;
            map.ObjectsManager.onObjectRemoved += MapObjectRemoved;
        }

        protected void Unregister() {
            cityAreaManager.onFloorsChanged -= CityAreaChanged;
            map.ObjectsManager.onObjectAdded -= MapObjectAdded;
            map.ObjectsManager.onObjectRemoved -= MapObjectRemoved;
        }
        #endregion

        #region Existing Things
        protected void SetupInitialEdgeCancellers() {
            foreach (var obj in map.ObjectsManager.Objects) {
                MapObjectAdded(obj, false);
            }
        }

        protected void SetupInitialEdges() {
            foreach (var edge in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentEdgeDisplay>()) {
                // Rebuilds tile coverage from components already on the map, treating a wide
                // component's center as its first tile.
                var size = edge.PrefabSize;
                var centerPos = edge.CenterPosition.ToGridPosition();
                if (size == 1) {
                    gridToComponent[centerPos] = edge;
                } else {
                    var connections = edge.Directions;
                    var index = 0;
                    while (!connections.IsOn(index)) {
                        index++;
                    }
                    // The expansion step is one index after the lowest set direction, the same
                    // side GetSizeAndNeighbors grows toward. For example, lowest index 0 gives
                    // expansion index 1, so a size-3 component covers center, center+d1 and
                    // center+2*d1.
                    var expansionIndex = (index + 1) % 4;
                    var expandDir = MapSearcher.directNeighbors[expansionIndex];

                    var positions = new List<GridPosition>();
                    for (var i = 0; i < size; i++) {
                        var pos = expandDir * i + centerPos;
                        gridToComponent[pos] = edge;
                        positions.Add(pos);
                    }
                    multiTileDisplays[edge] = positions;
                }
            }
        }
        #endregion

        #region Edges
        protected void CityAreaChanged() {
            // Iterates over a copy because RemoveObject deletes entries, which would break
            // enumeration of the live dictionary. A tile whose current data (cancellers included)
            // differs from its component's directions loses that component; for a wide component,
            // every tile it spans is cleared.
            foreach (var kvp in gridToComponent.ToList()) {
                var pos = kvp.Key;
                var edge = kvp.Value;

                if (GetEdgeData(pos) != edge.Directions) {
                    RemoveObject(pos);
                }
            }
            // Only uncovered tiles get a new component, so tiles already absorbed by a wide
            // component created earlier in this loop are skipped.
            foreach (var kvp in GetAllEdges()) {
                var pos = kvp.Key;
                if (gridToComponent.GetOrDefault<GridPosition, MapObjectComponentEdgeDisplay>(pos) == null) {
                    var directions = kvp.Value;
                    CreateObject(pos, directions);
                }
            }
        }

        protected void RemoveObject(GridPosition pos) {
            var currValue = gridToComponent.GetOrDefault<GridPosition, MapObjectComponentEdgeDisplay>(pos);
            if (currValue == null) {
                return;
            }
            // A wide component was added on the floor of its first tile, so it is removed through
            // that floor before every tile it covered is cleared. A null floor leaves only the
            // bookkeeping to clear.
            var multiPositions = multiTileDisplays.GetOrDefault<MapObjectComponentEdgeDisplay, List<GridPosition>>(currValue);
            if (multiPositions != null) {
                var floor = cityAreaManager.GetFloor(multiPositions[0]);
                floor?.MapEntity.RemoveComponent(gridToComponent[multiPositions[0]]);
                foreach (var p in multiPositions) {
                    gridToComponent.Remove(p);
                }
                multiTileDisplays.Remove(currValue);
            } else {
                var floor = cityAreaManager.GetFloor(pos);
                floor?.MapEntity.RemoveComponent(gridToComponent[pos]);
                gridToComponent.Remove(pos);
            }
        }

        /// <summary>
        /// Expects pos to be uncovered, since the final Add throws on an existing key. Only
        /// one-sided edges can become wide; every other shape gets a single-tile component.
        /// </summary>
        protected void CreateObject(GridPosition pos, ConnectionDirections directions) {
            var floor = cityAreaManager.GetFloor(pos).MapEntity;
            var shapeIndex = MapObjectComponentEdgeDisplay.GetIndexForConnections(directions);
            if (shapeIndex == ConnectionDirections.ShapeIndexOneSide) {
                var region = GetSizeAndNeighbors(pos, directions);
                if (region.Count > 1) {
                    MapObjectComponentEdgeDisplay comp = null;
                    for (var i = 0; i < region.Count; i++) {
                        var p = region[i];
                        // Single-tile components inside the region are removed so the wide one
                        // replaces them.
                        if (gridToComponent.ContainsKey(p)) {
                            RemoveObject(p);
                        }
                        // The wide component lives on the floor of the first, leftmost tile, which
                        // is where RemoveObject looks for it.
                        if (i == 0) {
                            floor = cityAreaManager.GetFloor(p).MapEntity;
                            comp = (MapObjectComponentEdgeDisplay) floor.AddComponent(
                                new MapObjectComponentEdgeDisplayState((byte) region.Count, (byte) shapeIndex,
                                    directions));
                            multiTileDisplays[comp] = region;
                        }
                        gridToComponent[p] = comp;
                    }
                    return;
                }
            }
            gridToComponent.Add(pos,
                (MapObjectComponentEdgeDisplay) floor.AddComponent(
                    new MapObjectComponentEdgeDisplayState(1, (byte) shapeIndex, directions)));
        }

        protected List<GridPosition> GetSizeAndNeighbors(GridPosition pos, ConnectionDirections directions) {
            // Target width is 1 to 3 tiles, because the integer upper bound is exclusive.
            var size = UnityEngine.Random.Range(1, 4);
            if (size == 1) {
                return new List<GridPosition>() { pos };
            }
            // Diagonal bits are dropped here and for each neighbor, so tiles match on their
            // straight directions alone.
            directions.Remove(MapSearcher.diagonalDirections);
            var index = 0;
            while (!directions.IsOn(index)) {
                index++;
            }
            // Left and right are the direct-neighbor indices one before and one after the lowest
            // set direction; for example, index 0 gives left 3 and right 1.
            var leftIndex = ((index + 4) - 1) % 4;
            var leftDir = MapSearcher.directNeighbors[leftIndex];
            var rightIndex = (index + 1) % 4;
            var rightDir = MapSearcher.directNeighbors[rightIndex];

            var found = 1;
            var positions = new List<GridPosition>() { pos };
            var leftIter = 1;
            // Grows left first, prepending so the list stays ordered left to right. It stops at a
            // tile whose straight directions differ or that already belongs to a wide component.
            // Example: with target 3, if only one left tile matches, the right loop adds one tile,
            // giving left, pos, right. The result may be shorter than the target.
            while (found < size) {
                var newPos = leftDir * leftIter + pos;
                var neighborConnections = GetEdgeData(newPos);
                neighborConnections.Remove(MapSearcher.diagonalDirections);
                if (neighborConnections != directions) {
                    break;
                }
                var isUsed = gridToComponent.GetOrDefault<GridPosition, MapObjectComponentEdgeDisplay>(newPos);
                if (isUsed != null && multiTileDisplays.ContainsKey(isUsed)) {
                    break;
                }
                found++;
                positions.Insert(0, newPos);
                leftIter++;
            }
            var rightIter = 1;
            while (found < size) {
                var newPos = rightDir * rightIter + pos;
                var neighborConnections = GetEdgeData(newPos);
                neighborConnections.Remove(MapSearcher.diagonalDirections);
                if (neighborConnections != directions) {
                    break;
                }
                var isUsed = gridToComponent.GetOrDefault<GridPosition, MapObjectComponentEdgeDisplay>(newPos);
                if (isUsed != null && multiTileDisplays.ContainsKey(isUsed)) {
                    break;
                }
                found++;
                positions.Add(newPos);
                rightIter++;
            }
            return positions;
        }

        protected IEnumerable<KeyValuePair<GridPosition, ConnectionDirections>> GetAllEdges() {
            // Edge tiles from the city area, minus any tile currently holding a cancel-edge
            // object.
            return cityAreaManager.AllEdges.Where(x => !IsEdgeCancelling(x.Key));
        }

        protected bool IsEdgeCancelling(GridPosition pos) {
            return !map.ObjectsManager.GetObjectsInTile(pos).Where(IsEdgeCancellingObject).IsEmpty();
        }

        protected bool IsEdgeCancellingObject(MapObject obj) {
            return obj.Type.HasTag("cancel-edge");
        }
        #endregion

        #region Edge Cancelling
        protected void MapObjectRemoved(MapObject obj) {
            if (IsEdgeCancellingObject(obj)) {
                // A tile stays cancelled while another cancel-edge object still occupies it.
                foreach (var pos in obj.Positions) {
                    if (!IsEdgeCancelling(pos)) {
                        edgeCancellerPositions.Remove(pos);
                    }
                }
                CityAreaChanged();
            }
        }

        protected void MapObjectAdded(MapObject obj) {
            MapObjectAdded(obj, true);
        }

        protected void MapObjectAdded(MapObject obj, bool dispatchChanged) {
            if (IsEdgeCancellingObject(obj)) {
                foreach (var pos in obj.Positions) {
                    edgeCancellerPositions.Add(pos);
                }
                if (dispatchChanged) {
                    CityAreaChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// Cancelled tiles report default directions, so any component stored there with other
        /// directions is removed by CityAreaChanged.
        /// </summary>
        protected ConnectionDirections GetEdgeData(GridPosition pos) {
            if (edgeCancellerPositions.Contains(pos)) {
                return default(ConnectionDirections);
            } else {
                return cityAreaManager.GetEdgeData(pos);
            }
        }
    }
}
