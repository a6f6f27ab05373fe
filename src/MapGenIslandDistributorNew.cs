/*
 * Decides what each island on a generated map becomes, then hands the result to
 * MapGenIslandDistributorSpawner for placement. PerformStep first totals how many units of each
 * resource the map wants, from resource levels, extra resources, must-haves and map-trait points
 * of interest. Unless designation data is already stored under the generator key, it builds a
 * DesignationsState in a fixed order: must-haves, then enough islands to meet each resource
 * minimum, then random types for the rest, then per-island amounts. Each stage reads the counts
 * written by the stages before it, and every island pick goes through GetRandomIsland and the
 * shared IslandScoreBasedDistributor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RalsaNo
{
    public class MapGenIslandDistributorNew : TileMapGenStep
    {
        /// <summary>
        /// Holds the last state that PerformStep built from scratch; it is assigned only on that
        /// path, not when stored data is loaded.
        /// </summary>
        public static DesignationsState savedDesignation;
        
        /// <summary>
        /// Per-island designation results. Every array is indexed by island id and sized
        /// HighestIslandId + 1, so ids up to and including the highest are valid slots. The class
        /// is serializable so MapGenSerializeData can write it.
        /// </summary>
        [Serializable]
        public class DesignationsState
        {
            /// <summary>
            /// Set once an island has been given a type. DesignateRandomIslandToResource skips
            /// islands already flagged, and DesignateRemainingIslands flags every island it visits,
            /// including ones with no tiles.
            /// </summary>
            public bool[] designatedIslands;
            public IslandType[] islandTypes;
            /// <summary>
            /// Resource key per island; it is only read for islands whose type is Resource.
            /// </summary>
            public string[] islandResourceDesignations;
            /// <summary>
            /// Number of main resource objects to place on each resource island, filled by
            /// SetResourceAmounts.
            /// </summary>
            public int[] islandResourceCounts;
            /// <summary>
            /// How many islands each resource key has received so far. DesignateMinimums starts
            /// counting from this value, so islands already given to must-haves are not designated
            /// twice.
            /// </summary>
            public Dictionary<string, int> islandCountPerResource = new Dictionary<string, int>();

            public DesignationsState(int islandCount)
            {
                designatedIslands = new bool[islandCount];
                islandResourceDesignations = new string[islandCount];
                islandResourceCounts = new int[islandCount];
                islandTypes = new IslandType[islandCount];
            }
        }

        // Class properties
        protected RandomGenerator random;
        protected string mapName;
        protected string paramsName;

        /// <summary>
        /// Distance value per island id from islandsMap.GetDistances(1). It is set at the start of
        /// PerformStep, weights amounts in SetResourceAmounts and is passed to the spawner for
        /// enemy selection.
        /// </summary>
        protected int[] distances;

        /// <summary>
        /// Total units wanted per resource type. Each PerformStep call rebuilds it before any
        /// designation stage reads it.
        /// </summary>
        protected Dictionary<MapSpawnType, int> wantedResourceCounts;
        /// <summary>
        /// Created only when designations are computed from scratch. GetRandomIsland dereferences
        /// it, so the designation methods must run after it is built.
        /// </summary>
        protected IslandScoreBasedDistributor islandChooser;

        /// <summary>
        /// Upper limit of units on one island. It is also the divisor that turns a wanted total
        /// into a minimum island count.
        /// </summary>
        protected int maxResourcesPerIsland;

        public MapGenIslandDistributorNew(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            // Uses a shared RandomGenerator from the generator's data when the config names one,
            // otherwise a fresh instance.
            random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
            maxResourcesPerIsland = config.GetValue<int>("max-resources-per-island");

            mapName = config.GetValue<string>("mapname");
            paramsName = config.GetValue<string>("paramsname");
        }

        public override void PerformStep()
        {
            MapInstance map = gen.GetData<MapInstance>(mapName);
            IslandsMap islandsMap = map.IslandsMap;

            if (islandsMap == null)
            {
                Utils.LogException("Map instance doesn't have islands map, can't perform MapGenIslandSpreadByDistance");
                return;
            }

            distances = islandsMap.GetDistances(1);

            MapGenParams genParams = gen.GetData<MapGenParams>(paramsName);
            
            // Calculate number of islands per each resource
            wantedResourceCounts = new Dictionary<MapSpawnType, int>();
            // For each resource level, picks a random amount from the range configured for that
            // level key; for example, a level whose range is 3 to 5 may yield 4.
            foreach (var resourceLevel in genParams.resourceSpawnInstance.resourceLevels)
            {
                Dictionary<string, RangeValue> dict = ConfigUtils.ParseDictionarySpecificKey<string, RangeValue>(GameConfig.Config,
                    $"resources.levels.{resourceLevel.Key.Key}");
                RangeDefintions<RangeValue> defs = new RangeDefintions<RangeValue>(GameConfig.Config.GetValue<ConfigEntity>($"resources.levels.{resourceLevel.Key.Key}"),
                    (obj, key) => dict[key]);
                int resourceAmount = defs.GetValue(resourceLevel.Value).GetRandomInt();
                
                // Applies the difficulty resource modifiers, rounds the fractional result randomly
                // and enforces at least one unit, so a modified value of 0.4 still yields 1.
                int resourceWithModifier = Math.Max(1,
                    Utils.RoundToRandomInt(
                        StatModifiersManager.Instance.ApplyModifiers(resourceAmount, null, "df-resources")));

                wantedResourceCounts[resourceLevel.Key] = resourceWithModifier;
            }

            // Extra resources and must-haves are added on top of any level amount for the same
            // type, so a level amount of 4 plus a must-have of 2 gives 6.
            foreach (var extraResource in genParams.resourceSpawnInstance.extraResources)
            {
                wantedResourceCounts[extraResource.Key] = wantedResourceCounts.GetOrDefault(extraResource.Key) + extraResource.Value;
            }

            if (genParams.resourceSpawnDefs.mustHaves != null)
            {
                foreach (var mustHave in genParams.resourceSpawnDefs.mustHaves)
                {
                    wantedResourceCounts[mustHave.resourceObj] = wantedResourceCounts.GetOrDefault(mustHave.resourceObj) + mustHave.amount;
                }
            }

            foreach (var mapTrait in genParams.mapTraits)
            {
                // A trait point of interest overwrites any count already accumulated for that type
                // rather than adding to it.
                if (mapTrait.PoiType != null)
                {
                    wantedResourceCounts[mapTrait.PoiType] = 1; // 1 per map
                }
            }
            
            // Designate islands
            DesignationsState state = gen.GetDataOrDefault<DesignationsState>("~saved-designation-data~");
            // When stored designation data exists under the generator key, every designation stage
            // is skipped and that state goes straight to spawning.
            if (state != null)
            {
                Debug.Log("Loading saved designations");
            }
            else
            {
                islandChooser = new IslandScoreBasedDistributor(random, islandsMap, map.Size, config.GetChild("resource-distributor-config", false));

                // The arrays get one slot per id, up to and including HighestIslandId.
                state = new DesignationsState(islandsMap.HighestIslandId + 1);
            
                // The stages must run in this order. Minimums subtract islands given to
                // must-haves, the remaining stage subtracts all prior counts, and amounts need the
                // final set of resource islands.
                Debug.Log("Spawning must-haves");
                DesignateMustHaves(islandsMap, genParams, state);
                Debug.Log("Designating minimum resources");
                DesignateMinimums(islandsMap, genParams, state);
                Debug.Log("Designating additional resources");
                DesignateRemainingIslands(islandsMap, genParams, state);
                Debug.Log("Setting resource amounts per island");
                SetResourceAmounts(islandsMap, genParams, state);
                
                savedDesignation = state;
            }
            
            Debug.Log("Spawning");

            // Perform spawns
            MapGenIslandDistributorSpawner spawner = new MapGenIslandDistributorSpawner(config, distances);
            // The avoid set must be given before SpawnByTypes, because the spawner otherwise
            // starts with an empty set.
            spawner.SetAvoidEnemies(GetAvoidEnemyTiles());
            spawner.SpawnByTypes(map, islandsMap, genParams, state);
        }

        /// <summary>
        /// Collects every tile within search distance 0 to 14 of any city position, with diagonals
        /// allowed, so enemies are not placed near cities.
        /// </summary>
        private HashSet<GridPosition> GetAvoidEnemyTiles()
        {
            HashSet<GridPosition> poiPositions = gen.GetCityPositions();
            HashSet<GridPosition> expandedPositions = new MapSearcher(gen.size)
                .SetAllowDiagonal(true)
                .SetSearchDistance(0, 14)
                .GetConnectedNeighborsHashSet(poiPositions);
            return expandedPositions;
        }

        /// <summary>
        /// Designates one island per unit of each must-have, within that must-have's own distance
        /// range. When no island can be found, the remaining units of that must-have are dropped
        /// and the next must-have is tried.
        /// </summary>
        protected void DesignateMustHaves(IslandsMap islandsMap, MapGenParams genParams, DesignationsState designations)
        {
            if (genParams.resourceSpawnDefs.mustHaves != null)
            {
                foreach (var mustHave in genParams.resourceSpawnDefs.mustHaves)
                {
                    for (int i = 0; i < mustHave.amount; i++)
                    {
                        bool result = DesignateRandomIslandToResource(islandsMap, mustHave.resourceObj, mustHave.distance,
                            designations);
                        if (!result)
                        {
                            Debug.LogWarning("Not enough fitting islands for musthaves: " + mustHave.resourceObj.Key);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures each wanted resource has enough islands to hold its total under the per-island
        /// cap. For example, 7 units with a cap of 3 need ceil(7 / 3) = 3 islands; if 2 were
        /// already assigned as must-haves, only one more is designated.
        /// </summary>
        protected void DesignateMinimums(IslandsMap islandsMap, MapGenParams genParams, DesignationsState designations)
        {
            foreach (var resourcePair in wantedResourceCounts)
            {
                int resourceAmount = Mathf.CeilToInt(((float) resourcePair.Value) / maxResourcesPerIsland);
                RangeValue distanceRange = genParams.resourceSpawnDefs.GetDistanceRange(resourcePair.Key);

                for (int i = designations.islandCountPerResource.GetOrDefault(resourcePair.Key.Key, 0); i < resourceAmount; i++) // Subtract the preset islands already assigned
                {
                    bool result = DesignateRandomIslandToResource(islandsMap, resourcePair.Key, distanceRange, designations);
                    if (!result)
                    {
                        Debug.LogWarning("Not enough fitting islands for DesignateMinimums: " + resourcePair.Key.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks an undesignated island in the distance range and marks it as a resource island for
        /// this resource. Returns false when GetRandomIsland yields an id of zero or below.
        /// </summary>
        protected bool DesignateRandomIslandToResource(IslandsMap islandsMap, MapSpawnType resource, RangeValue distance, DesignationsState designations)
        {
            int islandChoice = GetRandomIsland(islandsMap, distance, 
                (x) => !designations.designatedIslands[x], resource.Key);

            if (islandChoice <= 0)
            {
                return false;
            }

            designations.islandTypes[islandChoice] = IslandType.Resource;
            designations.islandResourceDesignations[islandChoice] = resource.Key;
            designations.designatedIslands[islandChoice] = true;
            designations.islandCountPerResource[resource.Key] = designations.islandCountPerResource.GetOrDefault(resource.Key, 0) + 1;

            return true;
        }

        /// <summary>
        /// Assigns types to all islands still undesignated. Then each island that drew Resource is
        /// handed to a resource chosen by weighted chance on its remaining need.
        /// </summary>
        protected void DesignateRemainingIslands(IslandsMap islandsMap, MapGenParams genParams, DesignationsState designations)
        {
            // Based off the rest of the map params, shuffle the types of the remaining islands
            var remainingTypeChances = new RandomSelectionWithMemory<IslandType>(genParams.islandTypeChances);
            
            // Prepare list of needed resource counts
            var neededPerResource = wantedResourceCounts.ToDictionary(x => x.Key, x => (float) x.Value); // Map resource key to float (because we'll write to it later)

            // Calculate existing preset counts, and counts per resource
            int totalSetCount = 0;
            // Needs can fall to zero or below here when must-haves and minimums already cover a
            // resource; only positive needs are drawn later.
            foreach (var resourcePair in designations.islandCountPerResource)
            {
                totalSetCount += resourcePair.Value;
                var resValue = TypesManager.GetByKeyWithNull<MapSpawnType>(resourcePair.Key);
                if (neededPerResource.ContainsKey(resValue))
                {
                    neededPerResource[resValue] -= resourcePair.Value;
                }
            }

            // Simulate preset choices
            if (totalSetCount > 0)
            {
                // Records the islands already designated as Resource draws in the selector before
                // any new draws are made.
                remainingTypeChances.SimulateChoices(new Dictionary<IslandType, int>() {{IslandType.Resource, totalSetCount}});
            }

            // Find the remaining islands' ids
            List<int> remainingIslands = new List<int>();
            // Island ids are taken from 2 upward, matching the other loops over islands in this
            // step.
            for (int i = 2; i <= islandsMap.HighestIslandId; i++)
            {
                if (!designations.designatedIslands[i])
                {
                    remainingIslands.Add(i);
                }
            }
            
            // Shuffle the types and assign the rest of the resource islands
            HashSet<int> remainingPotentialResourceIslands = new HashSet<int>();
            while (remainingIslands.Count > 0)
            {
                // Drawing a random index and removing it visits the islands in random order, each
                // exactly once.
                int index = random.RangeInt(0, remainingIslands.Count);
                int islandId = remainingIslands[index];
                remainingIslands.RemoveAt(index);

                var tiles = islandsMap.GetIslandTiles(islandId);
                // Islands without tiles become NA and are flagged, so the spawner treats them as
                // empty.
                if (tiles == null || tiles.IsEmpty())
                {
                    Debug.LogWarning("Island tiles are null: " + islandId);
                    designations.islandTypes[islandId] = IslandType.NA;
                    designations.designatedIslands[islandId] = true;
                    continue;
                }

                IslandType type = remainingTypeChances.GetRandomKey();
                designations.islandTypes[islandId] = type;
                designations.designatedIslands[islandId] = true;

                if (type == IslandType.Resource)
                {
                    remainingPotentialResourceIslands.Add(islandId);
                }
            }

            // Choose islands per resource
            while (remainingPotentialResourceIslands.Count > 0)
            {
                // Weights each resource by its remaining need; for example, needs of 3 and 1 give
                // 75% and 25%. Once no need is positive, the draw returns null.
                MapSpawnType mapSpawnType = Utils.GetRandomByChances(neededPerResource.Where(x => x.Value > 0)
                    .Select(x => x.Key), x => neededPerResource[x]);
                
                // Islands that drew Resource but are not needed by any resource are turned into
                // enemy islands.
                if (mapSpawnType == null)
                {
                    // Set all remaining to enemies
                    foreach (var islandId in remainingPotentialResourceIslands)
                    {
                        designations.islandTypes[islandId] = IslandType.Enemies;
                    }
                    break;
                }

                RangeValue distanceRange = genParams.resourceSpawnDefs.GetDistanceRange(mapSpawnType);
                int chosenIslandId = GetRandomIsland(islandsMap, distanceRange,
                    (x) => remainingPotentialResourceIslands.Contains(x), mapSpawnType.Key);
                // On failure, the search is repeated with a 1 to 99 distance range before the
                // resource is given up.
                if (chosenIslandId <= 0)
                {
                    Debug.LogWarning("Can't find suitable islands within distance limitations for resource: " + mapSpawnType.Key);
                    distanceRange = new RangeValue(1, 99);
                    chosenIslandId = GetRandomIsland(islandsMap, distanceRange,
                        (x) => remainingPotentialResourceIslands.Contains(x), mapSpawnType.Key);
                    if (chosenIslandId <= 0)
                    {
                        Debug.LogWarning("Couldn't find even ignoring distance limitations (this shouldn't happen).");
                        // Zeroing the need removes the resource from later draws. The loop
                        // therefore can't keep choosing it, and it still ends when the other needs
                        // are met or the islands run out.
                        neededPerResource[mapSpawnType] = 0;
                        continue;
                    }
                }

                // Remove the island from the id set
                remainingPotentialResourceIslands.Remove(chosenIslandId);

                // Add one count to the chosen island
                designations.islandResourceDesignations[chosenIslandId] = mapSpawnType.Key;
                designations.islandCountPerResource[mapSpawnType.Key] = designations.islandCountPerResource.GetOrDefault(mapSpawnType.Key, 0) + 1;

                // Update count for that type of resource
                neededPerResource[mapSpawnType] -= 1;
            }
        }

        /// <summary>
        /// Splits each resource's wanted total over its resource islands. Every island gets one
        /// unit first; the remaining units are then handed out one at a time by weighted chance,
        /// until the total is reached or all islands hit the cap.
        /// </summary>
        protected void SetResourceAmounts(IslandsMap islandsMap, MapGenParams genParams, DesignationsState designations)
        {
            // Prepare all positions per resources
            Dictionary<string, List<int>> resourceIslandIdLists = new Dictionary<string, List<int>>();
            for (int i = 2; i <= islandsMap.HighestIslandId; i++)
            {
                if (designations.islandTypes[i] == IslandType.Resource)
                {
                    string resourceId = designations.islandResourceDesignations[i];
                    resourceIslandIdLists.GetOrAddNew(resourceId).Add(i);
                }
            }

            // Assign resources and distribute between island
            foreach (var resourceWithAmount in wantedResourceCounts)
            {
                int resourceAmount = resourceWithAmount.Value;
                MapSpawnType resource = resourceWithAmount.Key;

                // A resource with no designated island is skipped entirely, so none of its units
                // are placed.
                if (!resourceIslandIdLists.ContainsKey(resource))
                {
                    Debug.LogWarning("No matching islands found for resource: " + resource.Key);
                    continue;
                }
                
                // Distribute one to each island as minimum
                foreach (int islandId in resourceIslandIdLists[resource])
                {
                    // The minimum share can exceed the wanted total when a resource has more
                    // islands than units; resourceAmount then goes negative and the loop below is
                    // skipped.
                    designations.islandResourceCounts[islandId] = 1;
                    resourceAmount -= 1;
                }

                // This is the same list stored in the dictionary, so removing full islands below
                // edits it in place.
                List<int> orderedIslands = resourceIslandIdLists[resource];
                // Example weights with a cap of 3: an island at distance 4 holding 1 unit weighs 3
                // + 3 - 1 = 5, one at distance 1 holding 2 weighs 0 + 1 = 1, and a full island
                // weighs 0.
                while (resourceAmount > 0)
                {
                    // Choose island, farther islands with fewer resources will be more probable.
                    int islandId = Utils.GetRandomByChances(orderedIslands, (x) => designations.islandResourceCounts[x] < maxResourcesPerIsland
                        ? (distances[x] - 1) + maxResourcesPerIsland - designations.islandResourceCounts[x] : 0);

                    // An id of 0 from the weighted pick is taken to mean that no island is
                    // eligible.
                    if (islandId == 0)
                    {
                        Debug.LogWarning("Not enough fitting islands for resource: " + resource.Key);
                        break;
                    }

                    designations.islandResourceCounts[islandId]++;
                    resourceAmount--;

                    // Full islands leave the candidate list so they can't be drawn again.
                    if (designations.islandResourceCounts[islandId] >= maxResourcesPerIsland)
                    {
                        orderedIslands.Remove(islandId);
                        if (orderedIslands.Count == 0 && resourceAmount > 0)
                        {
                            Debug.LogWarning("Not enough fitting islands for resource: " + resource.Key);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds the distance range to whole numbers and keeps islands that have tiles and pass
        /// the caller's filter; a null filter accepts all. islandChooser then picks one island for
        /// the resource key, and callers treat a result of zero or below as no match.
        /// </summary>
        protected int GetRandomIsland(IslandsMap islandsMap, RangeValue distance, Func<int, bool> filterOrig, string resourceId)
        {
            int minDist = Mathf.RoundToInt(distance.min);
            int maxDist = Mathf.RoundToInt(distance.max);
            
            Func<int, bool> filter = (x) => (islandsMap.GetIslandTiles(x) != null && !islandsMap.GetIslandTiles(x).IsEmpty()) && (filterOrig == null || filterOrig(x));
            List<int> possibleIslandIds = islandsMap.GetIslandsInDistnace(1, minDist, maxDist, filter);
            return islandChooser.GetRandomIsland(resourceId, possibleIslandIds);
        }
    }
}
