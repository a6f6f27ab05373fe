/*
 * Stores, for each grid position, the directions in which it has rail connections, and raises
 * events so listeners can follow changes. A connection is always stored on both ends: adding or
 * removing one updates source and dest, each with the direction pointing at the other, and reports
 * both new values. Positions never stored read as the default ConnectionDirections value.
 */
using System.Collections.Generic;
using Infrastructure;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace RalsaNo {
    public class RailConnectionsManager : IConnectionManager {
        private Dictionary<GridPosition, ConnectionDirections> connectedPositions;

        public event System.Action<GridPosition, ConnectionDirections> onConnectionChanged;
        public event System.Action<GridPosition> onConnectionRemoved;

        public RailConnectionsManager() {
            connectedPositions = new Dictionary<GridPosition, ConnectionDirections>();
        }

        public IEnumerable<GridPosition> GetAllConnectedPositions() {
            return connectedPositions.Keys;
        }

        public ConnectionDirections GetConnectedDirections(GridPosition comp) {
            return connectedPositions.GetOrDefaultFunc(comp, () => default);
        }

        /// <summary>
        /// Utils gives a direction for each side. A negative result means the cells are not
        /// adjacent, which is logged and leaves both ends unchanged. Add returns the updated value,
        /// so it is written back.
        /// </summary>
        public void AddConnection(GridPosition source, GridPosition dest) {
            int srcDir = Utils.GetConnectedDirectionFromPositions(source, dest), dstDir = Utils.GetConnectedDirectionFromPositions(dest, source);
            if (srcDir < 0 || dstDir < 0) {
                Debug.LogException(new LoggedException("Transport connection not adjacent: {0} and {1}", source, dest));
                return;
            }
            connectedPositions[source] = connectedPositions.GetOrDefault(source).Add(srcDir);
            connectedPositions[dest] = connectedPositions.GetOrDefault(dest).Add(dstDir);
            onConnectionChanged?.Invoke(source, connectedPositions[source]);
            onConnectionChanged?.Invoke(dest, connectedPositions[dest]);
        }

        /// <summary>
        /// Uses the same direction rules as AddConnection. Entries stay in the dictionary after
        /// their last direction is removed.
        /// </summary>
        public void RemoveConnection(GridPosition source, GridPosition dest) {
            int srcDir = Utils.GetConnectedDirectionFromPositions(source, dest), dstDir = Utils.GetConnectedDirectionFromPositions(dest, source);
            if (srcDir < 0 || dstDir < 0) {
                Debug.LogException(new LoggedException("Transport connection not adjacent: {0} and {1}", source, dest));
                return;
            }
            connectedPositions[source] = connectedPositions.GetOrDefault(source).Remove(srcDir);
            connectedPositions[dest] = connectedPositions.GetOrDefault(dest).Remove(dstDir);
            onConnectionChanged?.Invoke(source, connectedPositions[source]);
            onConnectionChanged?.Invoke(dest, connectedPositions[dest]);
        }

        /// <summary>
        /// Only raises onConnectionRemoved; the stored directions for pos are left unchanged.
        /// </summary>
        public void NodeRemoved(GridPosition pos) {
            onConnectionRemoved?.Invoke(pos);
        }
    }
}
