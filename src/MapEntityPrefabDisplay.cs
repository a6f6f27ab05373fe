/*
 * Display definition built from an entity type and its config. The prefab name and position offset
 * are read once in the constructor. The per-entity getters combine them with the entity's own
 * center, rotation and object name, and subclasses override those getters to vary the prefab.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class MapEntityPrefabDisplay : IEntityDisplayDefinition {
        protected ConfigEntity config;
        protected MapEntityType type;
        protected string prefabName;

        public virtual string PlaceholderPrefabName {
            get {
                return prefabName;
            }
        }
        public virtual Vector3 RelativePrefabPosition { get; protected set; }

        public virtual bool IsFloor {
            get {
                // An entity counts as a floor when its type configures a floor component; anything
                // else is shown on top of a floor.
                return type.componentsConfigs.ContainsKey(typeof(MapObjectComponentFloor));
            }
        }
        public virtual bool IsOnFloor {
            get {
                return !IsFloor;
            }
        }
        public virtual System.Collections.Generic.HashSet<string> Tags {
            get {
                return type.Tags;
            }
        }
        public virtual bool IsNeedsScript {
            get {
                var mapObjType = type as MapObjectType;
                if (mapObjType != null) {
                    // Only map object types can opt out of a script, through their display-only
                    // flag; other entity types always need one.
                    return !mapObjType.IsDisplayOnly;
                }
                return true;
            }
        }

        public MapEntityPrefabDisplay(MapEntityType type, ConfigEntity config) {
            this.type = type;
            this.config = config;

            RelativePrefabPosition = ConfigUtils.ParseConfigValue(config, ConfigConstants.PropertyPrefabPosition, Vector3.zero);

            // Null when the config has no prefab entry, in which case the list-based subclasses
            // fall back to their first option.
            prefabName = config.GetValueOrDefault<string>(ConfigConstants.PropertyPrefab, null);
        }

        public virtual string GetPrefabName(IDisplayedEntity obj) {
            return prefabName;
        }
        public virtual Vector3 GetPrefabPosition(IDisplayedEntity obj) {
            // World position is the configured offset added to the entity's center as a Vector3;
            // for example, offset (0, 0.5, 0) and center (2, 0, 3) give (2, 0.5, 3).
            return RelativePrefabPosition + obj.CenterPosition.ToVector3();
        }
        public virtual string GetObjectName(IDisplayedEntity obj) {
            return obj.GameObjectName;
        }
        public virtual Vector3 GetEulerAngles(IDisplayedEntity obj) {
            return obj.EulerAngles;
        }
        public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj) {
            return this;
        }
    }
}
