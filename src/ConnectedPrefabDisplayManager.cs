/*
 * Keeps one prefab per registered display, with the model following the connection directions of
 * the display's grid tile. Connection changes and new registrations are only queued in
 * changedConnectionPositions. Simulate later replaces each queued tile's prefab with one chosen
 * for its latest directions, so several changes within one step cost a single rebuild. Removals
 * take effect at once and discard any pending change for that tile.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class ConnectedPrefabDisplayManager : MonoBehaviour {
        #region Variables/Properties
        protected Dictionary<IConnectedDisplayInstance, PrefabDisplayContainer> displays =
            new Dictionary<IConnectedDisplayInstance, PrefabDisplayContainer>();

        /// <summary>
        /// One display per tile: registering a second display on the same position replaces the
        /// first in this map.
        /// </summary>
        protected Dictionary<GridPosition, IConnectedDisplayInstance> connectionToDisplay =
            new Dictionary<GridPosition, IConnectedDisplayInstance>();
        /// <summary>
        /// Later changes to a tile overwrite earlier ones, so only the last directions are applied.
        /// </summary>
        protected Dictionary<GridPosition, ConnectionDirections> changedConnectionPositions =
            new Dictionary<GridPosition, ConnectionDirections>();

        protected IConnectionManager connectionManager;
        protected MapEntityDisplayManager entityDisplayManager;
        #endregion

        #region Initialize/Destroy/Register
        protected void OnDestroy() {
            Unregister();
        }

        public static ConnectedPrefabDisplayManager Create(Transform parent, string name,
            MapEntityDisplayManager entityDisplayManager, IConnectionManager connectionManager) {
            var obj = new GameObject(name);
            var manager = obj.AddComponent<ConnectedPrefabDisplayManager>();
            manager.transform.SetParent(parent);
            manager.Initialize(connectionManager, entityDisplayManager);
            return manager;
        }

        /// <summary>
        /// Allows for overriding by child classes
        /// </summary>
        protected virtual void Initialize(IConnectionManager connectionManager,
            MapEntityDisplayManager entityDisplayManager) {
            this.connectionManager = connectionManager;
            this.entityDisplayManager = entityDisplayManager;
            Register();
        }

        public void AddDisplay(IConnectedDisplayInstance display) {
            var pos = display.GridPosition;
            connectionToDisplay[pos] = display;
            // Queues the tile's current directions, so the prefab appears on the next Simulate
            // rather than immediately.
            ConnectionChanged(pos, connectionManager.GetConnectedDirections(pos));
        }

        public void RemoveDisplay(IConnectedDisplayInstance display) {
            var pos = display.GridPosition;
            // Runs before the map entry is removed because DestroyDisplayedObject finds the
            // display through connectionToDisplay.
            ConnectionRemoved(pos);
            connectionToDisplay.Remove(pos);
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            foreach (var kvp in changedConnectionPositions) {
                // Queued tiles without a registered display are skipped here and then dropped by
                // the Clear below.
                var display = connectionToDisplay.GetOrDefault(kvp.Key);
                if (display != null) {
                    // The old prefab goes first, because each display holds a single container in
                    // displays.
                    DestroyDisplayedObject(kvp.Key);
                    CreateDisplayedObject(display, kvp.Value);
                }
            }
            changedConnectionPositions.Clear();
        }

        protected void Register() {
            connectionManager.onConnectionChanged += ConnectionChanged;
            connectionManager.onConnectionRemoved += ConnectionRemoved;
        }

        protected void Unregister() {
            // Guards against OnDestroy running on an object whose Initialize never set the
            // connection manager.
            if (connectionManager != null) {
                connectionManager.onConnectionChanged -= ConnectionChanged;
                connectionManager.onConnectionRemoved -= ConnectionRemoved;
            }
        }
        #endregion

        #region Creation/Destruction
        protected void ConnectionChanged(GridPosition from, ConnectionDirections to) {
            changedConnectionPositions[from] = to;
        }
        protected void ConnectionRemoved(GridPosition from) {
            changedConnectionPositions.Remove(from);
            DestroyDisplayedObject(from);
        }
        /// <summary>
        /// Allows for overriding by the child classes to satisfy the way they destroy.
        /// </summary>
        protected virtual void DestroyDisplayedObject(GridPosition from) {
            // Does nothing for tiles without a display, or whose display has no prefab yet.
            var origDisplay = connectionToDisplay.GetOrDefault(from);
            if (origDisplay == null) {
                return;
            }
            var displayContainer = displays.GetOrDefault(origDisplay);
            if (displayContainer != null) {
                displays.Remove(origDisplay);
                entityDisplayManager.RemovePrefabDisplay(origDisplay, displayContainer);
            }
        }
        /// <summary>
        /// Allows for overriding by the child classes to satisfy the way they create and return.
        /// </summary>
        protected virtual GameObject CreateDisplayedObject(IConnectedDisplayInstance origDisplay, ConnectionDirections to) {
            string prefabName;
            Vector3 euler;
            // The display picks the prefab name and rotation for these directions, while its own
            // prefab position and object name are reused.
            origDisplay.GetDisplayFromConnections(to, out prefabName, out euler);
            var displayContainer = new PrefabDisplayContainer(prefabName, origDisplay.PrefabPosition, euler, origDisplay.ObjectName);
            displays[origDisplay] = displayContainer;
            return entityDisplayManager.AddSecondaryPrefabDisplay(origDisplay, displayContainer, transform);
        }
        #endregion
    }
}
