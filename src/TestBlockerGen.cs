/*
 * Generates a random two-terrain map from Perlin noise, draws it, and scatters large, medium and
 * small blocker prefabs over the tiles whose value equals blockerTerrainIndex. Start runs the
 * pipeline in a fixed order: noise grid, terrain mesh, small blockers on the edge ring of the
 * blocker area, spaced large blockers, medium and small clusters ringed around them, then
 * free-standing medium clusters with their own smalls. Every phase shares one allFreeBlockerTiles
 * set and removes the tiles it fills, so later phases skip them. All spawned objects are parented
 * to drawnTerrain, so pressing R destroys the old map together with its blockers and builds a new
 * one.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using System.Linq;



namespace RalsaNo
{
    public class TestBlockerGen : MonoBehaviour
    {
        #region CLASS DADA

		/// <summary>
		/// Optional; when left unassigned, no input manager is created and Update moves no camera.
		/// </summary>
		public CameraScript cameraScript;

		InputManager inputManager;

        /// <summary>
        /// Dimensions of the generated grid, also used directly as loop bounds in
        /// GetBlockerTerrainTiles and as map size for some searchers.
        /// </summary>
        public int sizeX;
        public int sizeY;

        /// <summary>
        /// One entry is picked at random for every spawned object, so each array needs at least one
        /// prefab.
        /// </summary>
        public GameObject[] largePrefab;
        public GameObject[] mediumPrefab;
        public GameObject[] smallPrefab;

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

        /// <summary>
        /// Passed to the Perlin generator; blockerMinVal is the normalized noise value a cell must
        /// exceed to become blocker terrain.
        /// </summary>
        public float mapFrequency = 5;
        public float blockerMinVal = 0.7f;

        /// <summary>
        /// Large centres are picked from the exact layer this many steps in from the edge of the
        /// candidate set; the same value minus one is the orthogonal radius reserved around each
        /// large.
        /// </summary>
        public int largeDistanceFromBorder = 3;
        /// <summary>
        /// Radius of the candidate area cleared around each placed large, so that no other large
        /// centre can be picked inside it.
        /// </summary>
        public int largeSeparation = 10;

        /// <summary>
        /// Ring radius, in grid steps over blocker tiles, at which medium clusters are placed
        /// around a large; the next two values cap how many clusters there are and how close two
        /// cluster centres may be.
        /// </summary>
        public int mediumDistanceFromLarge = 3;
        public int mediumClustersPerLarge = 3;
        public float distanceBetweenMediumClusters = 2;
        /// <summary>
        /// World-space offset from a cluster's first medium to its up to two partners.
        /// </summary>
        public float mediumDistanceInCluster = 0.9f;

        /// <summary>
        /// The small-cluster counterparts of the medium settings above, used around larges and
        /// around mediums alike.
        /// </summary>
        public int smallDistanceFromMedium = 2;
        public int smallClustersPerMedium = 3;
        public float distanceBetweenSmallClusters = 2;
        public float smallDistanceInCluster = 0.5f;

        /// <summary>
        /// Depth from the free-tile edge and spacing used for the last phase, which places medium
        /// clusters not attached to any large.
        /// </summary>
        public int mediumDistanceFromBorder = 2;
        public int mediumSeparation = 6;

        /// <summary>
        /// Root object of the drawn terrain; every blocker is parented to it, which is what lets
        /// one Destroy clear a whole run.
        /// </summary>
        GameObject drawnTerrain;

        GridPosition gridSize;

        #endregion

        #region BASIC FUNCTIONALITY

        #region UNITY LIFRCYCLE METHODS

        // Start is called before the first frame update
        void Start()
        {
            // On a rerun through the R key this removes the previous terrain, and with it every
            // child blocker.
            if (drawnTerrain != null)
                GameObject.Destroy(drawnTerrain);

            // Stored in a static field so every medium spawned during this run shares one yaw.
            mediumAngle = UnityEngine.Random.Range(0f, 360f);

            //make grid invert y axis, for good letters writing
            {
                // Transposes and flips the literal so that grid[i, j] lands at x = j, y = rows - 1
                // - i; for the 6x6 literal, grid[0, 2] moves to [2, 5], so the top written row
                // ends up at the highest y.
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

                // Float division keeps the half cell for odd sizes, e.g. 5 by 7 gives a centre of
                // (2.5, 0, 3.5).
                Vector3 gridCenter = new Vector3(grid.GetLength(0) / 2f, 0, grid.GetLength(1) / 2f);
                cameraScript.PositionCamera(gridCenter, false);
            }

            gridSize = new GridPosition(grid.SizeX(), grid.SizeY());

            TypesManager types = new TypesManager(new TypeIdsManager(new TypeIdsManagerState()));
            // Order matters: grid value 0 selects dirt and value 1 selects water, matching what
            // GenerateGrid writes.
            TerrainType[] terrains = new TerrainType[] { types.GetByKey<TerrainType>("dirt"), types.GetByKey<TerrainType>("water") };

            blockerTerrainIndex = 0;
            HashSet<GridPosition> allBlockerTiles = GetBlockerTerrainTiles(grid);
            // Working copy that every later phase trims; allBlockerTiles stays whole and defines
            // where search rings may pass.
            HashSet<GridPosition> allFreeBlockerTiles = new HashSet<GridPosition>(allBlockerTiles);

            //generates terrains under blockers
            TerrainCreatorTransparentBlend terrainCreator = new TerrainCreatorTransparentBlend(grid).SetTerrainDatas(terrains.Select(x => new TerrainCreatorTransparentBlend.TerrainData(x)).ToArray());
            drawnTerrain = terrainCreator.CreateTerrains();

            // With depth 0 this yields the blocker tiles that touch a non-blocker tile or the map
            // edge; each gets one to four smalls, since the integer Random.Range excludes its
            // upper bound.
            foreach (GridPosition pos in GetTilesWithDistanceFromBorder(allBlockerTiles, 0))
            {
                int count = Mathf.Clamp(UnityEngine.Random.Range(1, 5), 1, 4);
                for (int i = 0; i < count; i++)
                {
                    InstantiateObject(pos, smallPrefab);
                    allFreeBlockerTiles.Remove(pos);
                }
            }

            // Large candidates are the blocker tiles still free, so the edge ring just filled is
            // excluded.
            HashSet<GridPosition> potentialLarges = new HashSet<GridPosition>(allBlockerTiles.Where(x => allFreeBlockerTiles.Contains(x)));
            HashSet<GridPosition> createdLarges = new HashSet<GridPosition>();

            // With largeDistanceFromBorder 3 this reserves tiles up to 2 orthogonal steps from
            // each large, keeping later clusters off it.
            MapSearcher largeSearcher = new MapSearcher(gridSize)
                .SetAllowDiagonal(false)
                .SetSearchDistance(0, largeDistanceFromBorder - 1);

            MapSearcher potentialSearcher = new MapSearcher(new GridPosition(sizeX, sizeY))
                .SetSearchDistance(0, largeSeparation);

            // Repeats until no candidate sits at the required depth; each pass places one large
            // and shrinks the candidate set.
            while (true)
            {
                // Depth is recomputed against the shrunken set, so the holes cut around earlier
                // larges also count as border and push new larges further away.
                HashSet<GridPosition> tilesWithCorrectDistance = GetTilesWithDistanceFromBorder(potentialLarges, largeDistanceFromBorder);
                if (tilesWithCorrectDistance.Count == 0)
                    break;

                GridPosition largePos = Utils.GetRandomElement(tilesWithCorrectDistance);
                InstantiateObject(largePos, largePrefab);
                createdLarges.Add(largePos);

                potentialSearcher.IterateNeighbors(largePos, pos =>
                {
                    potentialLarges.Remove(pos);
                });

                largeSearcher.IterateNeighbors(largePos, pos =>
                {
                    allFreeBlockerTiles.Remove(pos);
                });
            }

            HashSet<GridPosition> createdMediums = new HashSet<GridPosition>();
            HashSet<GridPosition> createdSmalls = new HashSet<GridPosition>();

            // Each large gets its ring of medium clusters first and then its ring of small
            // clusters, both drawn from the shared free set.
            foreach (GridPosition large in createdLarges)
            {
                InstantiateMediums(allBlockerTiles, allFreeBlockerTiles, large, createdMediums);
                InstantiateSmalls(allBlockerTiles, allFreeBlockerTiles, large, createdSmalls);
            }

            // Mediums placed around larges also get their own small clusters.
            foreach (GridPosition medium in createdMediums)
            {
                InstantiateSmalls(allBlockerTiles, allFreeBlockerTiles, medium, createdSmalls);
            }

            //medium occure on remaining free tiles
            HashSet<GridPosition> potentialMediums = new HashSet<GridPosition>(allFreeBlockerTiles);
            // Cleared so the smalls loop after the next phase only covers the free-standing
            // mediums, which have not had smalls yet.
            createdMediums.Clear();

            MapSearcher mediumSearcher = new MapSearcher(new GridPosition(sizeX, sizeY))
                .SetSearchDistance(0, mediumSeparation);

            while (true)
            {
                // Same depth-then-separation scheme as for larges, applied to whatever free tiles
                // the earlier phases left.
                HashSet<GridPosition> tilesWithCorrectDistance = GetTilesWithDistanceFromBorder(potentialMediums, mediumDistanceFromBorder);
                if (tilesWithCorrectDistance.Count == 0)
                    break;

                GridPosition Pos = Utils.GetRandomElement(tilesWithCorrectDistance);
                InstantiateMediums(Pos, allFreeBlockerTiles);
                createdMediums.Add(Pos);

                mediumSearcher.IterateNeighbors(Pos, pos =>
                {
                    potentialMediums.Remove(pos);
                });
            }



            // Surrounds each free-standing medium cluster with small clusters.
            foreach (GridPosition medium in createdMediums)
            {
                InstantiateSmalls(allBlockerTiles, allFreeBlockerTiles, medium, createdSmalls);
            }

        }

        // Update is called once per frame
        void Update()
        {

            // Runs only when cameraScript was assigned, because inputManager is only created
            // together with it in Start.
            if (inputManager != null)
            {
                // Input is simulated before the camera so the camera reads this frame's input.
                inputManager.Simulate();

                cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
            }


            // Calling Start again regenerates everything; Start destroys the previous terrain
            // before building the new one.
            if (Input.GetKeyDown(KeyCode.R))
                Start();
        }

        #endregion

        #region SPAWNING

        /// <summary>
        /// Places the object at a random point inside the tile rather than at its corner or centre.
        /// </summary>
        void InstantiateObject(GridPosition pos, GameObject[] prefabs, float angle = float.NaN)
        {
            WorldPosition worldPosition = GetRandomPositionInTile(pos);
            InstantiateObject(worldPosition, prefabs, angle);
        }

        /// <summary>
        /// NaN marks "no angle given" and selects a random yaw; only the Y rotation is replaced,
        /// keeping the prefab's X and Z.
        /// </summary>
        void InstantiateObject(WorldPosition worldPosition, GameObject[] prefabs, float angle = float.NaN)
        {
            GameObject gameObject = Instantiate(prefabs[UnityEngine.Random.Range(0, prefabs.Length)]);

            gameObject.transform.SetParent(drawnTerrain.transform);
            gameObject.transform.position = worldPosition.ToVector3();

            if (float.IsNaN(angle))
                angle = UnityEngine.Random.Range(0f, 360f);

            gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, angle,
                gameObject.transform.eulerAngles.z);
        }


        /// <summary>
        /// Candidates are tiles exactly mediumDistanceFromLarge steps from the centre, reached
        /// orthogonally through blocker tiles, then narrowed to those still free.
        /// </summary>
        void InstantiateMediums(HashSet<GridPosition> allBLockerTiles, HashSet<GridPosition> allFreeBlockerTiles, GridPosition center, HashSet<GridPosition> createdClusters)
        {
            //choose possible medium clusters positions (medium is cluster of 3 medium blockers)
            List<GridPosition> potentialMediumClusters = new MapSearcher(gridSize)
                .SetAllowDiagonal(false)
                .SetSearchDistance(mediumDistanceFromLarge, mediumDistanceFromLarge)
                .SetValidFunc((x, y) => { return allBLockerTiles.Contains(new GridPosition(x, y)); })
                .GetConnectedNeighbors(center);

            //remove free positions (where there are not other blockers)
            potentialMediumClusters.RemoveAll(x => { return !allFreeBlockerTiles.Contains(x); });

            //spawn medium clusters around large, ensure medium to medium distance
            for (int i = 0; i < mediumClustersPerLarge && potentialMediumClusters.Count > 0; i++)
            {
                // Each pick removes every candidate closer than distanceBetweenMediumClusters,
                // compared squared; with 2, an offset of (1, 1) gives 2 < 4 and is dropped, while
                // (2, 0) gives 4 and stays.
                GridPosition pos = potentialMediumClusters[UnityEngine.Random.Range(0, potentialMediumClusters.Count)];
                InstantiateMediums(pos, allFreeBlockerTiles);

                //remove close enough neighbor
                potentialMediumClusters.RemoveAll(x => { return MapUtils.GetDistanceSquared(x, pos) < distanceBetweenMediumClusters * distanceBetweenMediumClusters; });
                // Collected so the caller can later ring each cluster with smalls.
                createdClusters.Add(pos);
            }
        }

        /// <summary>
        /// Creates medium cluster, consisting of 3 medium blockers that are close enough to each other
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="allFreeBlockerTiles"></param>
        void InstantiateMediums(GridPosition pos, HashSet<GridPosition> allFreeBlockerTiles)
        {
            // Builds one medium cluster: a base medium at a random point in the tile and up to two
            // partners around it.
            WorldPosition worldPosition = GetRandomPositionInTile(pos);

            //compute position relatives to medium position
            Vector3 dir1 = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360), Vector3.up) * Vector3.forward;
            // dir2 is dir1 turned 70 to 110 degrees to a random side, since Range(0, 2) * 2 - 1
            // gives -1 or +1; dir1 at 30 degrees with -90 gives dir2 at -60.
            Vector3 dir2 = Quaternion.AngleAxis(UnityEngine.Random.Range(70f, 110f) * (UnityEngine.Random.Range(0, 2) * 2 - 1), Vector3.up) * dir1;

            WorldPosition pos1 = worldPosition + dir1 * mediumDistanceInCluster;
            WorldPosition pos2 = worldPosition + dir2 * mediumDistanceInCluster;

            // Partner positions can fall in the base tile or in a neighbouring one; these tiles
            // decide whether each partner is spawned.
            GridPosition gridPos1 = pos1.ToGridPosition();
            GridPosition gridPos2 = pos2.ToGridPosition();

            // The base medium is always spawned, even when its partners are not.
            InstantiateObject(worldPosition, mediumPrefab, mediumAngle);

            //instantiate other mediums only if there are blockers there
            if (allFreeBlockerTiles.Contains(gridPos1))
                InstantiateObject(pos1, mediumPrefab, mediumAngle);


            if (allFreeBlockerTiles.Contains(gridPos2))
                InstantiateObject(pos2, mediumPrefab, mediumAngle);

            // The base tile is still free during the checks above, so partners landing inside it
            // are spawned; all three tiles are then claimed.
            allFreeBlockerTiles.Remove(pos);
            allFreeBlockerTiles.Remove(gridPos1);
            allFreeBlockerTiles.Remove(gridPos2);
        }

        /// <summary>
        /// Same ring-and-separation selection as InstantiateMediums, using smallDistanceFromMedium
        /// as the ring radius and smallClustersPerMedium as the cap, for any centre, large or
        /// medium.
        /// </summary>
        void InstantiateSmalls(HashSet<GridPosition> allBLockerTiles, HashSet<GridPosition> allFreeBlockerTiles, GridPosition center, HashSet<GridPosition> createdClusters)
        {
            //choose possible small clusters positions (small is cluster of 3 small blockers)
            List<GridPosition> potentialSmallClusters = new MapSearcher(gridSize)
                .SetAllowDiagonal(false)
                .SetSearchDistance(smallDistanceFromMedium, smallDistanceFromMedium)
                .SetValidFunc((x, y) => { return allBLockerTiles.Contains(new GridPosition(x, y)); })
                .GetConnectedNeighbors(center);

            //remove free positions (where there are not other blockers)
            potentialSmallClusters.RemoveAll(x => { return !allFreeBlockerTiles.Contains(x); });

            //spawn small clusters around center, ensure small to small distance
            for (int i = 0; i < smallClustersPerMedium && potentialSmallClusters.Count > 0; i++)
            {
                // A picked tile always falls within its own separation radius, so it cannot be
                // picked twice.
                GridPosition pos = potentialSmallClusters[UnityEngine.Random.Range(0, potentialSmallClusters.Count)];
                InstantiateSmalls(pos, allFreeBlockerTiles);

                //remove close enough neighbor
                potentialSmallClusters.RemoveAll(x => { return MapUtils.GetDistanceSquared(x, pos) < distanceBetweenSmallClusters * distanceBetweenSmallClusters; });
                createdClusters.Add(pos);
            }
        }

        /// <summary>
        /// Builds one small cluster the same way as a medium cluster, with its own offset and no
        /// shared angle.
        /// </summary>
        void InstantiateSmalls(GridPosition pos, HashSet<GridPosition> allFreeBlockerTiles)
        {
            WorldPosition worldPosition = GetRandomPositionInTile(pos);

            //compute position relatives to small position
            Vector3 dir1 = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360), Vector3.up) * Vector3.forward;
            Vector3 dir2 = Quaternion.AngleAxis(UnityEngine.Random.Range(70f, 110f) * (UnityEngine.Random.Range(0, 2) * 2 - 1), Vector3.up) * dir1;

            WorldPosition pos1 = worldPosition + dir1 * smallDistanceInCluster;
            WorldPosition pos2 = worldPosition + dir2 * smallDistanceInCluster;

            GridPosition gridPos1 = pos1.ToGridPosition();
            GridPosition gridPos2 = pos2.ToGridPosition();

            // NaN gives each small its own random yaw, unlike mediums, which share mediumAngle.
            InstantiateObject(worldPosition, smallPrefab, float.NaN);

            //instantiate other smalls only if there are blockers there
            if (allFreeBlockerTiles.Contains(gridPos1))
                InstantiateObject(pos1, smallPrefab, float.NaN);


            if (allFreeBlockerTiles.Contains(gridPos2))
                InstantiateObject(pos2, smallPrefab, float.NaN);

            // Removing tiles not in the set leaves it unchanged, so claiming all three is harmless
            // when a partner was skipped.
            allFreeBlockerTiles.Remove(pos);
            allFreeBlockerTiles.Remove(gridPos1);
            allFreeBlockerTiles.Remove(gridPos2);
        }

        #endregion

        #endregion


        #region OTHER METHODS

        /// <summary>
        /// Picks a uniform point between the tile's bottom-left and top-right world corners.
        /// </summary>
        WorldPosition GetRandomPositionInTile(GridPosition pos)
        {
            WorldPosition[] worldCorners = pos.GetWorldCorners();
            WorldPosition blPos = worldCorners[GridPosition.BottomLeftCornerIndex];
            WorldPosition trPos = worldCorners[GridPosition.TopRightCornerIndex];

            //used to compute world version of given (x,y)
            return new WorldPosition(
                UnityEngine.Random.Range(blPos.x, trPos.x),
                UnityEngine.Random.Range(blPos.y, trPos.y)
                );
        }

        /// <summary>
        /// Get all cells of given terrain type
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        HashSet<GridPosition> GetBlockerTerrainTiles(int[,] map)
        {
            HashSet<GridPosition> ret = new HashSet<GridPosition>();

            // Iterates over sizeX by sizeY, so the map passed in must be at least that large.
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    if (map[x, y] == blockerTerrainIndex)
                        ret.Add(new GridPosition(x, y));
                }
            }

            return ret;
        }

        /// <summary>
        /// Get blocker terrain tiles with distance from border where border is non-blocker tiles and their neighbors
        /// </summary>
        /// <param name="tiles"></param>
        /// <param name="distanceFromBorder"></param>
        /// <returns></returns>
        HashSet<GridPosition> GetTilesWithDistanceFromBorder(HashSet<GridPosition> tiles, int distanceFromBorder)
        {
            // One set per depth layer from 0 to distanceFromBorder; allAddedPositions keeps a tile
            // from entering more than one layer.
            HashSet<GridPosition>[] distanceToPositions = new HashSet<GridPosition>[distanceFromBorder + 1];
            HashSet<GridPosition> allAddedPositions = new HashSet<GridPosition>();

            for (int i = 0; i <= distanceFromBorder; i++)
                distanceToPositions[i] = new HashSet<GridPosition>();

            //borders are all non-terrain tiles and their neighbors
            foreach (GridPosition tilePosition in tiles)
            {
                // Layer 0 holds every input tile with a direct neighbour outside the set,
                // including neighbours past the map edge.
                foreach (GridPosition neighbor in MapSearcher.directNeighbors)
                {
                    GridPosition neighborPos = tilePosition + neighbor;
                    if (!tiles.Contains(new GridPosition(neighborPos.x, neighborPos.y)))
                    {
                        distanceToPositions[0].Add(tilePosition);
                        allAddedPositions.Add(tilePosition);
                    }
                }
            }

            // Breadth-first step inward: each layer adds unvisited set members adjacent to the
            // previous layer.
            for (int i = 0; i < distanceFromBorder; i++)
            {
                foreach (GridPosition pos in distanceToPositions[i])
                {
                    foreach (GridPosition neighbor in MapSearcher.directNeighbors)
                    {
                        GridPosition neighborPos = pos + neighbor;
                        if (!allAddedPositions.Contains(neighborPos) && tiles.Contains(neighborPos))
                        {
                            distanceToPositions[i + 1].Add(neighborPos);
                            allAddedPositions.Add(neighborPos);
                        }
                    }
                }
            }

            // Only the exact layer is returned; if the four direct neighbours are orthogonal, a
            // 5x5 block gives its 16-tile ring at 0, 8 tiles at 1, the centre at 2 and nothing at
            // 3.
            return distanceToPositions[distanceFromBorder];
        }

        /// <summary>
        /// Shared yaw for all mediums, set once per run in Start.
        /// </summary>
        static float mediumAngle;

        #endregion



        #region GENERATION

        /// <summary>
        /// Thresholds normalized Perlin noise into the two terrain values used everywhere else.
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
                    // With blockerTerrainIndex 0 and blockerMinVal 0.7, a noise value of 0.8
                    // becomes 0 (blocker terrain) and 0.5 becomes 1.
                    ret[x, y] = noiseMap[x, y] > blockerMinVal ? blockerTerrainIndex : 1 - blockerTerrainIndex;
                }
            }

            return ret;
        }

        #endregion

    }
}
