/*
 * Same definition, with the configured prefab name moved under the MapObjects folder when one is
 * given.
 */
using Infrastructure;

namespace RalsaNo {
    public class MapObjectPrefabDisplay : MapEntityPrefabDisplay {
        public MapObjectPrefabDisplay(MapObjectType type, ConfigEntity config)
            : base(type, config) {
            if (prefabName != null) {
                prefabName = "MapObjects/" + prefabName;
            }
        }
    }
}
