/*
 * Places blocker objects on the terrain tiles whose id equals blockerTerrainId. It returns a map
 * from world position to a size id and a rotation. GetBlockers runs its stages in a fixed order:
 * border objects, then large centers, then medium and small clusters around each large, then small
 * clusters around those mediums, then free-standing mediums with smalls around them. Every stage
 * shares allFreeBlockerTiles, which starts as all blocker tiles and shrinks as clusters and border
 * objects claim tiles, so each stage only sees what the earlier ones left. Results are keyed by
 * world position, so an object placed at an identical position replaces the earlier one.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;

using UnityEngine;
using System;
using Infrastructure;

using System.Collections.Generic;
using System.Linq;
using GridPosition = Infrastructure.GridPosition;
using Random = UnityEngine.Random;

namespace RalsaNo
{
    public class BlockerGenerator
    {
        /// <summary>
        /// One placed object: obj holds one of the size ids below, and rotation is an index from 0
        /// to 3, because every caller in this class either passes such an index or lets
        /// InstantiateObject roll one.
        /// </summary>
        public class GeneratedResult
        {
            public int obj;
            public int rotation;
        }

        /// <summary>
        /// The terrain ids indexed [x, y]; only cells equal to blockerTerrainId can receive
        /// objects.
        /// </summary>
        int[,] terrainGrid;
        private int blockerTerrainId;
        private GridPosition gridSize;

        public BlockerGenerator(int[,] terrainGrid, int blockerTerrainId, BlockerDistributionData distribution)
        {
            this.terrainGrid = terrainGrid;
            this.blockerTerrainId = blockerTerrainId;
            this.gridSize = new GridPosition(terrainGrid.SizeX(), terrainGrid.SizeY());
            this.distribution = distribution;
        }

        /// <summary>
        /// Size ids written into GeneratedResult.obj so callers can tell which kind of object was
        /// placed: 0 border, 1 small, 2 medium, 3 large.
        /// </summary>
        static int borderSizeId = 0;
        static int smallSizeId = 1;

        static int medSizeId = 2;
        static int largeSizeId = 3;

        /// <summary>
        /// Settings for scattering anchor tiles around a center tile: the distance band passed to
        /// MapSearcher, an inclusive count range, and a separation that thins the remaining
        /// candidates after each pick.
        /// </summary>
        public class SurroundingDistributionData
        {
            public int minDistanceFromCenter;
            public int maxDistanceFromCenter;
            public int minCount;
            public int maxCount;
            /// <summary>
            /// Compared squared against GetDistanceSquared, so a separation of 2 gives a threshold
            /// of 4: a candidate at squared distance 4 survives and one at 1 is dropped.
            /// </summary>
            public float separationBetweenObjects;


            public SurroundingDistributionData()
            {

            }

            public SurroundingDistributionData(ConfigEntity config)
            {
                minDistanceFromCenter = config.GetValue<int>("min-distance-from-center");
                maxDistanceFromCenter = config.GetValue<int>("max-distance-from-center");
                minCount = config.GetValue<int>("min-count");
                maxCount = config.GetValue<int>("max-count");
                separationBetweenObjects = config.GetValue<float>("separation");
            }
        }

        /// <summary>
        /// Settings for one cluster: the count includes the first object, distances are measured
        /// from that first object, and the angle step is applied between successive satellite
        /// attempts.
        /// </summary>
        public class ClusterDistributionData
        {
            public int minCount;
            public int maxCount;
            public float minDistanceWithinCluster;
            public float maxDistanceWithinCluster;
            public float minAngleDifference;
            public float maxAngleDifference;
            /// <summary>
            /// When true, CreateCluster rolls one rotation for the whole cluster; the key is
            /// optional and defaults to false.
            /// </summary>
            public bool allSameRotation;


            public ClusterDistributionData()
            {
            }

            public ClusterDistributionData(ConfigEntity config)
            {
                this.minDistanceWithinCluster = config.GetValue<float>("min-distance-in-cluster");
                this.maxDistanceWithinCluster = config.GetValue<float>("max-distance-in-cluster");

                this.minCount = config.GetValue<int>("min-count");
                this.maxCount = config.GetValue<int>("max-count");

                this.minAngleDifference = config.GetValue<float>("min-rotation-between-sattelites");
                this.maxAngleDifference = config.GetValue<float>("max-rotation-between-sattelites");
                this.allSameRotation = config.GetValueOrDefault<bool>("same-rotation", false);
             
            }

        }

        /// <summary>
        /// All settings GetBlockers reads, one group per stage.
        /// </summary>
        public class BlockerDistributionData
        {
            public CenterDistributionGenerator.CenterDistributionData largeDistributionData;
            public SurroundingDistributionData mediumDistributionAroundLarge;
            public SurroundingDistributionData smallDistributionAroundLarge;


            public CenterDistributionGenerator.CenterDistributionData mediumDistributionData;
            public SurroundingDistributionData smallDistributionAroundMedium;

            public ClusterDistributionData mediumClusterData;
            public ClusterDistributionData smallClusterData;

            /// <summary>
            /// Inclusive range of border objects per border tile; the maximum gets +1 because the
            /// integer Random.Range excludes its upper bound.
            /// </summary>
            public int minSmallPerTileOnBorder;
            public int maxSmallPertileAroundBorder;
        }

        BlockerDistributionData distribution;

        /// <summary>
        /// Runs the stages in sequence on shared state. Reordering them changes which tiles are
        /// still free when each stage runs.
        /// </summary>
        public Dictionary<WorldPosition, GeneratedResult> GetBlockers()
        {
            // Timing logs are off. The stopwatch is never reset, so each logged value is the total
            // time since the start.
            bool logTimings = false;
            Stopwatch sw = new Stopwatch();
            Dictionary<WorldPosition, GeneratedResult> createdObjects = new Dictionary<WorldPosition, GeneratedResult>();

            sw.Start();
            var allBlockerTiles = GetBlockerTerrainTiles(terrainGrid);

            // A separate copy, so the free set can shrink while allBlockerTiles stays complete for
            // the neighbour searches in DistributeAroundCenter.
            var allFreeBlockerTiles = new HashSet<GridPosition>(allBlockerTiles);
            if (logTimings)
            {
                UnityEngine.Debug.Log("Getting all blockers: " + sw.ElapsedMilliseconds);
            }

            // Border objects go first and remove their tiles from the free set, so later stages
            // that filter on it skip those tiles.
            GenerateSmallNearBorders(allBlockerTiles, allFreeBlockerTiles, createdObjects);


            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating on borders: " + sw.ElapsedMilliseconds);
            }

            // Each large is a single object with a random rotation rather than a cluster; largeSet
            // keeps its tiles as centers for the next stage.
            var largeSet = new CenterDistributionGenerator(gridSize, distribution.largeDistributionData).Generate(allBlockerTiles, allFreeBlockerTiles, (pos) =>
            {
                InstantiateObject(pos, largeSizeId, createdObjects);
            });
            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating larges: " + sw.ElapsedMilliseconds);
            }

            var mediumSet = new HashSet<GridPosition>();
            var smallSet = new HashSet<GridPosition>();

            // Around each large, medium clusters are placed before small ones, so the mediums get
            // first pick of the free tiles in that area.
            foreach (var pos in largeSet)
            {
                DistributeAroundCenter(allBlockerTiles, allFreeBlockerTiles, pos, distribution.mediumDistributionAroundLarge, (tilePos) =>
                {
                    CreateCluster(tilePos, allFreeBlockerTiles, distribution.mediumClusterData, medSizeId, createdObjects);
                    mediumSet.Add(tilePos);
                });


                DistributeAroundCenter(allBlockerTiles, allFreeBlockerTiles, pos, distribution.smallDistributionAroundLarge, (tilePos) =>
                {
                    CreateCluster(tilePos, allFreeBlockerTiles, distribution.smallClusterData, smallSizeId, createdObjects);
                    smallSet.Add(tilePos);
                });
            }


            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating med/small around larges: " + sw.ElapsedMilliseconds);
            }

            // Only mediums anchored around larges get small clusters here; the free-standing
            // mediums are handled further down.
            foreach (var tilePos in mediumSet)
            {
                DistributeAroundCenter(allBlockerTiles, allFreeBlockerTiles, tilePos, distribution.smallDistributionAroundMedium, (smallTilePos) =>
                {
                    CreateCluster(smallTilePos, allFreeBlockerTiles, distribution.smallClusterData, smallSizeId, createdObjects);
                    smallSet.Add(smallTilePos);
                });
            }

            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating small around large-med: " + sw.ElapsedMilliseconds);
            }


            // A second medium pass over the whole map, run after the large areas are filled, so it
            // works on whatever free tiles remain.
            var mediums = new CenterDistributionGenerator(gridSize, distribution.mediumDistributionData).Generate(allBlockerTiles, allFreeBlockerTiles, (pos) =>
            {
                CreateCluster(pos, allFreeBlockerTiles, distribution.mediumClusterData, medSizeId, createdObjects);
            });


            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating meds in empty areas: " + sw.ElapsedMilliseconds);
            }

            foreach (var tilePos in mediums)
            {
                DistributeAroundCenter(allBlockerTiles, allFreeBlockerTiles, tilePos, distribution.smallDistributionAroundMedium, (smallTilePos) =>
                {
                    CreateCluster(smallTilePos, allFreeBlockerTiles, distribution.smallClusterData, smallSizeId, createdObjects);
                    smallSet.Add(smallTilePos);
                });
            }

            if (logTimings)
            {
                UnityEngine.Debug.Log("Generating small around meds: " + sw.ElapsedMilliseconds);
            }




            return createdObjects;
        }

        /// <summary>
        /// Scans the full grid bounds taken from the constructor's grid and collects every cell
        /// holding blockerTerrainId.
        /// </summary>
        private HashSet<GridPosition> GetBlockerTerrainTiles(int[,] map)
        {
            var set = new HashSet<GridPosition>();
            for (int i = 0; i < gridSize.x; ++i)
            {
                for (int j = 0; j < gridSize.y; ++j)
                {
                    if (map[i, j] == blockerTerrainId)
                    {
                        set.Add(new GridPosition(i, j));
                    }
                }
            }

            return set;
        }

        private void InstantiateObject(GridPosition pos, int size, Dictionary<WorldPosition, GeneratedResult> result, int rotation = -1)
        {
            // Picks a world position inside the tile through Utils.GetRandomPositionInTile, so
            // repeated calls on one tile give separate positions.
            var worldPosition = Utils.GetRandomPositionInTile(pos);
            InstantiateObject(worldPosition, size, result, rotation);
        }

        private void InstantiateObject(WorldPosition worldPosition, int size, Dictionary<WorldPosition, GeneratedResult> result, int rotation = -1)
        {
            // A negative rotation means pick one now; Random.Range(0, 4) on integers yields 0, 1,
            // 2 or 3.
            if (rotation < 0)
            {
                rotation = Random.Range(0, 4);
            }
            // Uses the indexer rather than Add, so an equal position overwrites instead of
            // throwing.
            result[worldPosition] = new GeneratedResult() { obj = size, rotation = rotation };

        }

        private void GenerateSmallNearBorders(HashSet<GridPosition> allBBlockerTiles, HashSet<GridPosition> allFreeBlockerTiles, Dictionary<WorldPosition, GeneratedResult> createdObjects)
        {
            // Tiles returned by DistanceFromBorderSearcher for the blocker set with both distance
            // arguments set to 0.
            var onBorders = new DistanceFromBorderSearcher(allBBlockerTiles, 0, 0, gridSize).GetTiles();
            foreach (var pos in onBorders)
            {
                // Tiles on the outer edge of the grid get no border objects.
                if (pos.x == 0 || pos.y == 0 || pos.x == gridSize.x - 1 || pos.y == gridSize.y - 1)
                {
                    continue;
                }
                // For example, a min of 1 and a max of 3 gives Random.Range(1, 4), so 1, 2 or 3
                // objects. Each one gets its own random point in the tile, and a count of 0 leaves
                // the tile free.
                int count = UnityEngine.Random.Range(distribution.minSmallPerTileOnBorder, distribution.maxSmallPertileAroundBorder + 1);
                for (int i = 0; i < count; ++i)
                {
                    InstantiateObject(pos, borderSizeId, createdObjects);
                    // Removing an already removed tile on later iterations does nothing, since
                    // HashSet.Remove just returns false.
                    allFreeBlockerTiles.Remove(pos);
                }
            }
        }


        private void DistributeAroundCenter(HashSet<GridPosition> allBLockerTiles, HashSet<GridPosition> allFreeBlockerTiles, GridPosition center, SurroundingDistributionData distribution, Action<GridPosition> doDistribute)
        {
            // Searches without diagonals over any blocker tile, used or free, so the search can
            // pass through occupied tiles. The result is then narrowed to free tiles on the next
            // line.
            var connectedNeighbours = new MapSearcher(gridSize).SetAllowDiagonal(false).SetSearchDistance(distribution.minDistanceFromCenter, distribution.maxDistanceFromCenter).SetValidFunc((x, y) => allBLockerTiles.Contains(new GridPosition(x, y))).GetConnectedNeighbors(center);
            connectedNeighbours.RemoveAll(x => !allFreeBlockerTiles.Contains(x));
            // The count range is inclusive. The loop stops early once no candidates remain.
            var count = UnityEngine.Random.Range(distribution.minCount, distribution.maxCount + 1);
            for (int i = 0; i < count; ++i)
            {
                if (connectedNeighbours.Count == 0)
                {
                    break;
                }
                // The candidate list is built once, before any picks. Tiles taken by a previous
                // callback in this loop leave it only through the separation filter.
                var newPos = connectedNeighbours[UnityEngine.Random.Range(0, connectedNeighbours.Count)];
                doDistribute(newPos);
                // Drops the picked tile (distance 0) and its near neighbours. With a separation of
                // 0 the threshold is 0, nothing is dropped, and the same tile can be picked again.
                connectedNeighbours.RemoveAll(x => MapUtils.GetDistanceSquared(x, newPos) < distribution.separationBetweenObjects * distribution.separationBetweenObjects);
            }
        }


        private void InstantiateCluster(GridPosition pos, HashSet<GridPosition> allFreeBlockerTiles, ClusterDistributionData distribution, Action<WorldPosition> doCreate)
        {
            // The inclusive count covers the first object, so a count of 1 produces only the first
            // object and skips the loop.
            int count = UnityEngine.Random.Range(distribution.minCount, distribution.maxCount + 1);
            var firstPos = Utils.GetRandomPositionInTile(pos);
            // The first object is created whether or not the anchor tile is still free.
            doCreate(firstPos);
            count--;
            float currAngle = UnityEngine.Random.Range(0f, 360f);
            // Integer Random.Range(0, 2) gives 0 or 1, so the sign is -1 or 1. It fixes whether
            // the angle walks clockwise or counter-clockwise for the whole cluster.
            float randSign = UnityEngine.Random.Range(0, 2) * 2 - 1;
            var usedTiles = new HashSet<GridPosition>();
            usedTiles.Add(firstPos.ToGridPosition());
            while (count > 0)
            {
                // Rotating forward about the up axis gives a horizontal unit direction at
                // currAngle degrees.
                Vector3 vec = Quaternion.AngleAxis(currAngle, Vector3.up) * Vector3.forward;
                float dist = UnityEngine.Random.Range(distribution.minDistanceWithinCluster, distribution.maxDistanceWithinCluster);
                // Each satellite is measured from the first object, not the previous one, so
                // satellites form a rough arc around it. For example, a start of 30 degrees with
                // sign -1 and a step of 60 tries 30, then -30, then -90.
                var newPos = firstPos + vec * dist;
                var newGridPos = newPos.ToGridPosition();
                // Satellites only land on free blocker tiles. Free-ness is checked against the set
                // before this cluster's tiles are removed, so several satellites can share a tile.
                if (allFreeBlockerTiles.Contains(newGridPos))
                {
                    doCreate(newPos);
                    usedTiles.Add(newGridPos);
                }
                // Failed attempts still use up the count, so a cluster can end up smaller than the
                // rolled count.
                count--;
                currAngle += UnityEngine.Random.Range(distribution.minAngleDifference, distribution.maxAngleDifference) * randSign;
            }

            // Tiles are removed only after the loop, which includes the first object's tile even
            // if it was not free.
            foreach(var used in usedTiles)
            {
                allFreeBlockerTiles.Remove(used);
            }
        }


        private void CreateCluster(GridPosition pos, HashSet<GridPosition> allFreeBlockerTiles, ClusterDistributionData clusterDist, int objSize, Dictionary<WorldPosition, GeneratedResult> createdObjects)
        {
            // With allSameRotation, one rotation index is shared by the whole cluster; otherwise
            // -1 makes InstantiateObject roll a rotation for each object.
            int angle = clusterDist.allSameRotation ? Random.Range(0, 4) : -1;
            InstantiateCluster(pos, allFreeBlockerTiles, clusterDist, (worldPos) =>
            {
                InstantiateObject(worldPos, objSize, createdObjects, angle);
            });

        }
    }
}
