/*
 * Places map objects in clusters around an anchor tile, once per configured spawn entry. The
 * constructor reads each entry under "spawns" into a SpawnInstance. For each entry, PerformStep
 * picks cluster centers among free tiles within a distance band of the anchor, fits rotated object
 * footprints inside each cluster, and only then adds the queued objects to the map. Objects are
 * added at the end of each entry, so later entries see them through IsPositionFree, while the
 * current entry tracks its own placements in takenPositions. Cluster centers can be stored in
 * generator data for later steps.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class MapGenSpawnObjects : TileMapGenStep {
    /// <summary>
    /// Static, so setting it turns off this step for every instance; PerformStep then returns
    /// before it reads the map.
    /// </summary>
    public static bool skip = false;
    /// <summary>
    /// Filled in the order GetChildEntities yields entries; spawnNames holds the matching config
    /// keys, which appear only in the cluster warning.
    /// </summary>
    protected SpawnInstance[] spawns;
    protected string[] spawnNames;
    /// <summary>
    /// Read from generator data named by "randomgen" when that child exists, otherwise newly made;
    /// only the object rotation draws from it here.
    /// </summary>
    protected RandomGenerator random;
    protected string mapName;
    protected GridPosition anchorPosition;

    protected struct SpawnInstance {
      public int minDistance;
      public int maxDistance;
      public MapObjectType objType;
      public int count;
      public int objectsPerCluster;
      public int minDistanceBetweenClusters;
      public int minDistanceInCluster;
      public int maxDistanceInCluster;
      public HashSet<int> terrainIds;
      public string saveClustersName;
    }

    public MapGenSpawnObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
      random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
      mapName = config.GetValue<string>("mapname");
      anchorPosition = ConfigUtils.GetGridFromFloatAndMul(config, "anchorposition", gen.sizeRef);

      var spawnsConf = config.GetChild("spawns");

      // Sized from ChildNames but filled from GetChildEntities, so the two must give the same
      // count. Defaults: distance band 0 to 9999, one cluster of one object, no gap between
      // clusters, in-cluster spacing 2 and radius 8.
      spawns = new SpawnInstance[spawnsConf.ChildNames.Length];
      spawnNames = new string[spawns.Length];
      var i = 0;
      foreach (var childEnt in spawnsConf.GetChildEntities()) {
        spawns[i] = new SpawnInstance {
            minDistance = ConfigUtils.GetIntAbsOrRel(childEnt, "mindistance", gen.sizeRef, 0),
            maxDistance = ConfigUtils.GetIntAbsOrRel(childEnt, "maxdistance", gen.sizeRef, 9999),
            objType = TypesManager.GetByKey<MapObjectType>(childEnt.GetValue<string>("object")),
            count = ConfigUtils.GetIntAbsOrRel(childEnt, "amount", gen.sizeRef, 1),
            objectsPerCluster = childEnt.GetValueOrDefault("objects-per-cluster", 1),
            minDistanceBetweenClusters = ConfigUtils.GetIntAbsOrRel(
                childEnt,
                "min-distance-between-clusters",
                gen.sizeRef,
                0
            ),
            minDistanceInCluster = childEnt.GetValueOrDefault("min-distance-in-cluster", 2),
            maxDistanceInCluster = childEnt.GetValueOrDefault("max-distance-in-cluster", 8),
            terrainIds = new HashSet<int>(
                ConfigUtils.ParseSet(childEnt, "terrains")
                    .Select(x => TypesManager.GetByKeyWithNull<TerrainType>(x).Id)
            ),
            saveClustersName = childEnt.GetValueOrDefault<string>("cluster-name", null)
        };
        spawnNames[i] = childEnt.Key;
        ++i;
      }
    }

    public override void PerformStep() {
      if (skip) {
        return;
      }

      var map = gen.GetData<MapInstance>(mapName);

      for (var spawnIdx = 0; spawnIdx < spawns.Length; ++spawnIdx) {
        var spawn = spawns[spawnIdx];
        var objectsToCreate = new List<Pair<WorldPosition, int>>();
        var clusters = new List<GridPosition>();
        // Candidate centers are tiles between minDistance and maxDistance from the anchor, with no
        // restriction on the path, kept only if their terrain is listed and they hold no object.
        var possibleClusterPositions = map.GetConnectedNeighbors(
                anchorPosition,
                spawn.minDistance,
                spawn.maxDistance,
                (src, dst) => true
            )
            .Where(x => IsPositionFree(x, map, spawn))
            .ToList();
        for (var i = 0; i < spawn.count; ++i) {
          // GridPosition.NA marks an empty candidate list; the loop stops with a warning, so fewer
          // than count clusters may be made.
          var cluster = possibleClusterPositions.GetRandomElement();
          if (cluster == GridPosition.NA) {
            Debug.LogWarningFormat(
                "Couldn't create enough objects of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}",
                spawn.objType.Key,
                spawn.minDistance,
                spawn.maxDistance,
                i,
                spawn.count
            );
            break;
          }
          clusters.Add(cluster);
          // Drops every candidate within minDistanceBetweenClusters of the chosen center, reached
          // over free tiles only, so later centers keep that gap.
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

        // for each cluster, find available positions
        // then choose random position from the cluster of sufficient size

        var takenPositions = new HashSet<GridPosition>();
        foreach (var cluster in clusters) {
          // Fresh per cluster; AddMapObject runs later, so tiles of objects queued for earlier
          // clusters are excluded through takenPositions.
          var clusterFreePositions = new bool[map.Size.x, map.Size.y];
          var pos = map
              .GetConnectedNeighbors(
                  cluster,
                  0,
                  spawn.maxDistanceInCluster,
                  (src, dst) => IsPositionFree(dst, map, spawn)
              );
          // Cells the search did not reach stay false, so footprints can only use tiles reachable
          // from the center over free tiles within maxDistanceInCluster.
          foreach (var p in pos) {
            clusterFreePositions[p.x, p.y] = !takenPositions.Contains(p);
          }

          for (var i = 0; i < spawn.objectsPerCluster; ++i) {
            // One rotation from 0 to 3 is drawn per object, and only positions that fit that
            // rotation are considered; if none fit, this cluster takes no more objects.
            var rotation = random.RangeInt(0, 4);
            var clusterPositions = new List<GridPosition>(
                pos.Where(x => CanHoldObject(x, spawn.objType.Size, rotation, clusterFreePositions))
            );
            if (clusterPositions.Count == 0) {
              Debug.LogWarningFormat(
                  "Not enough space in cluster. Spawned {0} of {1} in spawn {2}",
                  i,
                  spawn.objectsPerCluster,
                  spawnNames[spawnIdx]
              );
              break;
            }
            var createPos = clusterPositions.GetRandomElement();
            // The footprint is rebuilt for the chosen tile. Its center and the rotation are
            // queued, and its tiles go into takenPositions so later clusters of this entry skip
            // them.
            var posCalc = new MapObjectPositionCalc(createPos.ToWorldCenter(), spawn.objType.Size, rotation, true);
            objectsToCreate.Add(new Pair<WorldPosition, int>(posCalc.center, rotation));
            foreach (var gp in posCalc.gridPositions) {
              takenPositions.Add(gp);
            }
            // Clears tiles within minDistanceInCluster of the footprint in this cluster's grid
            // only, which keeps objects of one cluster apart.
            foreach (var np in map.GetConnectedNeighbors(
                posCalc.gridPositions,
                0,
                spawn.minDistanceInCluster,
                (x, y) => true,
                true
            )) {
              clusterFreePositions[np.x, np.y] = false;
            }
          }
        }

        // This entry's objects are added only now, which is why IsPositionFree could not see them
        // above; entries processed later will see them.
        foreach (var o in objectsToCreate) {
          map.AddMapObject(spawn.objType.CreateObjectState(o.first, o.second));
        }
        // Stores the List<GridPosition> of centers under this name; MapGenSpawnUnits can read such
        // a list through its use-saved-locations setting.
        if (!string.IsNullOrEmpty(spawn.saveClustersName)) {
          gen.SetData(spawn.saveClustersName, clusters);
        }
      }
    }

    protected bool IsPositionFree(GridPosition pos, MapInstance map, SpawnInstance spawn) {
      // A tile qualifies only when its terrain id is in the entry's set and it holds no object; an
      // empty terrain set lets no tile qualify.
      return spawn.terrainIds.Contains(map.GetTerrainIntile(pos.x, pos.y).Id)
          // has no static objects
          && map.ObjectsManager.GetObjectsInTile(pos).IsEmpty();
    }

    protected bool CanHoldObject(
        GridPosition centerPos,
        GridPosition size,
        int rotation,
        bool[,] possiblePositions
    ) {
      // Builds the rotated footprint around centerPos and requires every tile to be inside the
      // array and marked true; a single failing tile rejects the position.
      var posCalc = new MapObjectPositionCalc(centerPos.ToWorldCenter(), size, rotation, true);
      foreach (var gp in posCalc.gridPositions) {
        if (!MapUtils.IsInBounds(gp.x, gp.y, possiblePositions)) {
          return false;
        }
        if (!possiblePositions[gp.x, gp.y]) {
          return false;
        }
      }
      return true;
    }
  }
}
