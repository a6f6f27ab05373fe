/*
 * Mirrors each edge-display component on the map as a prefab display parented under this object.
 * Components already on the map are shown once, at initialization. After that, the objects
 * manager's add and remove callbacks keep componentToDisplay in step, so a removal can tear down
 * the exact container that was created for that component.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {
    public class CityEdgesDisplayManager : MonoBehaviour {
        #region Variables/Properties
        /// <summary>
        /// Maps each edge component to the container it was given, so EdgeRemoved can hand that
        /// same instance back to the prefab display manager.
        /// </summary>
        private Dictionary<MapObjectComponentEdgeDisplay, PrefabDisplayContainer> componentToDisplay =
            new Dictionary<MapObjectComponentEdgeDisplay, PrefabDisplayContainer>();

        private PrefabDisplayManager prefabDisplay;
        private MapInstance map;
        #endregion

        #region Initialize/Destroy
        private void OnDestroy() {
            Unregister();
        }

        public static CityEdgesDisplayManager Create(Transform parent, MapInstance map,
            PrefabDisplayManager prefabDisplay) {
            var obj = new GameObject("CityEdgesDisplayManager");
            var magr = obj.AddComponent<CityEdgesDisplayManager>();
            magr.transform.SetParent(parent);
            magr.Initialize(magr.transform, map, prefabDisplay);
            return magr;
        }

        /// <summary>
        /// Handlers are registered before the existing components are shown, and both paths create
        /// displays through EdgeAdded.
        /// </summary>
        public void Initialize(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplay) {
            this.map = map;
            this.prefabDisplay = prefabDisplay;
            Register();

            SetupInitialEdges();
        }

        protected void Register() {
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentEdgeDisplay>(EdgeAdded, EdgeRemoved);
        }

        protected void Unregister() { }

        protected void SetupInitialEdges() {
            foreach (var edge in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentEdgeDisplay>()) {
                EdgeAdded(edge);
            }
        }
        #endregion

        #region Edges
        protected void EdgeAdded(MapObjectComponentEdgeDisplay edge) {
            // The prefab sits at the owning map object's center plus the component's own offset,
            // and its name is looked up under the MapObjects folder.
            var display = new PrefabDisplayContainer(
                "MapObjects/" + edge.PrefabName,
                edge.MapObject.CenterPosition.ToVector3() + edge.PrefabPosition,
                edge.EulerAngles, edge.Name);
            prefabDisplay.AddDisplay(display, transform);
            componentToDisplay[edge] = display;
        }

        protected void EdgeRemoved(MapObjectComponentEdgeDisplay edge) {
            // Components that were never added are ignored, so a stray removal does nothing.
            var display = componentToDisplay.GetOrDefault<MapObjectComponentEdgeDisplay, PrefabDisplayContainer>(edge);
            if (display != null) {
                prefabDisplay.RemoveDisplay(display);
                componentToDisplay.Remove(edge);
            }
        }
        #endregion
    }
}
