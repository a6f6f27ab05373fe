/*
 * Describes a map biome. BiomeType.LoadFromConfig reads the "biomes" config into map generation,
 * audio, difficulty, enemy spawn, raid timer, resource and trait settings, most of them as
 * RangeDefintions tables keyed by difficulty or level. BiomeSpecificResourceSpawnDefs holds the
 * resource amounts for one level range together with the biome-wide distance ranges. IsUnlocked
 * checks an optional stat modifier to decide whether the biome can be landed on.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    /// <summary>
    /// Holds the resource spawn settings for one range of resource levels: a total amount, plus
    /// per-spawn-type ranges for level and distance.
    /// </summary>
    public class BiomeSpecificResourceSpawnDefs
    {
        public Dictionary<MapSpawnType, RangeValue> amountLevelPerResource;
        public Dictionary<MapSpawnType, RangeValue> distancePerResource;
        public int totalAmount;

        public BiomeSpecificResourceSpawnDefs(ConfigEntity levelsConfig, ConfigEntity distancesConfig)
        {
            totalAmount = levelsConfig.GetValue<int>("total");
            amountLevelPerResource = levelsConfig.ParseDictionarySpecificKey<MapSpawnType, RangeValue>("levels");
            // Distances are optional; without them the dictionary is empty rather than null.
            distancePerResource = distancesConfig == null ? new Dictionary<MapSpawnType, RangeValue>() : distancesConfig.ParseDictionarySpecificKey<MapSpawnType, RangeValue>();
        }
    }
    
    public class BiomeType : TypeBase
    {
        /// <summary>
        /// Name of the MapGen file + extension, which holds the function for generating maps
        /// </summary>
        public string GenName { get; protected set; }
        public Sprite[] Sprites { get; protected set; }
        /// <summary>
        /// Defines how the biome modifer for a resources difficulty modifier (from -1 - 1) relates to it's actual difficulty modifier. I.e can confgure it so -0.2 = 0.1, 0 = 1.0 and 0.2 = 1.4.
        /// </summary>
        public RangeDefintions<Dictionary<MapSpawnType, float>> ResourceDifficultyModifiers { get; protected set; }
        public RangeDefintions<Dictionary<IslandType, float>> IslandTypes { get; protected set; }
        public bool IsValidDestination { get; protected set; }
        public string PostProcessingName { get; protected set; }
        public string AmbianceSound { get; protected set; }
        public string BiomeMusic { get; protected set; }
        public string WeatherEffect { get; protected set; }
        public Dictionary<ItemType, float> RelicChances { get; protected set; }
        public RangeValue DifficultyRange { get; protected set; }
        public RangeValue RaidSpawnerCount { get; protected set; }
        public float EnemySpawnPointsPerSkull { get; protected set; }
        /// <summary>
        /// Key for the chooser is difficulty, dictionary key is set, range value is chance for that set to appear
        /// </summary>
        public RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>> EnemySetsPerDifficulty { get; protected set; }
        public RangeDefintions<RangeValue> EnemyValuePerDifficulty { get; protected set; }
        /// <summary>
        /// Key for the chooser is difficulty, dictionary key is set, range value is chance for that set to appear
        /// </summary>
        public RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>> EnemySetsPerDifficultyRaid { get; protected set; }
        public RangeDefintions<BiomeSpecificResourceSpawnDefs> ResourceSpawnDefsPerLevel { get; protected set; }
        public RangeDefintions<MapTraitChooser> MapTraitChooser { get; protected set; }

        public float CyclesBeforeRaidTimer { get; protected set; }
        public float CyclesBeforeMiniRaidTimer { get; protected set; }
        public float CyclesBeforeThreatTimer { get; protected set; }
        public StatModifierType RequiredModifierToLand { get; protected set; }
        public string LockedMessage { get; protected set; }
        public RangeDefintions<List<MapGenParams.MustHaveResource>> MustHaveResources { get; protected set; }

        protected override string TypeConfigKey => "biomes";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            // mapgen, post-processing and ambiance-sound are read with GetValue, while biome-music
            // and weather-effect use GetValueOrDefault.
            GenName = configEntity.GetValue<string>("mapgen");
            PostProcessingName = configEntity.GetValue<string>("post-processing");
            AmbianceSound = configEntity.GetValue<string>("ambiance-sound");
            BiomeMusic = configEntity.GetValueOrDefault<string>("biome-music");
            WeatherEffect = configEntity.GetValueOrDefault<string>("weather-effect");

            // Null when the biome has no resource-difficulty child, so readers must check it.
            ResourceDifficultyModifiers = configEntity.HasChild("resource-difficulty")
                ? new RangeDefintions<Dictionary<MapSpawnType, float>>(configEntity.GetValue<ConfigEntity>("resource-difficulty"))
                : null;
            IslandTypes = new RangeDefintions<Dictionary<IslandType, float>>(configEntity.GetValue<ConfigEntity>("island-types"));
            IsValidDestination = configEntity.GetValueOrDefault("is-valid-dest", true);

            // ParseSet yields a set, so duplicate sprite names are loaded only once.
            Sprites = configEntity.ParseSet("sprites").Select(x => Utils.GetSprite("Sprites/Biomes", x)).ToArray();
            
            CyclesBeforeRaidTimer = configEntity.GetValueOrDefault<float>("cycles-before-raid-timer");
            CyclesBeforeMiniRaidTimer = configEntity.GetValueOrDefault<float>("cycles-before-mini-raid-timer");
            CyclesBeforeThreatTimer = configEntity.GetValueOrDefault<float>("cycles-before-threat-timer");

            // With no requires-modifier this stays null, which IsUnlocked treats as unlocked.
            RequiredModifierToLand = configEntity.GetValueOrDefault("requires-modifier", (StatModifierType) null);
            // The locked text is looked up under biomes.<Key>.locked-text, even for biomes that
            // need no modifier.
            LockedMessage = TextUtils.GetText("biomes." + Key + ".locked-text");

            // Starts as an empty dictionary in this method.
            RelicChances = new Dictionary<ItemType, float>();
            // Defaults to the range 0 to float.MaxValue.
            DifficultyRange = configEntity.GetValueOrDefault("difficulty-range", new RangeValue(0, float.MaxValue));
            RaidSpawnerCount = configEntity.GetValue<RangeValue>("raid-spawner-count");
            EnemySpawnPointsPerSkull = configEntity.GetValue<float>("map-spawns.points-per-skull");
            // Enemy sets and their values are read per difficulty from map-spawns, and raid
            // enemies from a separate raid-enemies table.
            EnemySetsPerDifficulty = new RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>>(configEntity.GetValue<ConfigEntity>("map-spawns.sets"));
            EnemyValuePerDifficulty = new RangeDefintions<RangeValue>(configEntity.GetChild("map-spawns.values"));
            EnemySetsPerDifficultyRaid = new RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>>(configEntity.GetValue<ConfigEntity>("raid-enemies"));
            MapTraitChooser = new RangeDefintions<MapTraitChooser>(configEntity.GetValue<ConfigEntity>("map-traits"));
            // The factory receives each level range's entry as a ConfigEntity and pairs it with
            // the single res-distances child, or null, so every level range shares the same
            // distance settings.
            ResourceSpawnDefsPerLevel = new RangeDefintions<BiomeSpecificResourceSpawnDefs>(configEntity.GetValue<ConfigEntity>("res-levels"), (obj, key) =>
                new BiomeSpecificResourceSpawnDefs(obj as ConfigEntity, configEntity.GetValueOrDefault("res-distances", (ConfigEntity) null)));

            // Reset first, so a biome without must-have-resources keeps null.
            MustHaveResources = null;
            if (Config.HasChild("must-have-resources"))
            {
                // Each range entry must be a ConfigEntity; otherwise the error is logged and that
                // range maps to null instead of a list.
                MustHaveResources = new RangeDefintions<List<MapGenParams.MustHaveResource>>(Config.GetChild("must-have-resources"), (val, key) =>
                {
                    var list = new List<MapGenParams.MustHaveResource>();
                    var entity = val as ConfigEntity;
                    if (entity == null)
                    {
                        Utils.LogException("Must have resources expected ConfigEntity but got " + val.GetType().FullName + " in path " + Config.ConfigPath);
                        return null;
                    }
                    // Children are keyed by MapSpawnType key. Each int dictionary entry adds one
                    // MustHaveResource with that type, the entry value and a RangeValue built from
                    // the entry key.
                    foreach (var sub in entity.GetChildEntities())
                    {
                        foreach (var dictEntry in sub.ParseDictionary<int>())
                        {
                            list.Add(new MapGenParams.MustHaveResource(TypesManager.GetByKeyWithNull<MapSpawnType>(sub.Key), dictEntry.Value, new RangeValue(dictEntry.Key)));
                        }
                    }
                    return list;
                });
            }
        }
        
        /// <summary>
        /// Returns the live dictionary, so a caller's changes are seen by every later reader.
        /// </summary>
        public Dictionary<ItemType, float> GetRelicChances()
        {
            return RelicChances;
        }

        public bool IsUnlocked()
        {
            // The required modifier is applied to a base of 0, and the biome is unlocked only if
            // the result is positive; a modifier adding 1 yields 1 and unlocks it.
            return RequiredModifierToLand == null || StatModifiersManager.Instance.ApplyModifiers(0, null, RequiredModifierToLand) > 0;
        }
    }
}
