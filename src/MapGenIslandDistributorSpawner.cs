/*
 * Places the objects and enemies that a DesignationsState decides onto the map. SpawnByTypes walks
 * island ids from 2 to the highest and dispatches on each island's type. Empty and NA islands may
 * get one generic destructible, and enemy islands get that same chance plus enemies. Resource
 * islands get their main objects, an optional random number of sub-spawn objects and, on maps with
 * difficulty above zero, enemies. Object placement and enemy placement each retry random tiles up
 * to 100 times per item. The avoid set from SetAvoidEnemies filters only enemy positions, not
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapGenIslandDistributorSpawner
    {
        /// <summary>
        /// Chance, passed to BoolWithMemoryManager under one shared key, that an empty or enemy
        /// island gets a destructible.
        /// </summary>
        protected float destructSpawnChance;
        /// <summary>
        /// Per-island distance array indexed by island id, shared with the distributor and used to
        /// choose enemies.
        /// </summary>
        protected int[] distances;
        protected HashSet<GridPosition> avoidEnemyTiles;

        public MapGenIslandDistributorSpawner(ConfigEntity config, int[] distances)
        {
            destructSpawnChance = config.GetValue<float>("destruct-chance");
            this.distances = distances;
            // Defaults to an empty set so enemy placement works even if SetAvoidEnemies is never
            // called.
            this.avoidEnemyTiles = new HashSet<GridPosition>();
        }

        public void SetAvoidEnemies(HashSet<GridPosition> avoidEnemyTiles)
        {
            this.avoidEnemyTiles = avoidEnemyTiles;
        }

        public void SpawnByTypes(MapInstance map, IslandsMap islandsMap, MapGenParams genParams, MapGenIslandDistributorNew.DesignationsState designations)
        {
            for (int islandId = 2; islandId <= islandsMap.HighestIslandId; islandId++)
            {
                var type = designations.islandTypes[islandId];
                switch (type)
                {
                    case IslandType.NA: case IslandType.Empty:
                        SpawnEmpty(map, islandsMap, islandId, genParams);
                        break;
                    case IslandType.Enemies:
                        // The destructible spawn type, or null when none was placed, is passed on
                        // as the spawn the enemies are chosen for.
                        var enemyDeco = SpawnEmpty(map, islandsMap, islandId, genParams);
                        SpawnEnemies(map, islandsMap, islandId, genParams, enemyDeco);
                        break;
                    case IslandType.Resource:
                        // The amount is the unit count that SetResourceAmounts set for this
                        // island.
                        MapSpawnType resource = TypesManager.GetByKeyWithNull<MapSpawnType>(designations.islandResourceDesignations[islandId]);
                        int amount = designations.islandResourceCounts[islandId];
                        SpawnIslandResources(map, islandsMap, islandId, resource, amount, genParams);
                        break;
                }
            }
        }

        protected void SpawnIslandResources(MapInstance map, IslandsMap islandsMap, int islandId, MapSpawnType resource, int amount, MapGenParams genParams, bool spawnEnemies = true)
        {
            if (resource.MainSpawn != null)
            {
                SpawnIslandObjects(map, islandsMap, islandId, resource.MainSpawn, amount);
            }
            
            if (resource.SubSpawnObj != null)
            {
                int subspawnAmount = resource.SubSpawnAmount.GetRandomInt();
                SpawnIslandObjects(map, islandsMap, islandId, resource.SubSpawnObj, subspawnAmount);
            }
        
            // Enemies are chosen with the island's resource type as context. Destructibles spawned
            // by SpawnEmpty pass false and get no enemies here.
            if (spawnEnemies && genParams.mapDifficulty > 0)
            {
                SpawnEnemies(map, islandsMap, islandId, genParams, resource);
            }
        }

        protected MapSpawnType SpawnEmpty(MapInstance map, IslandsMap islandsMap, int islandId, MapGenParams genParams)
        {
            // Returns null without spawning when the memory-backed roll fails, so callers can tell
            // whether a destructible exists.
            if (!BoolWithMemoryManager.GetBool("~dest-spawn~", this.destructSpawnChance)) return null;
            MapSpawnType spawn = TypesManager.Instance.GetByKey<MapSpawnType>("destructible-generic");
            SpawnIslandResources(map, islandsMap, islandId, spawn, 1, genParams, spawnEnemies: false);
            return spawn;
        }

        /// <summary>
        /// For each requested object, tries up to 100 random tile and rotation pairs. An object
        /// that fits nowhere after 100 tries is skipped with a warning, and the next object is
        /// attempted.
        /// </summary>
        protected void SpawnIslandObjects(MapInstance map, IslandsMap islandsMap, int islandId, MapObjectType objType, int amount)
        {
            GridPosition[] islandPositions = islandsMap.GetIslandTiles(islandId)?.ToArray();
            if (islandPositions == null)
            {
                Debug.LogWarning("Island tiles are null: " + islandId);
                return;
            }
            for (int i = 0; i < amount; i++)
            {
                for (int j = 0; j < 100; j++)
                {
                    int rotation = UnityEngine.Random.Range(0, 4);
                    GridPosition pos = Utils.GetRandomElement(islandPositions);
                    if (pos == null)
                    {
                        Utils.LogException("Can't find any positions in island " + islandId);
                        break;
                    }
                    // The whole rotated footprint must lie on this island and on tiles with no
                    // objects, so placed objects never overlap or extend onto another island.
                    if (CanHoldObject(pos, objType.Size, rotation, map, (x, y) => islandsMap.GetTileIsland(x, y) == islandId && map.ObjectsManager.GetObjectsInTile(new GridPosition(x, y)).IsEmpty()))
                    {
                        MapObjectPositionCalc calc = new MapObjectPositionCalc(pos.ToWorldCenter(), objType.Size, rotation);
                        map.AddMapObject(objType.CreateObjectState(calc.center, rotation));
                        break;
                    }

                    if (j == 99)
                    {
                        Debug.LogWarning($"Can't create enough objects of type {objType.Id} in island {islandId}");
                    }
                }
            }
        }

        protected void SpawnEnemies(MapInstance map, IslandsMap islandsMap, int islandId, MapGenParams genParams, MapSpawnType spawn)
        {
            // Tiles in the avoid set are removed before any enemy is placed.
            GridPosition[] islandPositions = islandsMap.GetIslandTiles(islandId)?.Where(x => !avoidEnemyTiles.Contains(x)).ToArray();
            if (islandPositions == null)
            {
                Debug.LogWarning("Island tiles are null: " + islandId);
                return;
            }
            int dist = distances[islandId];
            RangeValue variation = GameConfig.Config.GetValue<RangeValue>("difficulty.landing-difficulty.island-enemies.variation");
            
            var spawnSet = EnemySpawnUtils.GetIslandSpawn(new MapEnemyChooser.Params(genParams, spawn, dist, variation));

            // The callback returns a free tile for each unit, or null when the island has no
            // allowed tiles or 100 random tries find none.
            EnemySpawnUtils.SpawnSet(spawnSet, map, (unitType) =>
            {
                if (islandPositions.Length == 0) return null;
                for (int j = 0; j < 100; j++)
                {
                    GridPosition pos = Utils.GetRandomElement(islandPositions);
                    if (IsPositionFree(pos, map, unitType))
                    {
                        return pos;
                    }

                    if (j == 99)
                    {
                        Debug.LogWarning($"Can't create enough units of type {unitType.Id} in island {islandId}");
                    }
                }

                return null;
            });
        }

        /// <summary>
        /// Checks every grid cell covered by the rotated footprint centred on the tile, and fails
        /// on the first cell that is outside the map or rejected by isAvailable.
        /// </summary>
        protected bool CanHoldObject(GridPosition centerPos, GridPosition size, int rotation, MapInstance map, Func<int, int, bool> isAvailable)
        {
            MapObjectPositionCalc posToCheck = new MapObjectPositionCalc(centerPos.ToWorldCenter(), size, rotation);
            foreach (var blockPos in posToCheck.gridPositions)
            {
                if (!MapUtils.IsInBounds(blockPos.x, blockPos.y, map.Size.x, map.Size.y))
                {
                    return false;
                }
                if (!isAvailable(blockPos.x, blockPos.y))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A tile is blocked when any blocker on it carries any tag in the unit type's
        /// BlockedByTags; with no blockers or no tags, it is free.
        /// </summary>
        protected bool IsPositionFree(GridPosition pos, MapInstance map, UnitType unitType)
        {
            var blockers = map.GetPossibleBlockersInTile(pos, true);
            foreach (var blocker in blockers)
            {
                foreach (var tag in unitType.BlockedByTags)
                {
                    if (blocker.HasTag(tag))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
