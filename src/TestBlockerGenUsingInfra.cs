/*
 * Generates a random two-terrain map from Perlin noise, draws it, and hands the grid plus a
 * settings bundle to BlockerGenerator, which returns blocker positions, sizes and rotations. The
 * inspector fields come in min/max pairs that Start copies into the nested distribution records:
 * large centres, mediums and smalls around larges, free-standing mediums, smalls around mediums,
 * and the shape of medium and small clusters. Start then instantiates one prefab per returned
 * entry under the drawn terrain, picking the prefab array by the entry's size. Setting a non-zero
 * seed makes each run repeatable, and pressing R rebuilds everything.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using System.Linq;
using System.Diagnostics;

namespace RalsaNo
{
    public class TestBlockerGenUsingInfra : MonoBehaviour
    {
        #region CLASS DADA

        /// <summary>
        /// Optional; without it no input manager is created and Update skips camera control.
        /// </summary>
        public CameraScript cameraScript;

		InputManager inputManager;

        public int sizeX;
        public int sizeY;

        /// <summary>
        /// One entry is chosen at random per blocker, so each array needs at least one prefab.
        /// </summary>
        public GameObject[] largePrefab;
        public GameObject[] mediumPrefab;
        public GameObject[] smallPrefab;

        /// <summary>
        /// Zero leaves the random generator unseeded; any other value is passed to
        /// Utils.SetRandomSeed at each Start.
        /// </summary>
        public int seed;

        /// <summary>
        ///  0 - blocker generates on dirt
        ///  1 - blocker generates on water
        /// </summary>
        int blockerTerrainIndex = 0;

        int[,] grid = new int[,] {
            { 0, 0, 0, 0, 0, 0 },
            { 0, 0, 1, 0, 1, 0 },
            { 0, 0, 1, 0, 1, 1 },
            { 0, 1, 1, 1, 1, 1 },
            { 0, 1, 1, 0, 1, 0 },
            { 1, 1, 0, 0, 0, 0 },
        };

        public float mapFrequency = 5;
        public float blockerMinVal = 0.7f;

        /// <summary>
        /// Minimum and maximum depth from the border at which large centres may be placed, copied
        /// into largeDistributionData.
        /// </summary>
        public int largeDistanceFromBorder = 4;
        public int largeDistanceFromBorderMax = 6;
        public int largeSeparation = 10;

        /// <summary>
        /// Ring distances for mediums around a large; smallDistributionAroundLarge reuses these
        /// same two values as its ring distances.
        /// </summary>
        public int mediumDistanceFromLarge = 3;
        public int mediumDistanceFromLargeMax = 5;

        public int mediumClustersPerLarge = 2;
        public int mediumClustersPerLargeMax = 4;

        public float distanceBetweenMediumClusters = 2;
        public float mediumDistanceInCluster = 0.9f;
        public float mediumDistanceInClusterMax = 1.2f;
        /// <summary>
        /// Bounds on how many blockers one medium cluster holds, handed to mediumClusterData.
        /// </summary>
        public int mediumClusterSizeMin = 2;
        public int mediumClusterSizeMax = 4;

        public int smallClustersPerLarge = 2;
        public int smallClustersPerLargeMax = 4;

        public int smallDistanceFromMedium = 2;
        public int smallDistanceFromMediumMax = 3;

        public int smallClustersPerMedium = 3;
        public int smallClustersPerMediumMax = 4;
        public float distanceBetweenSmallClusters = 2;
        public float smallDistanceInCluster = 0.5f;
        public float smallDistanceInClusterMax = 0.7f;

        /// <summary>
        /// Bounds on how many blockers one small cluster holds, handed to smallClusterData.
        /// </summary>
        public int smallClusterSizeMin = 2;
        public int smallClusterSizeMax = 4;

        /// <summary>
        /// Angle bounds shared by medium and small clusters.
        /// </summary>
        public float minClusterAngle = 60;
        public float maxclusterAngle = 90;

        public int mediumDistanceFromBorder = 2;
        public int mediumDistanceFromBorderMax = 3;
        public int mediumSeparation = 6;

        GameObject drawnTerrain;

        GridPosition gridSize;

        #endregion

        #region BASIC FUNCTIONALITY

        #region UNITY LIFRCYCLE METHODS

        // Start is called before the first frame update
        void Start()
        {
            // Seeding happens before any random draw, including the Perlin map.
            if(seed != 0)
                Utils.SetRandomSeed(seed);

            // On a rerun this removes the previous terrain and all blockers parented to it.
            if (drawnTerrain != null)
                GameObject.Destroy(drawnTerrain);

            //make grid invert y axis, for good letters writing
            {
                int[,] invertedGrid = new int[grid.GetLength(1), grid.GetLength(0)];
                for (int i = 0; i < grid.GetLength(0); i++)
                {
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        invertedGrid[j, grid.GetLength(0) - 1 - i] = grid[i, j];
                    }
                }

                grid = invertedGrid;
            }

            grid = GenerateGrid(sizeX, sizeY);

            if (cameraScript != null)
            {
                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager);

                // Float division keeps the half cell for odd sizes, e.g. a 5 by 7 grid centres the
                // camera at (2.5, 0, 3.5).
                Vector3 gridCenter = new Vector3(grid.GetLength(0) / 2f, 0, grid.GetLength(1) / 2f);
                cameraScript.PositionCamera(gridCenter, false);
            }

            gridSize = new GridPosition(grid.SizeX(), grid.SizeY());

            TypesManager types = new TypesManager(new TypeIdsManager(new TypeIdsManagerState()));
            // Order matters: grid value 0 selects dirt and 1 selects water, matching
            // GenerateGrid's output.
            TerrainType[] terrains = new TerrainType[] { types.GetByKey<TerrainType>("dirt"), types.GetByKey<TerrainType>("water") };

            blockerTerrainIndex = 0;

            //generates terrains under blockers
            TerrainCreatorTransparentBlend terrainCreator = new TerrainCreatorTransparentBlend(grid).SetTerrainDatas(terrains.Select(x => new TerrainCreatorTransparentBlend.TerrainData(x)).ToArray());
            drawnTerrain = terrainCreator.CreateTerrains();

            // Every min/max pair from the inspector is copied into the matching record; mediums
            // get allSameRotation and smalls do not.
            BlockerGenerator.BlockerDistributionData data = new BlockerGenerator.BlockerDistributionData
            {
                largeDistributionData = new CenterDistributionGenerator.CenterDistributionData
                {
                    minDistanceFromBorders = largeDistanceFromBorder,
                    maxDistanceFromBorders = largeDistanceFromBorderMax,
                    separationBetweenCenters = largeSeparation,
                },

                mediumDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData
                {
                    minCount = mediumClustersPerLarge,
                    maxCount = mediumClustersPerLargeMax,
                    minDistanceFromCenter = mediumDistanceFromLarge,
                    maxDistanceFromCenter = mediumDistanceFromLargeMax,
                    separationBetweenObjects = distanceBetweenMediumClusters,
                },

                smallDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData
                {
                    minCount = smallClustersPerLarge,
                    maxCount = smallClustersPerLargeMax,
                    minDistanceFromCenter = mediumDistanceFromLarge,
                    maxDistanceFromCenter = mediumDistanceFromLargeMax,
                    separationBetweenObjects = distanceBetweenSmallClusters,
                },

                mediumDistributionData = new CenterDistributionGenerator.CenterDistributionData
                {
                    minDistanceFromBorders = mediumDistanceFromBorder,
                    maxDistanceFromBorders = mediumDistanceFromBorderMax,
                    separationBetweenCenters = mediumSeparation,
                },

                smallDistributionAroundMedium = new BlockerGenerator.SurroundingDistributionData
                {
                    minCount = smallClustersPerMedium,
                    maxCount = smallClustersPerMediumMax,
                    minDistanceFromCenter = smallDistanceFromMedium,
                    maxDistanceFromCenter = smallDistanceFromMediumMax,
                    separationBetweenObjects = distanceBetweenSmallClusters,
                },

                mediumClusterData = new BlockerGenerator.ClusterDistributionData
                {
                    minCount = mediumClusterSizeMin,
                    maxCount = mediumClusterSizeMax,
                    allSameRotation = true,
                    minDistanceWithinCluster = mediumDistanceInCluster,
                    maxDistanceWithinCluster = mediumDistanceInClusterMax,
                    minAngleDifference = minClusterAngle,
                    maxAngleDifference = maxclusterAngle,
                },

                smallClusterData = new BlockerGenerator.ClusterDistributionData
                {
                    minCount = smallClusterSizeMin,
                    maxCount = smallClusterSizeMax,
                    allSameRotation = false,
                    minDistanceWithinCluster = smallDistanceInCluster,
                    maxDistanceWithinCluster = smallDistanceInClusterMax,
                    minAngleDifference = minClusterAngle,
                    maxAngleDifference = maxclusterAngle,
                },
            };

            //blocker amount
            data.minSmallPerTileOnBorder = 1;
            // Range for how many smalls go on each tile at the border of the blocker area.
            data.maxSmallPertileAroundBorder = 4;

            // Times only the generator call, logged in milliseconds.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            BlockerGenerator generator = new BlockerGenerator(grid, blockerTerrainIndex, data);
            // One entry per world position, since positions are the dictionary keys.
            Dictionary<WorldPosition, BlockerGenerator.GeneratedResult> generated = generator.GetBlockers();
            
            stopWatch.Stop();

            UnityEngine.Debug.Log("Blocker dist time: " + stopWatch.ElapsedMilliseconds);

            // Index order matches obj values 1, 2 and 3 after subtracting one.
            GameObject[][] allPrefabs = new GameObject[][] { smallPrefab, mediumPrefab, largePrefab };

            foreach(KeyValuePair<WorldPosition, BlockerGenerator.GeneratedResult> genBlocker in generated)
            {
                // obj is 1 for small, 2 for medium and 3 for large, matching allPrefabs order; the
                // small blockers on border tiles come as 0 and are drawn as small ones.
                InstantiateObject(genBlocker.Key, allPrefabs[Math.Max(genBlocker.Value.obj, 1) - 1], genBlocker.Value.rotation);
            }

        }

        // Update is called once per frame
        void Update()
        {

            if (cameraScript != null && inputManager != null)
            {
                inputManager.Simulate();

                cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
            }


            if (Input.GetKeyDown(KeyCode.R))
                Start();
        }



        #endregion

        #region SPAWNING

        /// <summary>
        /// rotation counts quarter turns, so 3 gives a yaw of 270 degrees; only the Y angle is
        /// replaced.
        /// </summary>
        void InstantiateObject(WorldPosition worldPosition, GameObject[] prefabs, int rotation)
        {
            GameObject gameObject = Instantiate(prefabs[UnityEngine.Random.Range(0, prefabs.Length)]);

            gameObject.transform.SetParent(drawnTerrain.transform);
            gameObject.transform.position = worldPosition.ToVector3();

            // A negative value asks for a random quarter turn, 0 to 3, since the integer
            // Random.Range excludes its upper bound.
            if (rotation < 0)
                rotation = UnityEngine.Random.Range(0, 4);

            gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, rotation * 90, 
                gameObject.transform.eulerAngles.z);
        }

        #endregion

        #endregion

        #region GENERATION

        /// <summary>
        /// Thresholds normalized Perlin noise into the two terrain values.
        /// </summary>
        int[,] GenerateGrid(int sizeX, int sizeY)
        {
            float[,] noiseMap = PerlinGenerator.GeneratePerlinMap(sizeX, sizeY, mapFrequency);
            noiseMap = PerlinGenerator.NormalizeMap(sizeX, sizeY, noiseMap);
            int[,] ret = new int[sizeX, sizeY];
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    // With index 0 and blockerMinVal 0.7, noise 0.8 gives 0 (blocker terrain) and
                    // 0.5 gives 1.
                    ret[x, y] = noiseMap[x, y] > blockerMinVal ? blockerTerrainIndex : 1 - blockerTerrainIndex;
                }
            }

            return ret;
        }

        #endregion

    }
}
