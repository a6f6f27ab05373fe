/*
 * Remembers random display choices per entity id in a serializable State. A random prefab, texture
 * or fill grid is drawn once and reused each time the entity is displayed again. Choices are
 * dropped when their entity is removed. After loading a save made with a different build number,
 * the prefab and texture choices are reset.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
    public class RandomDisplaySelectionsManager
    {
        /// <summary>
        /// Set by the most recently constructed instance.
        /// </summary>
        public static RandomDisplaySelectionsManager Instance { get; protected set; }
        protected MapInstance map;
        protected State state;

        public RandomDisplaySelectionsManager(MapInstance map, State state)
        {
            this.map = map;
            this.state = state;
            // A state arriving without fill choices gets an empty dictionary so later lookups and
            // removals don't hit null.
            if (state.fillPrefabNames == null)
            {
                state.fillPrefabNames = new Dictionary<uint, int[,]>();
            }
            map.ObjectsManager.onEntityRemoved += EntityRemoved;
            map.UnitsManager.onEntityRemoved += EntityRemoved;
            Instance = this;
            PubsubManager.Instance.onGameLoaded += OnGameLoaded;
        }

        /// <summary>
        /// Draws an option only for an unseen entity id; later calls return the stored index.
        /// </summary>
        public int GetRandomPrefab(MapEntity obj, MapObjectRandomPrefabDisplay display)
        {
            if (state.prefabNames.ContainsKey(obj.EntityId))
            {
                return state.prefabNames[obj.EntityId];
            }
            return state.prefabNames[obj.EntityId] = display.GetRandomPrefabOption();
        }

        /// <summary>
        /// The whole Size.x by Size.y grid is drawn on the first request for any cell, and dx and
        /// dy must lie inside the type's size.
        /// </summary>
        public int GetRandomFillPrefab(MapObject obj, MapObjectFillRandomPrefabDisplay display, int dx, int dy)
        {
            if (!state.fillPrefabNames.ContainsKey(obj.EntityId))
            {
                state.fillPrefabNames[obj.EntityId] = new int[obj.Type.Size.x, obj.Type.Size.y];
                for (int i = 0; i < obj.Type.Size.x; ++i)
                    for (int j = 0; j < obj.Type.Size.y; ++j)
                        state.fillPrefabNames[obj.EntityId][i, j] = display.GetRandomPrefabOption();
            }
            return state.fillPrefabNames[obj.EntityId][dx, dy];
        }

        public int GetRandomTexture(MapEntity obj, MapObjectRandomTextureDisplay display)
        {
            if (state.textureNames.ContainsKey(obj.EntityId))
            {
                return state.textureNames[obj.EntityId];
            }
            return state.textureNames[obj.EntityId] = display.GetRandomTextureOption();
        }

        public void OnGameLoaded()
        {
            // Fill grids are kept across builds; only single prefab and texture choices are
            // cleared.
            if (SaveGameSystem.LastLoadedBuildNumber != GameConfig.VersionBuildNumber)
            {
                state.prefabNames.Clear();
                state.textureNames.Clear();
            }
        }

        /// <summary>
        /// Subscribed only to object and unit removals.
        /// </summary>
        protected void EntityRemoved(MapEntity entity)
        {
            state.prefabNames.Remove(entity.EntityId);
            state.textureNames.Remove(entity.EntityId);
            state.fillPrefabNames.Remove(entity.EntityId);
        }

        [Serializable]
        public class State
        {
            public Dictionary<uint, int> prefabNames = new Dictionary<uint, int>();
            public Dictionary<uint, int[,]> fillPrefabNames = new Dictionary<uint, int[,]>();
            public Dictionary<uint, int> textureNames = new Dictionary<uint, int>();
        }
    }
}
