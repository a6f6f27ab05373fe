/*
 * Shows a map object with one prefab picked from a configured list, each entry under the
 * MapObjects folder. The chosen index comes from the shared RandomDisplaySelectionsManager per
 * object, and GetRandomPrefabOption returns a uniform index within the list.
 */
using System.Linq;
using UnityEngine;

namespace RalsaNo {
    public class MapObjectRandomPrefabDisplay : MapObjectPrefabDisplay, IEntityDisplayDefinition {
        private string[] nameOptions;

        public override string PlaceholderPrefabName {
            get {
                // The first list entry stands in when no single prefab is configured.
                return prefabName ?? nameOptions[0];
            }
        }

        public MapObjectRandomPrefabDisplay(MapObjectType type, Infrastructure.ConfigEntity config)
            : base(type, config) {
            nameOptions = Infrastructure.ConfigUtils.ParseSet(config, ConfigConstants.PropertyPrefabs).ToArray();
            for (int i = 0; i < nameOptions.Length; i++) {
                nameOptions[i] = "MapObjects/" + nameOptions[i];
            }
        }

        public override string GetPrefabName(IDisplayedEntity obj) {
            return nameOptions[RandomDisplaySelectionsManager.Instance.GetRandomPrefab(obj as MapObject, this)];
        }

        public int GetRandomPrefabOption() {
            return Random.Range(0, nameOptions.Length);
        }
    }
}
