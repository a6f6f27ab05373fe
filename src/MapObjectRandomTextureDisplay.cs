/*
 * Adds a randomly chosen texture name to the normal prefab display. Names come from the texture
 * config list with no folder prefix. The index comes from the shared
 * RandomDisplaySelectionsManager per entity, and GetRandomTextureOption gives a uniform index
 * within range.
 */
using System.Linq;
using UnityEngine;

namespace RalsaNo {
    public class MapObjectRandomTextureDisplay : MapObjectPrefabDisplay, IEntityRandomTextureDisplay, IEntityDisplayDefinition {
        private string[] nameOptions;

        public MapObjectRandomTextureDisplay(MapObjectType type, Infrastructure.ConfigEntity config)
            : base(type, config) {
            nameOptions = Infrastructure.ConfigUtils.ParseSet(config, ConfigConstants.PropertyTexture).ToArray();
        }

        public virtual string GetTextureName(IDisplayedEntity obj) {
            return nameOptions[RandomDisplaySelectionsManager.Instance.GetRandomTexture(obj as MapEntity, this)];
        }

        public int GetRandomTextureOption() {
            return Random.Range(0, nameOptions.Length);
        }
    }
}
