/*
 * Keeps, for every tile, which tags are in force and which affectors supply each one, and answers
 * blocking queries from that data. Map objects with block-around components feed it through the
 * handlers registered in the constructor, each marking a range around the object. Terrain feeds it
 * through onTerrainsChanged and through a full-map pass that CheckInit runs on the first query,
 * with one shared affector object standing for all terrain. Every change goes through the per-tile
 * ModifyBlockedRange, which raises onTileTagChanged only when a tag appears on a tile or vanishes
 * from it.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;

    /*
       Manages tags for tiles like "BlockUnits", "BlockBuildings, etc
       Tags can be added/removed by objects, terrain and surfaces
    */
    public class BlockedTilesTagsManager
    {
        /// <summary>
        /// Raised with x, y, tag and true when a tag gets its first affector on a tile, or false
        /// when its last affector leaves; adding a second affector or removing one of several
        /// raises nothing.
        /// </summary>
        public event Action<int, int, string, bool> onTileTagChanged;

        /// <summary>
        /// Static, so it applies to every instance; while it is set, the query methods treat tags
        /// held only by this object as absent.
        /// </summary>
        public static MapObject ignoreObject;

        /// <summary>
        /// Per tile, each tag mapped to the affectors applying it. A tile with no tags is null
        /// rather than an empty dictionary, and a tag key is deleted once its set empties, so
        /// ContainsKey alone means some affector holds the tag.
        /// </summary>
        protected Dictionary<string, HashSet<object>>[,] blockedTilesData;

        /// <summary>
        /// The tag set last applied by terrain on each tile, kept so exactly those tags can be
        /// withdrawn when the terrain there changes.
        /// </summary>
        protected HashSet<string>[,] terrainBlockData;

        // Terrain is special. Even though its code is close to obstacle blocker code
        // We separated it since the terrain blockers are not dependent on Game Objects
        protected object terrainAffector = new object();

        /// <summary>
        /// Which of each object's block-around components are currently applied; AddBlockedRange
        /// checks it and returns early for a component that is already in.
        /// </summary>
        protected Dictionary<MapObject, HashSet<MapObjTypeComponentBlockAround>> areaBlockers = new Dictionary<MapObject, HashSet<MapObjTypeComponentBlockAround>>();

        protected MapInstance map;

        protected bool initialized = false;

        public BlockedTilesTagsManager(MapInstance map)
        {
            this.map = map;
            this.blockedTilesData = new Dictionary<string, HashSet<object>>[map.Size.x, map.Size.y];
            this.terrainBlockData = new HashSet<string>[map.Size.x, map.Size.y];
            map.onTerrainsChanged += TerrainsChanged;
            map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentBlockAround>(AddBlockedRange, RemoveBlockedRange);
        }

        public bool IsTileBlocked(int x, int y, string tag)
        {
            CheckInit();
            var tileData = blockedTilesData[x, y];
            if (tileData == null)
                return false;
            // Example: if the tile's only affector for the tag is ignoreObject, the count of other
            // affectors is 0 and the tile reads as free.
            if (ignoreObject != null)
            {
                // Ignore object blockers, even if they are the only blocker
                return tileData.ContainsKey(tag) && tileData[tag].Count(affector => !IsBelongToMovingObject(affector)) > 0;
            }
            else
                return tileData.ContainsKey(tag);
        }

        /// <summary>
        /// Returns null when the tile has no tags, when blockersToCheck is null, or when any tag in
        /// excludes is present on the tile. Otherwise it returns the union of affectors behind the
        /// checked tags with ignoreObject left out, which may be an empty set.
        /// </summary>
        public HashSet<object> GetBlockingAffectors(int x, int y, HashSet<string> blockersToCheck, HashSet<string> excludes)
        {
            CheckInit();            
            var tileData = blockedTilesData[x, y];
            if (blockersToCheck == null || tileData == null)
                return null;
            if (excludes != null && excludes.Count > 0)
            {
                foreach (var exclude in excludes)
                    if (tileData.ContainsKey(exclude))
                        return null;
            }
            var results = new HashSet<object>();
            foreach (var blocker in blockersToCheck)
            {
                if (ignoreObject != null)
                {
                    // Ignore object blockers, even if they are the only blocker
                    if (tileData.ContainsKey(blocker) && tileData[blocker].Count(affector => !IsBelongToMovingObject(affector)) > 0)
                    {
                        foreach (var test in tileData[blocker])
                            if (!IsBelongToMovingObject(test))
                                results.Add(test);
                    }
                }
                else if (tileData.ContainsKey(blocker))
                {
                    foreach (var test in tileData[blocker])
                        if (!IsBelongToMovingObject(test))
                            results.Add(test);
                }
            }
            return results;
        }

        /// <summary>
        /// True as soon as any tag in blockersToCheck is present on the tile; a tag from excludes
        /// present there wins over all of them and gives false, as does a null blockersToCheck.
        /// </summary>
        public bool IsTileBlocked(int x, int y, HashSet<string> blockersToCheck, HashSet<string> excludes)
        {
            CheckInit();            
            var tileData = blockedTilesData[x, y];
            if (blockersToCheck == null || tileData == null)
                return false;
            if (excludes != null && excludes.Count > 0)
            {
                foreach (var exclude in excludes)
                    if (tileData.ContainsKey(exclude))
                        return false;
            }
            foreach (var blocker in blockersToCheck)
            {
                if (ignoreObject != null)
                {
                    // Ignore object blockers, even if they are the only blocker
                    if (tileData.ContainsKey(blocker) && tileData[blocker].Count(affector => !IsBelongToMovingObject(affector)) > 0)
                        return true;
                }
                else
                {
                    if (tileData.ContainsKey(blocker))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like the set-based IsTileBlocked, but a checked tag counts only if the terrain affector
        /// is among its holders; excludes are still tested against tags from any affector, and
        /// ignoreObject plays no part.
        /// </summary>
        public bool IsTileBlockedTerrain(int x, int y, HashSet<string> blockersToCheck, HashSet<string> excludes)
        {
            CheckInit();            
            var tileData = blockedTilesData[x, y];
            if (blockersToCheck == null || tileData == null)
                return false;
            if (excludes != null && excludes.Count > 0)
            {
                foreach (var exclude in excludes)
                    if (tileData.ContainsKey(exclude))
                        return false;
            }
            foreach (var blocker in blockersToCheck)
            {
                if (tileData.ContainsKey(blocker) && tileData[blocker].Contains(terrainAffector))
                    return true;
            }
            return false;
        }

        protected void AddBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component)
        {
            if (areaBlockers.ContainsKey(obj) && areaBlockers[obj].Contains(component))
                return;
            areaBlockers.GetOrAddNew(obj).Add(component);
            ModifyBlockedRange(obj, component, true);
        }

        protected void RemoveBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component)
        {
            // Does nothing for an object with no applied components; otherwise drops the
            // component, forgets the object once its last component is gone, and withdraws that
            // component's tags from its range.
            if (areaBlockers.TryGetValue(obj, out var components))
            {
                components.Remove(component);
                if (components.Count == 0)
                    areaBlockers.Remove(obj);
                ModifyBlockedRange(obj, component, false);
            }
        }

        /// <summary>
        /// Walks the square from botLeft minus Distance to topRight plus Distance on both axes; a
        /// footprint (5,5)-(6,6) with Distance 2 covers x and y from 3 to 8. Removal recomputes the
        /// range from the object's values at that moment, so it undoes the same tiles only if
        /// footprint, Distance and the gate flag are unchanged since the add.
        /// </summary>
        protected void ModifyBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component, bool isAdd)
        {
            var distance = component.Distance;
            var botLeft = obj.PositionCalculator.botLeft;
            var topRight = obj.PositionCalculator.topRight;
            var topLeft = new GridPosition(botLeft.x - distance, botLeft.y - distance);
            var botRight = new GridPosition(topRight.x + distance, topRight.y + distance);

            var excludeTile = component.IsGate ? obj.CenterPosition.ToGridPosition() : null;

            for (var x = topLeft.x; x <= botRight.x; x++)
            {
                for (var y = topLeft.y; y <= botRight.y; y++)
                {
                    // If it's a gate we skip our center position
                    if (excludeTile != null && excludeTile.x == x && excludeTile.y == y)
                        continue;
                    if (!MapUtils.IsInBounds(x, y, map.Size.x, map.Size.y))
                        continue;
                    // Without diagonals, tiles whose step distance from the object's nearest
                    // footprint tile is above Distance are dropped, so the range follows step
                    // distance instead of filling the whole square.
                    if (!component.AllowDiagonal && MapUtils.GetDistanceInSteps(obj.PositionCalculator.GetClosestPosition(x, y), x, y, false) > distance)
                        continue;

                    ModifyBlockedRange(x, y, component.BlockTags, obj, isAdd);
                }
            }
        }

        /// <summary>
        /// Per-tile worker shared by object ranges and terrain. Adding puts the affector into each
        /// tag's set, creating the dictionary and sets as needed. Removing takes it out and deletes
        /// emptied tags and an emptied tile, keeping the null-when-empty rule of blockedTilesData.
        /// </summary>
        protected void ModifyBlockedRange(int x, int y, HashSet<string> blockTags, object affector, bool isAdd)
        {
            if (isAdd)
            {
                if (blockedTilesData[x, y] == null)
                    blockedTilesData[x, y] = new Dictionary<string, HashSet<object>>();
                foreach (var blockTag in blockTags)
                {
                    var isNew = false;
                    var tags = blockedTilesData[x, y].GetOrAddNew(blockTag);
                    // If 0 - new blocker on a previously clear tile
                    if (tags.Count == 0)
                        isNew = true;

                    tags.Add(affector);
                    // isNew was taken before the Add, so the event fires only for the first
                    // affector; re-adding an affector already present raises nothing.
                    if (isNew)
                        onTileTagChanged?.Invoke(x, y, blockTag, isAdd);
                }
            }
            else
            {
                if (blockedTilesData[x, y] == null)
                {
                    // Removal from a tile without data only logs and returns, so it does not
                    // throw.
                    UnityEngine.Debug.LogWarningFormat("Trying to remove tags from tile {0},{1} but it doesn't have any", x, y);
                    return;
                }
                foreach (var blockTag in blockTags)
                {
                    if (!blockedTilesData[x, y].ContainsKey(blockTag))
                        UnityEngine.Debug.LogWarningFormat("Trying to remove tag {2} from tile {0},{1} but it doesn't have it", x, y, blockTag);
                    else
                    {
                        var tags = blockedTilesData[x, y][blockTag];
                        tags.Remove(affector);

                        // If 0 : last affector removed from tile
                        if (tags.Count == 0)
                        {
                            blockedTilesData[x, y].Remove(blockTag);
                            onTileTagChanged?.Invoke(x, y, blockTag, isAdd);
                        }
                    }
                }
                if (blockedTilesData[x, y].Count == 0)
                    blockedTilesData[x, y] = null;
            }
        }

        protected void TerrainsChanged(IEnumerable<GridPosition> changedTiles)
        {
            foreach (var changedTile in changedTiles)
                TerrainTileChanged(changedTile.x, changedTile.y);
        }

        /// <summary>
        /// Withdraws the tags this tile's terrain applied earlier before applying the current
        /// terrain's tags, so switching terrain leaves no old tags behind; a terrain without tags
        /// leaves the entry null.
        /// </summary>
        protected void TerrainTileChanged(int x, int y)
        {
            var oldTags = terrainBlockData[x, y];
            if (oldTags != null)
            {
                ModifyBlockedRange(x, y, oldTags, terrainAffector, false);
                terrainBlockData[x, y] = null;
            }

            var tags = map.GetTerrainIntile(x, y).Tags;

            if (tags != null && tags.Count > 0)
            {
                ModifyBlockedRange(x, y, tags, terrainAffector, true);
                terrainBlockData[x, y] = tags;
            }
        }
        
        /// <summary>
        /// Runs TerrainTileChanged over the whole map once, on the first query instead of in the
        /// constructor. Tiles already handled by onTerrainsChanged get their tags withdrawn and
        /// reapplied, which leaves them as they were.
        /// </summary>
        protected void CheckInit()
        {
            if (!initialized)
            {
                for (var x = 0; x < map.Size.x; x++)
                    for (var y = 0; y < map.Size.y; y++)
                        TerrainTileChanged(x, y);
                initialized = true;
            }
        }

        protected bool IsBelongToMovingObject(object affector)
        {
            return affector == ignoreObject;
        }
    }
}
