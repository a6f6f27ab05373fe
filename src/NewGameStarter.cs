/*
 * Sets up a brand-new game: it picks a launch seed, builds the start config and a GameState from
 * the new-game window data or from defaults, and creates the global systems. It then lets
 * SystemsManager.InitializeSystems run a callback that generates the first map and stocks the
 * command center's storage. After that it grants free buildings, shows the city map and centres
 * the camera on the command center. GenerateMap builds the first map from a single generation step
 * and can restore serialized generator state held in genSerializeData.
 */
using Infrastructure;
using RalsaNo.State;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class NewGameStarter
    {
        /// <summary>
        /// Start settings read from one config child; difficulty falls back to 1 when absent, while
        /// biome is read with GetValue and has no default.
        /// </summary>
        public class GameStartConfig
        {
            public string savedMap;
            public string biome;
            public int startingDifficulty;
            public Dictionary<string, int> startingItems;
            public Dictionary<string, int> freeBuildings;

            public GameStartConfig(ConfigEntity config)
            {
                savedMap = config.GetValueOrDefault<string>("loadmap");
                biome = config.GetValue<string>("biome");
                startingDifficulty = config.GetValueOrDefault<int>("difficulty", 1);
                startingItems = config.ParseDictionary<int>("inventory");
                freeBuildings = config.ParseDictionary<int>("freebuildings");
            }
        }

        /// <summary>
        /// When set, GenerateMap restores map params, islands and designation data from this
        /// instead of generating fresh params.
        /// </summary>
        public MapGenSerializeData genSerializeData;
        /// <summary>
        /// Guards the trait-modifier step in GenerateMap so it happens at most once per instance of
        /// this class.
        /// </summary>
        protected bool traitsSet;

        public void StartNewGame(SystemsManager systemsManager, bool disableIronmanDefault = false)
        {
            // The seed falls back in order: the config value, then the debug setting, then a
            // random one, with zero meaning unset at each step; for example, config 0 and debug 42
            // gives 42.
            int seed = GameConfig.Config.GetValueOrDefault("config.seed", 0);
            if (seed == 0)
                seed = DebugSettings.Instance.seed;
            if (seed == 0)
                seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            systemsManager.currentLaunchSeed = seed;
            Utils.SetRandomSeed(systemsManager.currentLaunchSeed);
            UnityEngine.Debug.Log("Seed:" + seed);

            // Null when no new-game window data exists; every field read from it below then takes
            // a default instead.
            var gameSetupData = NewGameWindowScript.CurrentNewGameData;

            var gameModes = gameSetupData?.gameModes;
            if (gameModes == null)
                gameModes = new string[0];

            GameConfig.SetGameModes(gameModes);

            // Reads config.gamestart unless the systems manager names another start config.
            var gameStartConfig = new GameStartConfig(GameConfig.Config.GetChild("config." + 
                (string.IsNullOrEmpty(systemsManager.startConfig) ? "gamestart" : systemsManager.startConfig), false));

            // Disabled tutorials are also marked finished in the state below.
            var tutorialsDisabled = gameSetupData == null ? DebugSettings.Instance.disableTutorial : !gameSetupData.tutorial;

            var gameState = new GameState()
            {
                gameModes = gameModes,
                tutorialsDisabled = tutorialsDisabled,
                tutorialFinished = tutorialsDisabled,
                increasingDifficulty = gameSetupData == null || gameSetupData.difficultyOverTime,
                cityName = gameSetupData == null ? TextUtils.GetRandomNameFromPool("city-names") : gameSetupData.cityName,
                difficultyManagerState = gameSetupData?.difficulty ?? DifficultyManager.CreateDefaultState(false),
                tribeKey = gameSetupData == null ? "scavengers" : gameSetupData.tribeKey
            };

            UnityEngine.Debug.Log("Relaxed mode: " + !gameState.increasingDifficulty);

            // Writes into the difficulty state just placed on gameState, overriding whatever
            // ironman value it held.
            if (disableIronmanDefault)
                gameState.difficultyManagerState.difficultySettings["ironman"] = "normal";

            gameState.seed = seed;
            GlobalSystemsManager.CreateNew(gameState);

            var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            // Assigned inside the InitializeSystems callback; if no command center is found it
            // stays null and the camera falls back to the origin.
            MapObject commandCenterInstance = null;

            // Reset save build stats
            SaveGameSystem.ResetLastBuildNumber();

            systemsManager.InitializeSystems(gameState, () =>
            {
                var map = GenerateMap(gameStartConfig, systemsManager);
                map.SetSeed(seed);

                commandCenterInstance = map.ObjectsManager.GetObjectsOfType(commandCenterType).FirstOrDefault();
                // Starting items go into the first storage component of the first command center;
                // with no center or no storage, the null-conditional calls skip them.
                var storage = commandCenterInstance?.GetComponentsOfType<MapObjectComponentStorage>().FirstOrDefault();

                var startingItems = GameUtils.ParseInventory(gameStartConfig.startingItems);
                storage?.AddItems(startingItems);

                if (map.GenParams != null)
                    AnalyticsManager.LogMapStarted(map.GenParams);
            });

            if (DebugSettings.Instance.debugStart)
            {
                systemsManager.debugTools.GiveAllItems();
                systemsManager.debugTools.DebugEquipment();
            }

            // Free buildings are granted after systems initialization, keyed by construction type,
            // with the config value as the count.
            foreach (var item in gameStartConfig.freeBuildings)
            {
                systemsManager.GlobalStorageSystem.AddFreeBuilding(
                    TypesManager.GetByKeyWithNull<ConstructionType>(item.Key),
                    item.Value);
            }

            systemsManager.MapManager.DisplayMap(systemsManager.MapManager.CityMap);
            systemsManager.CameraScript.PositionCamera(commandCenterInstance?.CenterPosition ??
                new WorldPosition(0f, 0f), false);

            UnityEngine.Resources.UnloadUnusedAssets();
        }

        protected MapInstance GenerateMap(GameStartConfig gameStartConfig, SystemsManager systemsManager)
        {
            var mapGenSteps = new List<Type>();
            // Default generator
            mapGenSteps.Add(typeof(MapGenTerrainsFromIds));
            // A saved map named in config is loaded only if the static SystemsManager.createData
            // is not already set.
            if (SystemsManager.createData == null && !string.IsNullOrEmpty(gameStartConfig.savedMap))
            {
                SystemsManager.createData = MapCreationData.LoadFromFile(gameStartConfig.savedMap);
                UnityEngine.Debug.LogFormat("Loading saved map: {0}", gameStartConfig.savedMap);
            }

            // Map size starts from 0 and applies only the global df-map-size modifiers; with an
            // additive stat and global modifiers 40 and 24 the size is 64, while a multiplicative
            // or exponential stat leaves it at 0.
            var mapSize = UnityEngine.Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0f, null,
                "df-map-size"));
            var biome = TypesManager.GetByKeyWithNull<BiomeType>(gameStartConfig.biome);

            var genParams = MapGenParams.GenerateParams(0, gameStartConfig.startingDifficulty, biome);
            // Restored params replace the fresh ones, with the map number reset to 0 to match the
            // fresh call above.
            if (genSerializeData != null)
            {
                genParams = MapGenParams.GenerateParams(genSerializeData.genParamsState);
                genParams.mapNum = 0;
            }

            // Only global trait modifiers are set (handleNonGlobal is false), on no entity.
            if (!traitsSet)
            {
                traitsSet = true;
                foreach (var item in genParams.mapTraits)
                {
                    if (item.Modifiers != null)
                        ModifiersManager.Instance.SetModifiers(null, item.Modifiers, true, false);
                }
            }

            // The generator config is chosen by the biome's generator name under mapgen.
            var mapGen = new TileBasedMapGenerator(GameConfig.Config.GetChild("mapgen." + genParams.biome.GenName, false),
                mapSize, mapGenSteps, TypesManager.Instance);

            if (genSerializeData != null)
            {
                mapGen.SetData("~saved-islands-data~", genSerializeData.islandsState);
                mapGen.SetData("~saved-designation-data~", genSerializeData.designationState);
            }

            UnityEngine.Debug.LogFormat("GenParams biome: " + genParams.biome.Key);

            mapGen.SetData("dist-config", genParams);
            // The generated MapInstance is taken from the result's mapData dictionary under
            // ~~mapresult~~; a different mapData shape or a missing key throws here.
            var map = (MapInstance)((Dictionary<string, object>)mapGen.GenerateMap(0).mapData)["~~mapresult~~"];
            map.ResetExpeditionOptions(genParams);
            // Marks the map's trait modifiers as applied, matching the SetModifiers step done on
            // the first GenerateMap call.
            map.traitModifiersApplied = true;

            return map;
        }
    }
}
