/*
 * Tracks, per tag, the tiles where hiding components are present and reports each tile change
 * through onHideTagsChanged. Components are added and removed through the object manager's
 * handlers, and IsShouldHideByTags answers whether any of an object's tags is hidden at a tile.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class HiddenDisplayObjectsManager
    {
        /// <summary>
        /// Tag to the set of tiles on which that tag is hidden.
        /// </summary>
        protected Dictionary<string, HashSet<GridPosition>> hiddenTags = new();

        public event Action<string, GridPosition, bool> onHideTagsChanged;

        public HiddenDisplayObjectsManager(MapInstance map)
        {
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentHidesTags>(AddComponent, RemoveComponent);
        }

        /// <summary>
        /// True as soon as any tag is hidden at pos; null tags or tags never registered give false.
        /// </summary>
        public bool IsShouldHideByTags(IEnumerable<string> tags, GridPosition pos)
        {
            if (tags == null)
            {
                return false;
            }

            foreach (string tag in tags)
            {
                if ((hiddenTags.GetOrDefault(tag)?.Contains(pos)) ?? false)
                {
                    return true;
                }
            }

            return false;
        }

        void AddComponent(MapObjectComponentHidesTags comp)
        {
            foreach (GridPosition gridPosition in comp.GridPositions)
            {
                // The set for a tag is created on first use; the event fires per tile after the
                // set is updated.
                hiddenTags.GetOrAddNew(comp.Tag).Add(gridPosition);
                onHideTagsChanged?.Invoke(comp.Tag, gridPosition, true);
            }
        }

        void RemoveComponent(MapObjectComponentHidesTags comp)
        {
            foreach (GridPosition gridPosition in comp.GridPositions)
            {
                // The event fires for every tile, even when the tag has no set.
                hiddenTags.GetOrDefault(comp.Tag)?.Remove(gridPosition);
                onHideTagsChanged?.Invoke(comp.Tag, gridPosition, false);
            }
        }
    }
}
