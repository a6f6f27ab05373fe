/*
 * Shows a multi-tile map object as a grid of prefabs chosen per cell from the configured list,
 * with each name prefixed by the MapObjects folder. Each cell's index comes from the shared
 * RandomDisplaySelectionsManager, keyed by object, definition and cell. GetRandomPrefabOption
 * supplies indices within the list's range.
 */
using System.Linq;
using UnityEngine;

namespace RalsaNo {
    public class MapObjectFillRandomPrefabDisplay : MapObjectPrefabDisplay, IEntityDisplayDefinition {
        private string[] nameOptions;

        public override string PlaceholderPrefabName {
            get {
                // When no single prefab is configured, the first list entry stands in as the
                // placeholder.
                return prefabName ?? nameOptions[0];
            }
        }

        public MapObjectFillRandomPrefabDisplay(MapObjectType type, Infrastructure.ConfigEntity config)
            : base(type, config) {
            nameOptions = Infrastructure.ConfigUtils.ParseSet(config, ConfigConstants.PropertyPrefabs).ToArray();
            for (int i = 0; i < nameOptions.Length; i++) {
                nameOptions[i] = "MapObjects/" + nameOptions[i];
            }
        }

        public string[,] GetPrefabNames(IDisplayedEntity obj) {
            var mapObj = obj as MapObject;
            if (mapObj == null) {
                Infrastructure.Utils.LogException("MapObjectFillRandomPrefabDisplay didn't receive a MapObjet but a " + obj.GetType().Name);
                return null;
            }
            // One name per cell of the type's size; for example, a 2 by 3 object yields six
            // lookups.
            var toRet = new string[mapObj.Type.Size.x, mapObj.Type.Size.y];
            for (int x = 0; x < mapObj.Type.Size.x; x++) {
                for (var y = 0; y < mapObj.Type.Size.y; y++) {
                    toRet[x, y] = GetPrefabName(obj, x, y);
                }
            }
            return toRet;
        }

        public override string GetPrefabName(IDisplayedEntity obj) {
            // The single-prefab query uses the cell at 0, 0.
            return GetPrefabName(obj, 0, 0);
        }

        public string GetPrefabName(IDisplayedEntity obj, int x, int y) {
            return nameOptions[RandomDisplaySelectionsManager.Instance.GetRandomFillPrefab((obj as MapObject), this, x, y)];
        }

        public int GetRandomPrefabOption() {
            return Random.Range(0, nameOptions.Length);
        }
    }
}
