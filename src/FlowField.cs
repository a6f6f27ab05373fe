/*
 * Builds a navigation field over the whole map that stores, for every cell, a distance and a step
 * direction. The values come from one Dijkstra run that starts from the target cells and respects
 * one blocker map. CreateFlowField builds the field and calls Recalc at once. Recalc allocates new
 * arrays and then runs Calculate, which runs Dijkstra and then fills distances and then
 * directions. Callers read the results through GetDirection and GetDistance.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public class FlowField {
        /// <summary>
        /// Names the blocker map whose blockedTiles Calculate reads; FlowFieldsManager compares it
        /// against changed blocker maps to mark this field stale.
        /// </summary>
        public int BlockedMapId { get; private set;}
        
        protected GridPosition size;
        protected MapInstance map;
        protected int[,] distances;
        protected WorldPosition[,] directions;
        protected GridPosition[] targets;

        /// <summary>
        /// The constructor is protected, so every instance is made here and already has filled
        /// arrays before any getter is called.
        /// </summary>
        public static FlowField CreateFlowField(MapInstance map, int blockedMapId, System.Collections.Generic.IEnumerable<GridPosition> targets) {
            var asset = new FlowField(map, blockedMapId, targets);
            asset.Recalc();
            return asset;
        }

        protected FlowField(MapInstance map, int blockedMapId, System.Collections.Generic.IEnumerable<GridPosition> targets) {
            this.map = map;
            this.size = map.Size;
            this.BlockedMapId = blockedMapId;
            // The targets are copied into an array once, so later changes to the caller's sequence
            // don't reach any Recalc.
            this.targets = System.Linq.Enumerable.ToArray(targets);
        }

        /// <summary>
        /// Returns the offset from this cell to its Dijkstra parent. For example, cell (5,5) with
        /// parent (4,6) gives (-1,1). Returns null outside the map, or where GetParent gave no
        /// parent.
        /// </summary>
        public WorldPosition GetDirection(int x, int y) {
            if (!MapUtils.IsInBounds(x, y, size.x, size.y)) {
                return null;
            }
            return directions[x, y];
        }

        public float GetDistance(int x, int y) {
            if (!MapUtils.IsInBounds(x, y, size.x, size.y)) {
                return float.NaN;
            }
            // Scales the stored integer by StraightCost; a stored value of three times
            // StraightCost reads as 3.0.
            return distances[x, y] / (float)DijkstraPathCalculator.StraightCost;
        }

        public void Recalc() {
            // The arrays are recreated on every call, so if Calculate returns early they stay at 0
            // distances and null directions.
            distances = new int[size.x, size.y];
            directions = new WorldPosition[size.x, size.y];
            Calculate();
        }

        public override string ToString() {
            return "block map id " + BlockedMapId + " to " + string.Join(", ", System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(targets, x => x.ToString())));
        }

        protected virtual void Calculate() {
            var blocked = map.BlockedTilesManager.GetBlockerMap(BlockedMapId).blockedTiles;
            if (blocked.SizeX() != size.x || blocked.SizeY() != size.y) {
                Debug.LogException(new LoggedException("Incorrect size of blocked: {0},{1} received instead of {2},{3}", 
                    blocked.SizeX(), blocked.SizeY(), size.x, size.y));
                return;
            }
            if (targets == null) {
                Debug.LogException(new LoggedException("Null targets received"));
                return;
            }
            // Every cell is first set to int.MaxValue and null, so any cell an overriding pass
            // leaves unwritten keeps these markers.
            for (var x = 0; x < size.x; ++x) {
                for (var y = 0; y < size.y; ++y) {
                    distances[x, y] = int.MaxValue;
                    directions[x, y] = null;
                }
            }
            // One Dijkstra run feeds both passes; distances must be filled before directions only
            // in the order shown, not by any data dependency.
            var dijkstra = GetDijkstra(blocked);
            CalculateDistances(dijkstra);
            CalculateDirections(dijkstra);
        }

        protected virtual DijkstraPathCalculator GetDijkstra(bool[,] blocked) {
            var dijkstra = new DijkstraPathCalculator(size, blocked);
            dijkstra.Calculate(targets);
            return dijkstra;
        }

        protected virtual void CalculateDistances(DijkstraPathCalculator dijkstra) {
            for (var x = 0; x < size.x; ++x) {
                for (var y = 0; y < size.y; ++y) {
                    distances[x, y] = dijkstra.GetDistanceMultiplied(x, y);
                }
            }
        }

        protected virtual void CalculateDirections(DijkstraPathCalculator dijkstra) {
            for (var x = 0; x < size.x; ++x) {
                for (var y = 0; y < size.y; ++y) {
                    var parent = dijkstra.GetParent(x, y);
                    directions[x, y] = parent == null ? null : new WorldPosition(parent.x - x, parent.y - y);
                }
            }
        }
    }
}
