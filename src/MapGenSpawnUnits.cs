/*
 * Places units in clusters for each configured spawn entry. Cluster centers are either chosen like
 * object clusters, from free tiles in a distance band around the anchor spaced by
 * minDistanceBetweenClusters, or loaded as a saved List<GridPosition> from generator data. Each
 * center is moved to the nearest free tile. Units are then placed one per tile, at random within
 * maxDistanceInCluster, and each is added to the map at once. A tile is free when no blocker in it
 * carries one of the unit type's blocking tags and its terrain is allowed.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class MapGenSpawnUnits : TileMapGenStep {
    protected SpawnInstance[] spawns;
    /// <summary>
    /// Read from generator data named by "randomgen" when that child exists, otherwise newly made;
    /// PerformStep does not reference it.
    /// </summary>
    protected RandomGenerator random;
    protected string mapName;
    protected GridPosition anchorPosition;

    protected struct SpawnInstance {
      public int minDistance;
      public int maxDistance;
      public UnitType unitType;
      public int count;
      /// <summary>
      /// When set, the saved list is used as the cluster centers, and count, minDistance,
      /// maxDistance and minDistanceBetweenClusters take no part in choosing them.
      /// </summary>
      public string useSavedName;
      public int objectsPerCluster;
      public int minDistanceBetweenClusters;
      public int minDistanceInCluster;
      public int maxDistanceInCluster;
      public HashSet<int> terrainIds;
    }

    public MapGenSpawnUnits(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
      random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
      mapName = config.GetValue<string>("mapname");
      anchorPosition = ConfigUtils.GetGridFromFloatAndMul(config, "anchorposition", gen.sizeRef);

      var spawnsConf = config.GetChild("spawns");

      // Sized from ChildNames but filled from GetChildEntities, so both must give the same count.
      // The in-cluster radius defaults to 5 here, against 8 in the object spawner.
      spawns = new SpawnInstance[spawnsConf.ChildNames.Length];
      var i = 0;
      foreach (var childEnt in spawnsConf.GetChildEntities()) {
        spawns[i] = new SpawnInstance {
            minDistance = ConfigUtils.GetIntAbsOrRel(childEnt, "mindistance", gen.sizeRef, 0),
            maxDistance = ConfigUtils.GetIntAbsOrRel(childEnt, "maxdistance", gen.sizeRef, 9999),
            unitType = TypesManager.GetByKey<UnitType>(childEnt.GetValue<string>("unit")),
            useSavedName = childEnt.GetValueOrDefault<string>("use-saved-locations", null),
            count = ConfigUtils.GetIntAbsOrRel(childEnt, "amount", gen.sizeRef, 1),
            objectsPerCluster = childEnt.GetValueOrDefault("objects-per-cluster", 1),
            minDistanceBetweenClusters = ConfigUtils.GetIntAbsOrRel(
                childEnt,
                "min-distance-between-clusters",
                gen.sizeRef,
                0
            ),
            minDistanceInCluster = childEnt.GetValueOrDefault("min-distance-in-cluster", 2),
            maxDistanceInCluster = childEnt.GetValueOrDefault("max-distance-in-cluster", 5),
            terrainIds = new HashSet<int>(
                ConfigUtils.ParseSet(childEnt, "terrains")
                    .Select(x => TypesManager.GetByKeyWithNull<TerrainType>(x).Id)
            )
        };
        ++i;
      }
    }

    public override void PerformStep() {
      var map = gen.GetData<MapInstance>(mapName);

      for (var spawnIdx = 0; spawnIdx < spawns.Length; ++spawnIdx) {
        var spawn = spawns[spawnIdx];
        var clusters = new List<GridPosition>();
        if (string.IsNullOrEmpty(spawn.useSavedName)) {
          var possibleClusterPositions = map
              .GetConnectedNeighbors(
                  anchorPosition,
                  spawn.minDistance,
                  spawn.maxDistance,
                  (src, dst) => true
              )
              .Where(x => IsPositionFree(x, map, spawn))
              .ToList();
          for (var i = 0; i < spawn.count; ++i) {
            // GridPosition.NA marks an empty candidate list; the loop stops with a warning, so
            // fewer clusters may result.
            var cluster = possibleClusterPositions.GetRandomElement();
            if (cluster == GridPosition.NA) {
              Debug.LogWarningFormat(
                  "Couldn't create enough units of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}",
                  spawn.unitType.Key,
                  spawn.minDistance,
                  spawn.maxDistance,
                  i,
                  spawn.count
              );
              break;
            }
            clusters.Add(cluster);
            // Removes candidates within minDistanceBetweenClusters of the chosen center, reached
            // over free tiles only.
            var positionsToRemove = new HashSet<GridPosition>(
                map.GetConnectedNeighbors(
                    cluster,
                    0,
                    spawn.minDistanceBetweenClusters,
                    (src, dst) => IsPositionFree(dst, map, spawn),
                    true
                )
            );
            possibleClusterPositions = possibleClusterPositions.Where(x => !positionsToRemove.Contains(x)).ToList();
          }
        } else {
          // The list is read as stored, for example by MapGenSpawnObjects under its cluster-name;
          // the entry's distance band is not checked against it.
          clusters = gen.GetData<List<GridPosition>>(spawn.useSavedName);
        }

        foreach (var c_ in clusters) {
          // A saved center may not pass IsPositionFree, so each center is replaced by the closest
          // tile that does, searching without diagonal steps.
          var clusterCenter = new MapSearcher(map.Size)
              .SetAllowDiagonal(false)
              .SetValidFunc((x, y) => IsPositionFree(new GridPosition(x, y), map, spawn))
              .GetClosestValidNeighbor(c_);
          var possibleUnitPositions = map
              .GetConnectedNeighbors(
                  clusterCenter,
                  0,
                  spawn.maxDistanceInCluster,
                  (src, dst) => IsPositionFree(dst, map, spawn)
              );
          for (var i = 0; i < spawn.objectsPerCluster; ++i) {
            // NA here means the cluster has run out of positions; after the warning the cluster
            // keeps the units placed so far.
            var pos = possibleUnitPositions.GetRandomElement();
            if (pos == GridPosition.NA) {
              Debug.LogWarningFormat(
                  "Couldn't create enough units of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}",
                  spawn.unitType.Key,
                  spawn.minDistance,
                  spawn.maxDistance,
                  i,
                  spawn.count
              );
              break;
            }
            map.AddUnit(spawn.unitType.CreateUnitState(pos.ToWorldPosition()));
            // Removes tiles within minDistanceInCluster of the new unit from this cluster's
            // candidate list, so later units of the cluster keep that spacing.
            foreach (var np in map.GetConnectedNeighbors(
                pos,
                0,
                spawn.minDistanceInCluster,
                (x, y) => true,
                true
            )) {
              possibleUnitPositions.Remove(np);
            }
          }
        }
      }
    }

    protected bool IsPositionFree(GridPosition pos, MapInstance map, SpawnInstance spawn) {
      // has no blockers
      foreach (var blocker in map.GetPossibleBlockersInTile(pos, true)) {
        foreach (var tag in spawn.unitType.BlockedByTags) {
          if (blocker.HasTag(tag)) {
            return false;
          }
        }
      }
      // An empty terrain set accepts any terrain, whereas the object spawner's check then accepts
      // none.
      return spawn.terrainIds.Count == 0 || spawn.terrainIds.Contains(map.GetTerrainIntile(pos.x, pos.y).Id);
    }
  }
}
