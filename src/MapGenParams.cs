/*
 * Holds the settings for generating one map: difficulty, biome, island type chances, resource
 * spawn rules and rolled resource levels, relics and map traits. It also converts these settings
 * to and from two serializable snapshots. The int-based GenerateParams rolls a fresh set from the
 * biome's per-difficulty data and the game config. Both snapshot overloads call it first and then
 * replace the rolled resource levels and traits with the saved ones. CreationState stores numeric
 * ids, CreationStateAbsolute stores string keys, and both store traits by string key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class MapGenParams : IIdentifiable
    {
        public const int FirstMapNum = 0;
        
        
        public Dictionary<IslandType, float> islandTypeChances; 
        public ResourceSpawnDefs resourceSpawnDefs;
        public ResourceSpawnInstance resourceSpawnInstance;
        public int mapDifficulty; 
        public int mapNum;
        public BiomeType biome;
        public List<ItemType> relics;
        public int lastGivenRelic;
        public HashSet<MapTraitType> mapTraits;

        /// <summary>
        /// Set to a new GUID in the constructor and stored by neither snapshot, so an instance
        /// rebuilt from a snapshot gets a different key.
        /// </summary>
        public string Key { get; protected set; } //uuid

        public static MapGenParams GenerateParams(CreationStateAbsolute creationState)
        {
            // The full random roll still runs here, so randomness is consumed on restore. The
            // saved resource levels and traits then overwrite the rolled ones, while
            // extraResources keeps what the roll produced because this snapshot has no field for
            // it.
            var item = GenerateParams(creationState.mapNum, creationState.mapDifficulty, TypesManager.GetByKeyWithNull<BiomeType>(creationState.biomeId));
            // Relics come back empty; the saved relicIds are not read.
            item.relics = new List<ItemType>();
            item.resourceSpawnInstance.resourceLevels = creationState.resourceAmounts.ToDictionary(x => TypesManager.GetByKeyWithNull<MapSpawnType>(x.Key), x => x.Value);
            item.mapTraits = creationState.mapTraits == null ? new HashSet<MapTraitType>() : new HashSet<MapTraitType>(creationState.mapTraits.Select(x => TypesManager.GetByKeyWithNull<MapTraitType>(x)));
            // The ruin type is merged into the trait set; a null or empty id adds nothing.
            if (!string.IsNullOrEmpty(creationState.ruinTypeId))
            {
                item.mapTraits.Add(TypesManager.GetByKeyWithNull<MapTraitType>(creationState.ruinTypeId));
            }
            return item;
        }
        
        public static MapGenParams GenerateParams(CreationState creationState)
        {
            var item = GenerateParams(creationState.mapNum, creationState.mapDifficulty, TypesManager.GetByIdWithNull<BiomeType>(creationState.biomeId));
            item.relics = new List<ItemType>();
            item.resourceSpawnInstance.resourceLevels = creationState.resourceAmounts.ToDictionary(x => TypesManager.GetByIdWithNull<MapSpawnType>(x.Key), x => x.Value);
            // A null saved map gives an empty dictionary, which replaces any extra resource rolled
            // by the base overload.
            item.resourceSpawnInstance.extraResources = creationState.extraResourcesAbsolute == null ? new Dictionary<MapSpawnType, int>() : creationState.extraResourcesAbsolute.ToDictionary(x => TypesManager.GetByIdWithNull<MapSpawnType>(x.Key), x => x.Value);
            // Traits are kept by string key even in this id-based snapshot, so they are resolved
            // by key, not by id.
            item.mapTraits = creationState.mapTraits == null ? new HashSet<MapTraitType>() : new HashSet<MapTraitType>(creationState.mapTraits.Select(x => TypesManager.GetByKeyWithNull<MapTraitType>(x)));
            // Only a positive ruin id adds a trait; zero or a negative id means none.
            if (creationState.ruinTypeId > 0)
            {
                item.mapTraits.Add(TypesManager.GetByIdWithNull<MapTraitType>(creationState.ruinTypeId));
            }

            return item;
        }

        public static MapGenParams GenerateParams(int mapNum, int landingDifficulty, BiomeType biome)
        {
            // The HashSet drops duplicates, which can arise when several chooser categories return
            // the same trait.
            var allTraits = new HashSet<MapTraitType>(biome.MapTraitChooser.GetValue(landingDifficulty).GenerateChoices(landingDifficulty));
            var maxTraits = GameConfig.Config.GetValue<int>("config.max-map-traits");
            // Example: 5 distinct traits with max-map-traits 3 gives 2 to cancel; with 2 or fewer
            // traits the count is zero or negative and nothing is removed.
            var cancelTraits = allTraits.Count - maxTraits;
            // The loop runs over a reversed array copy so that removing from the set inside it is
            // allowed. Traits are dropped from the end of the set's enumeration order.
            foreach (var trait in allTraits.Reverse().ToArray())
            {
                if (cancelTraits <= 0)
                {
                    break;
                }
                
                allTraits.Remove(trait);
                cancelTraits--;
            }
            
            
            var ret = new MapGenParams()
            {
                mapNum = mapNum,
                mapDifficulty = landingDifficulty,
                islandTypeChances = biome.IslandTypes.GetValue(landingDifficulty),
                biome = biome,
                resourceSpawnDefs = new ResourceSpawnDefs()
                {
                    resourceDifficultyModifiers = biome.ResourceDifficultyModifiers?.GetValue(landingDifficulty) ?? new Dictionary<MapSpawnType, float>(),
                    _resourceDistances = biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).distancePerResource,
                    mustHaves = biome.MustHaveResources?.GetValue(landingDifficulty)
                }, 
                resourceSpawnInstance = new ResourceSpawnInstance()
                {
                    resourceLevels = GenerateRandomResourceAmounts(biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).amountLevelPerResource, biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).totalAmount),
                    extraResources = new Dictionary<MapSpawnType, int>()
                }, 
                relics = new List<ItemType>(),
                mapTraits = allTraits
            };

            // Extra resource nodes are only considered for maps numbered above 0, and only when
            // the config defines a chance table for them.
            if (ret.mapNum > 0 && GameConfig.Config.HasChild("config.extra-resource-nodes"))
            {
                // The table maps an extra node count to its chance; drawing 0 skips the bonus.
                var extraAmount = Utils.GetRandomByChances<int>(GameConfig.Config.GetChild("config").ParseDictionarySpecificKey<int, float>("extra-resource-nodes"));
                if (extraAmount > 0)
                {
                    var possibleRes = new List<MapSpawnType>();
                    foreach (var resType in TypesManager.Instance.GetAllEntities<MapSpawnType>())
                    {
                        // Candidates are spawn types that did not get a regular level, that have
                        // an extra-spawn range, and whose range contains this difficulty.
                        if (!ret.resourceSpawnInstance.resourceLevels.ContainsKey(resType) && resType.ExtraSpawnLevelRange != null &&
                            resType.ExtraSpawnLevelRange.IsInRange(ret.mapDifficulty))
                        {
                            possibleRes.Add(resType);
                        }
                    }
                    
                    var resource = possibleRes.GetRandomElement();
                    // Guards the case where no candidate was chosen.
                    if (resource != null)
                    {
                        // Adds to any existing count rather than overwriting it.
                        ret.resourceSpawnInstance.extraResources[resource] = ret.resourceSpawnInstance.extraResources.GetOrDefault(resource, 0) + extraAmount;
                    }
                }
            }
            
            return ret;
        }

        protected MapGenParams()
        {
            Key = Guid.NewGuid().ToString();
        }
        
        
        /// <summary>
        /// First gives each resource its rounded minimum and subtracts that from the total. Then it
        /// draws the remaining levels from a pool that holds one entry per level between min and
        /// max. Example: A {1,3}, B {0,2}, total 3 gives A=1 and rem=2, with pool [A,A,B,B];
        /// drawing A and B gives A=2 and B=1. A resource with min 0 that is never drawn is left out
        /// of the result.
        /// </summary>
        protected static Dictionary<MapSpawnType, int> GenerateRandomResourceAmounts(Dictionary<MapSpawnType, RangeValue> ranges, int total)
        {
            var retVal = new Dictionary<MapSpawnType, int>();
            int rem = total;
            var amountLevels = new List<MapSpawnType>();
            foreach (var kvp in ranges)
            {
                // Bounds are rounded, so a range of 0.4 to 2.6 becomes 0 to 3.
                var min = UnityEngine.Mathf.RoundToInt(kvp.Value.min);
                var max = UnityEngine.Mathf.RoundToInt(kvp.Value.max);
                if (min > 0)
                {
                    retVal[kvp.Key] = min;
                    rem -= min;
                }
                for (int i = min; i < max; i++)
                {
                    amountLevels.Add(kvp.Key);
                }
            }

            // Each drawn pool entry raises that resource's level by one; rem sets how many entries
            // are drawn.
            foreach (var key in Utils.GetMultiNonRecurringRandom(amountLevels, rem))
            {
                retVal[key] = retVal.GetOrDefault(key, 0) + 1;
            }
            
            return retVal;
        }
        
        [Serializable]
        public class CreationStateAbsolute
        {
            public int mapNum;
            public int mapDifficulty;
            public string biomeId;
            public List<string> relicIds; 
            public Dictionary<string, int> resourceAmounts;
            public HashSet<string> mapTraits;
            public string ruinTypeId;

            /// <summary>
            /// Saves resourceLevels but not extraResources, and saves relic keys that the matching
            /// GenerateParams overload ignores.
            /// </summary>
            public CreationStateAbsolute(MapGenParams genParams)
            {
                this.mapNum = genParams.mapNum;
                this.mapDifficulty = genParams.mapDifficulty;
                this.biomeId = genParams.biome.Key;
                this.relicIds = genParams.relics.Select(x => x.Key).ToList();
                this.resourceAmounts = genParams.resourceSpawnInstance.resourceLevels.ToDictionary(x => x.Key.Key, x => x.Value);
                this.mapTraits = genParams.mapTraits.Select(x => x.Key).ToHashSet();
            }
        }

        [Serializable]
        public class CreationState
        {
            public int mapNum;
            public int mapDifficulty;
            public int biomeId;
            public List<int> relicIds;
            public Dictionary<int, int> resourceAmounts;
            public Dictionary<int, int> extraResourcesAbsolute;
            public HashSet<string> mapTraits;
            public int ruinTypeId;

            public CreationState(MapGenParams genParams)
            {
                this.mapNum = genParams.mapNum;
                this.mapDifficulty = genParams.mapDifficulty;
                this.biomeId = genParams.biome.Id;
                this.relicIds = genParams.relics.Select(x => x.Id).ToList();
                this.resourceAmounts = genParams.resourceSpawnInstance.resourceLevels.ToDictionary(x => x.Key.Id, x => x.Value);
                this.extraResourcesAbsolute = genParams.resourceSpawnInstance.extraResources.ToDictionary(x => x.Key.Id, x => x.Value);
                // Traits are saved by string key, matching how GenerateParams(CreationState) reads
                // them back.
                this.mapTraits = genParams.mapTraits.Select(x => x.Key).ToHashSet();
            }
        }
        
        public class MustHaveResource
        {
            public RangeValue distance;
            public int amount;
            public MapSpawnType resourceObj;

            public MustHaveResource(MapSpawnType resourceObj, int amount, RangeValue distance) { this.resourceObj = resourceObj; this.amount = amount; this.distance = distance; }

            public override string ToString() { return string.Format("{0} / distance {1} = {2}", resourceObj.Key, distance, amount); }
        }
        
        public class ResourceSpawnDefs
        {
            /// <summary>
            /// A resource with no configured distance range gets this range of 0 to 99.
            /// </summary>
            public static RangeValue defaultDistance = new RangeValue(0, 99);
            public Dictionary<MapSpawnType, float> resourceDifficultyModifiers;
            public Dictionary<MapSpawnType, RangeValue> _resourceDistances;
            public List<MustHaveResource> mustHaves;

            public RangeValue GetDistanceRange(MapSpawnType res)
            {
                return _resourceDistances.GetOrDefault(res, defaultDistance);
            }
        }

        public class ResourceSpawnInstance
        {
            public Dictionary<MapSpawnType, int> resourceLevels;
            public Dictionary<MapSpawnType, int> extraResources;
        }
    }
}
