/*
 * Maintains adjacency between wall tiles on the map. Each tile holding a wall is stored with the
 * set of its orthogonal neighbours that also hold walls. Walls arrive through a delayed register,
 * so additions and removals from the objects manager take effect only when Simulate calls the
 * handlers. Adding a wall links each of its tiles to adjacent wall tiles, removing one unlinks
 * them, and each change raises onConnectionChanged for both sides.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class WallsConnectionManager : IConnectionManager
    {
        protected MapInstance map;
        /// <summary>
        /// Holds at most one wall per tile; a second wall on a tile evicts the first.
        /// </summary>
        protected Dictionary<GridPosition, MapObjectComponentWall> connectedComponents;
        /// <summary>
        /// A missing key means a tile with no connections.
        /// </summary>
        protected Dictionary<GridPosition, ConnectionDirections> connections;
        protected DelayedAddRegister<MapObjectComponentWall> wallsAdder;

        public event Action<GridPosition, ConnectionDirections> onConnectionChanged;
        public event Action<GridPosition> onConnectionRemoved;

        public WallsConnectionManager(MapInstance map)
        {
            connectedComponents = new Dictionary<GridPosition, MapObjectComponentWall>();
            connections = new Dictionary<GridPosition, ConnectionDirections>();
            this.map = map;
            wallsAdder = new DelayedAddRegister<MapObjectComponentWall>(AddConnectedComponent, RemoveConnectedComponent);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWall>(wallsAdder.ObjectAdded, wallsAdder.ObjectRemoved);
        }
        
        public void AddConnectedComponent(MapObjectComponentWall comp)
        {
            AddNode(comp);
        }

        public void RemoveConnectedComponent(MapObjectComponentWall comp)
        {
            RemoveNode(comp);
        }

        public void Simulate(float deltaTime)
        {
            wallsAdder.CallHandlers();
        }

        public IEnumerable<GridPosition> GetAllConnectedPositions()
        {
            return connections.Keys;
        }

        public ConnectionDirections GetConnectedDirections(GridPosition comp)
        {
            // A fresh default is returned for unknown tiles but is not stored.
            return connections.GetOrDefaultFunc(comp, () => new ConnectionDirections());
        }

        protected void AddNode(MapObjectComponentWall component)
        {
            // Search distance 1 without diagonals visits only the four orthogonal neighbours, and
            // only those already recorded as wall tiles are passed on.
            MapSearcher search = new MapSearcher(map.Size)
                .SetAllowDiagonal(false)
                .SetSearchDistance(1, 1)
                .SetValidFunc((x, y) => connectedComponents.ContainsKey(new GridPosition(x, y)));

            // Each tile is recorded after its neighbours are linked. Later tiles of the same wall
            // therefore see earlier ones and connect to them, joining a multi-tile wall
            // internally.
            foreach (GridPosition pos in component.MapObject.Positions)
            {
                if (connectedComponents.ContainsKey(pos))
                {
                    Debug.LogException(new LoggedException("Multiple connected objects on same tile are not supported"));
                    // The previous wall is removed from all of its tiles, not just the shared one.
                    RemoveNode(connectedComponents[pos]);
                }
                search.IterateNeighbors(pos, neighbor => AddConnection(pos, neighbor));
                connectedComponents[pos] = component;
            }
        }

        protected void RemoveNode(MapObjectComponentWall component)
        {
            foreach (GridPosition pos in component.MapObject.Positions)
            {
                ConnectionDirections neighbors = GetConnectedDirections(pos);
                // Direction indices 0 to 3 cover the four orthogonal sides; each set bit is
                // unlinked on both ends.
                for (int dir = 0; dir < 4; dir++)
                {
                    if (neighbors.IsOn(dir))
                    {
                        GridPosition neighbor = pos.GetPositionFromDirectionIndex(dir);
                        RemoveConnection(pos, neighbor);
                    }
                }

                connectedComponents.Remove(pos);
                // Listeners hear of the removal before the tile's direction entry is deleted.
                onConnectionRemoved?.Invoke(pos);
                connections.Remove(pos);
            }
        }

        protected void AddConnection(GridPosition source, GridPosition dest)
        {
            int dirSource = source.GetConnectedDirectionFromPositions(dest);
            int dirDest = dest.GetConnectedDirectionFromPositions(source);
            // A negative index means the two positions are not adjacent; the link is logged and
            // skipped.
            if (dirSource < 0 || dirDest < 0)
            {
                Debug.LogException(new LoggedException("Connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            // Add returns the updated direction set, which is written back. A tile with no entry
            // starts from the default value.
            connections[source] = connections.GetOrDefault(source).Add(dirSource);
            connections[dest] = connections.GetOrDefault(dest).Add(dirDest);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }

        protected void RemoveConnection(GridPosition source, GridPosition dest)
        {
            int dirSource = source.GetConnectedDirectionFromPositions(dest);
            int dirDest = dest.GetConnectedDirectionFromPositions(source);
            if (dirSource < 0 || dirDest < 0)
            {
                Debug.LogException(new LoggedException("Transport connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            connections[source] = connections.GetOrDefault(source).Remove(dirSource);
            connections[dest] = connections.GetOrDefault(dest).Remove(dirDest);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }
    }
}
