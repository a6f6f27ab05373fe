/*
 * Shows arrow markers along road connections, one for each destination of each transport
 * component, placed halfway between tile centres and pointed toward the destination. Initialize
 * seeds markers from existing roads and registers add and remove handlers through a
 * DelayedAddRegister, which Simulate drains each tick. Each road also subscribes to its
 * destinations-changed event, which rebuilds its markers, and OnDestroy removes the handler and
 * those subscriptions. Markers are stored by road node position and destination so they can be
 * removed or reparented later.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class RoadDirectionsDisplayManager : MonoBehaviour
    {
        private Transform parent;
        /// <summary>
        /// Wraps RoadAdded and RoadRemoved; both the initial seed and the map's component events go
        /// through it, and Simulate invokes its handlers through CallHandlers.
        /// </summary>
        private DelayedAddRegister<MapObjectComponentTransport> roadAdder;

        private MapInstance map;
        private FloorHeightManager heightManager;
        private PrefabDisplayManager prefabDisplayer;

        private string roadDirectionMarkerPrefab;

        #region Lifecycle

        private void OnDestroy()
        {
            // A null map means Initialize never ran, so there is nothing to unregister.
            if (map == null)
                return;
            map.ObjectsManager.RemoveComponentHandler<MapObjectComponentTransport>(roadAdder.ObjectAdded, roadAdder.ObjectRemoved);
            foreach (var road in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentTransport>())
            {
                road.onDestinationsChanged -= DestinationsChanged;
            }
        }

        public static RoadDirectionsDisplayManager Create(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplayer)
        {
            var display = new GameObject("RoadDirectionsDisplayManager").AddComponent<RoadDirectionsDisplayManager>();
            display.transform.SetParent(parent);
            // The manager passes its own transform as the parent argument.
            display.Initialize(display.transform, map, map.FloorHeightManager, prefabDisplayer);
            return display;
        }

        public void Initialize(Transform parent, MapInstance map, FloorHeightManager heightManager, PrefabDisplayManager prefabDisplayer)
        {
            this.parent = parent;
            this.map = map;
            this.heightManager = heightManager;
            this.prefabDisplayer = prefabDisplayer;

            roadDirectionMarkerPrefab = CityConstants.CityDisplayPrefabsFolder + "RoadDirectionMarkerPrefab";

            roadAdder = new DelayedAddRegister<MapObjectComponentTransport>(RoadAdded, RoadRemoved);

            // Existing roads are fed in before registering for new ones.
            foreach (var road in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentTransport>())
            {
                roadAdder.ObjectAdded(road);
            }
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentTransport>(roadAdder.ObjectAdded, roadAdder.ObjectRemoved);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            roadAdder.CallHandlers();
        }

        /// <summary>
        /// Moves the markers of roads on city tiles under a new child of cityParent, keeping their
        /// world positions, so they follow the city; markers of other roads stay where they are.
        /// </summary>
        public void AnchorToCity(Transform cityParent)
        {
            var parent = new GameObject("Flying Road Markers").transform;
            parent.SetParent(cityParent, true);

            foreach (var source in displayedObjects)
            {
                if (!map.CityAreaManager.IsCityTile(source.Key))
                {
                    continue;
                }

                foreach (var display in source.Value)
                {
                    prefabDisplayer.GetDisplayObj(display.Value).transform.SetParent(parent, true);
                }
            }
        }

        #endregion

        #region Interface - Public methods

        /// <summary>
        /// Forces a full rebuild of one road's markers.
        /// </summary>
        public void ReDisplay(MapObjectComponentTransport component)
        {
            RemoveRoadDirections(component);
            AddRoadDirections(component);
        }

        private void RoadAdded(MapObjectComponentTransport component)
        {
            AddRoadDirections(component);
            component.onDestinationsChanged += DestinationsChanged;
        }

        private void RoadRemoved(MapObjectComponentTransport component)
        {
            RemoveRoadDirections(component);
            component.onDestinationsChanged -= DestinationsChanged;
        }

        /// <summary>
        /// Clears existing markers for this node first, so calling it again after a destinations
        /// change leaves no stale arrows; markers are keyed by NodePosition, one set per node.
        /// </summary>
        protected void AddRoadDirections(MapObjectComponentTransport component)
        {
            RemoveRoadDirections(component);
            var startPos = component.NodePosition;
            var display = displayedObjects[startPos] = new Dictionary<GridPosition, IPrefabDisplayInstance>();
            foreach (var destination in component.GetDestinations())
            {
                // Marker height is the road prefab's own vertical offset plus the floor height at
                // the node.
                display[destination] = CreateConnectionObj(startPos, destination, component.MapEntity.PrefabPosition.y + map.FloorHeightManager.GetHeight(startPos));
            }
        }

        protected void RemoveRoadDirections(MapObjectComponentTransport component)
        {
            var startPos = component.NodePosition;
            if (displayedObjects.ContainsKey(startPos))
            {
                foreach (var displayed in displayedObjects[startPos].Values)
                {
                    prefabDisplayer.RemoveDisplay(displayed);
                }
                displayedObjects.Remove(startPos);
            }
        }

        /// <summary>
        /// Rebuilds from scratch, since AddRoadDirections removes the old markers first.
        /// </summary>
        protected void DestinationsChanged(MapObjectComponentTransport component)
        {
            AddRoadDirections(component);
        }

        #endregion

        private IPrefabDisplayInstance CreateConnectionObj(GridPosition source, GridPosition dest, float objHeight)
        {
            var sourcePos = source.ToWorldCenter();
            // Example: a destination one tile east gives diff (1, 0) and halfway (0.5, 0), putting
            // the marker midway between the two tile centres, turned to look along diff.
            var diff = dest.ToWorldCenter() - sourcePos;
            var halfway = new WorldPosition(diff.x / 2, diff.y / 2);
            // A small offset lifts the arrow above the road. This uses the objHeight argument,
            // which includes the road's prefab height above the floor.
            var displayLocation = (sourcePos + halfway).ToVector3(objHeight + 0.06f);

            var displayContainer = new PrefabDisplayContainer(roadDirectionMarkerPrefab, displayLocation, Quaternion.LookRotation(diff.ToVector3()).eulerAngles, "RoadDirection " + source + "-" + displayLocation);
            prefabDisplayer.AddDisplay(displayContainer, transform);

            return displayContainer;
        }

        /// <summary>
        /// Maps a road node position to a map from destination tile to marker; an entry exists only
        /// while that road's markers are shown.
        /// </summary>
        Dictionary<GridPosition, Dictionary<GridPosition, IPrefabDisplayInstance>> displayedObjects = new Dictionary<GridPosition, Dictionary<GridPosition, IPrefabDisplayInstance>>();
    }
}
