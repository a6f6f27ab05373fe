/*
 * Keeps one boolean blocked-tile grid per entity filter. Each grid is built on its first request
 * and identified by an integer id that indexes the instance list. Tag queries are forwarded to a
 * BlockedTilesTagsManager, whose tile-tag change events are only recorded per tag. Simulate later
 * rechecks just those tiles, in the grids whose filter includes or excludes the tag, and
 * dispatches one blocker-map-changed event per grid that actually changed. Grids therefore lag tag
 * changes until the next Simulate.
 */
using Infrastructure;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class BlockedTilesManager
    {
        /// <summary>
        /// Indexed by blocker id; a null slot counts as free and AddNewBlocker can reuse it.
        /// </summary>
        protected List<BlockedTilesInstance> blockerInstances;
        protected Dictionary<EntityFilterType, int> filterToId;
        protected BlockedTilesTagsManager blockedTagsManager;
        protected MapInstance map;
        protected bool initialized;
        /// <summary>
        /// Tiles whose tag changed since the last Simulate, grouped by tag; the sets drop repeated
        /// positions.
        /// </summary>
        protected Dictionary<string, HashSet<GridPosition>> changedTagPositions = new Dictionary<string, HashSet<GridPosition>>();

        public BlockedTilesManager(MapInstance map)
        {
            blockerInstances = new List<BlockedTilesInstance>(10);
            filterToId = new Dictionary<EntityFilterType, int>();
            this.map = map;

            blockedTagsManager = new BlockedTilesTagsManager(map);
            blockedTagsManager.onTileTagChanged += TileTagChanged;
        }

        public BlockedTilesInstance GetBlockerMap(int id)
        {
            // Does no bounds or null check, so the id must come from GetOrCreateBlockerMap or
            // GetBlockerMapId.
            return blockerInstances[id];
        }

        public BlockedTilesInstance GetOrCreateBlockerMap(EntityFilterType filter)
        {
            int id;
            // The lock makes lookup and creation one step, so two calls for the same filter get
            // one grid; the final list read happens outside the lock.
            lock (this) {
                id = GetBlockerMapId(filter);
                if (id < 0) {
                    id = AddNewBlocker(filter);
                }
            }
            return blockerInstances[id];
        }

        public int GetBlockerMapId(EntityFilterType filter)
        {
            // -1 means no grid exists yet for this filter.
            return filterToId.GetOrDefault(filter, -1);
        }

        public bool IsTileBlocked(int x, int y, string tag)
        {
            return blockedTagsManager.IsTileBlocked(x, y, tag);
        }

        public bool IsTileBlockedTerrain(int x, int y, EntityFilterType filter)
        {
            return blockedTagsManager.IsTileBlockedTerrain(x, y, filter.IncludeTagsList, filter.ExcludeTagsList);
        }

        public IEnumerable<object> GetBlockingAffectors(int x, int y, EntityFilterType filter) {
            return blockedTagsManager.GetBlockingAffectors(x, y, filter.IncludeTagsList, filter.ExcludeTagsList);
        }

        public bool IsTileBlocked(int x, int y, HashSet<string> blockersToCheck, HashSet<string> excludes)
        {
            return blockedTagsManager.IsTileBlocked(x, y, blockersToCheck, excludes);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (changedTagPositions.Count > 0) {
                RecalcTagChanges();
            }
        }

        protected int AddNewBlocker(EntityFilterType filter)
        {
            var blocker = new bool[map.Size.x, map.Size.y];
            int id = -1;
            // Reuses the first null slot, or else appends one; for example, slots [A, null, B]
            // give id 1.
            for (int i = 0; i < blockerInstances.Count; i++) {
                if (blockerInstances[i] == null) {
                    id = i;
                    break;
                }
            }
            if (id < 0) {
                id = blockerInstances.Count;
                blockerInstances.Add(null);
            }
            var instance = new BlockedTilesInstance(id, filter, blocker);
            // The grid is filled completely before its id is stored in filterToId and in the list
            // slot.
            CalculateBlockerInstanceFromScratch(instance);
            filterToId[filter] = id;
            blockerInstances[id] = instance;
            return id;
        }

        protected void CalculateBlockerInstanceFromScratch(BlockedTilesInstance instance)
        {
            int blockers = 0;
            int total = 0;
            for (int x = 0; x < map.Size.x; x++) {
                for (int y = 0; y < map.Size.y; y++) {
                    total++;
                    instance.blockedTiles[x, y] = IsTileBlocked(x, y, instance.filter.IncludeTagsList, instance.filter.ExcludeTagsList);
                    blockers += instance.blockedTiles[x, y] ? 1 : 0;
                }
            }
            Debug.LogFormat("Filter {0} blocked: {1}/{2}", instance.filter.Key, blockers, total);
        }

        /// Get the blocker-map Id losts that are relevant to a given tag.
        protected HashSet<int> GetRelevantMapIds(string tag)
        {
            HashSet<int> applications = new HashSet<int>();
            foreach (var prev in filterToId) {
                // A tag is relevant if it is in either list, because adding or removing an
                // excluded tag can also change the result.
                if (prev.Key.IncludeTagsList.Contains(tag) || prev.Key.ExcludeTagsList.Contains(tag)) {
                    applications.Add(prev.Value);
                }
            }
            return applications;
        }

        /// Mark the tile as changed.
        protected void TileTagChanged(int x, int y, string tag, bool isAdd)
        {
            // The isAdd flag is not used, because the tile is rechecked in full later.
            changedTagPositions.GetOrAddNew(tag).Add(new GridPosition(x, y));
        }

        /// Go from the tag-changes, doing their relevant tagIds and changed tiles.
        protected void RecalcTagChanges()
        {
            // find the relevant connections
            Dictionary<int, HashSet<GridPosition>> blockerIdToPosition = new Dictionary<int, HashSet<GridPosition>>();
            // Merges positions per grid, so a tile changed under several tags is checked once for
            // each grid.
            foreach (var pair in changedTagPositions) {
                // get the mapIds
                foreach (int mapId in GetRelevantMapIds(pair.Key)) {
                    var pos = blockerIdToPosition.GetOrAddNew(mapId);
                    foreach (var item in pair.Value) {
                        pos.Add(item);
                    }
                }
            }

            // recalc the changed ids.
            HashSet<int> anyChanged = new HashSet<int>();
            foreach (var idChangePair in blockerIdToPosition) {
                var blockerInstance = blockerInstances[idChangePair.Key];
                foreach (var tileToChange in idChangePair.Value) {
                    bool prev = blockerInstance.blockedTiles[tileToChange.x, tileToChange.y];
                    bool next = IsTileBlocked(tileToChange.x, tileToChange.y, blockerInstance.filter.IncludeTagsList, blockerInstance.filter.ExcludeTagsList);
                    // Only real flips mark a grid as changed, so grids whose tiles all stay the
                    // same send no event.
                    if (prev != next) {
                        blockerInstance.blockedTiles[tileToChange.x, tileToChange.y] = next;
                        anyChanged.Add(idChangePair.Key);
                    }
                }
            }

            // then go apply the changes
            foreach (int changedBlockerId in anyChanged) {
                PubsubManager.Instance.DispatchBlockerMapChanged(changedBlockerId);
            }

            // Cleared only after all grids are updated and events are dispatched.
            changedTagPositions.Clear();
        }
    }
}
