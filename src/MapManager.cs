/*
 * Holds the city map built from saved state, creates or removes the single displayed map view, and
 * raises world difficulty over time. The constructor restores the city map and reads difficulty
 * ranges and multipliers from GameConfig. Simulate advances both maps and adds difficulty-scaled
 * time to state.timeInDifficulty. When that reaches the time budget for the current level, the
 * level goes up and the timer resets. The city map's BeforeSavingGame runs through the pubsub
 * onBeforeSavingGame subscription.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapManager
    {
        MapManagerState state;
        MapInstance.SystemReferences systemReferences;

        MapInstance displayedMap;
        MapInstance cityMap;

        PubsubManager pubsub;
        Camera[] visionCameras;

        RangeDefintions<float> cyclesPerDifficulty;
        RangeDefintions<int> popDifficultyLevels;
        RangeDefintions<int> infraDifficultyLevels;

        float perLevelDifficultyRateMultiplier;
        float maxUpDiffRateMul;

        public MapInstance DisplayedMap
        {
            get { return displayedMap; }
        }

        public MapScript DisplayedMapScript
        {
            get { return MapScript.DisplayedMapInstance; }
        }

        public MapInstance CityMap
        {
            get { return cityMap; }
        }

        public int MapNumber
        {
            get { return state.mapNumber; }
        }

        public int WorldDifficulty
        {
            get { return state.worldDifficulty; }
        }

        public MapManager(MapManagerState state, MapInstance.SystemReferences systemReferences, Camera[] visionCameras)
        {
            this.state = state;
            this.systemReferences = systemReferences;
            this.visionCameras = visionCameras;
            pubsub = systemReferences.pubsub;
            pubsub.onBeforeSavingGame += BeforeSavingGame;

            // Generation parameters are null because this rebuilds from saved state. cityMap stays
            // null when no city map was saved.
            CacheCityMap(null);
            displayedMap = null;

            cyclesPerDifficulty = new RangeDefintions<float>(GameConfig.Config.GetChild("difficulty.world-difficulty.base-cycles", false));
            popDifficultyLevels = new RangeDefintions<int>(GameConfig.Config.GetChild("difficulty.world-difficulty.base-pop", false));
            infraDifficultyLevels = new RangeDefintions<int>(GameConfig.Config.GetChild("difficulty.world-difficulty.base-infra", false));
            perLevelDifficultyRateMultiplier = GameConfig.Config.GetValue<float>("difficulty.world-difficulty.per-level-delta");
            maxUpDiffRateMul = GameConfig.Config.GetValue<float>("difficulty.world-difficulty.max-up-delta");
        }

        public MapInstance CreateCityMap(GridPosition size, int[,] terrainIds, MapGenParams genParams)
        {
            state.cityMap = new MapState(size, terrainIds);
            CacheCityMap(genParams);
            return cityMap;
        }

        /// <summary>
        /// Only builds a view when none exists, so a second non-null map is ignored until null has
        /// been passed, which destroys the current view.
        /// </summary>
        public void DisplayMap(MapInstance map)
        {
            if (MapScript.DisplayedMapInstance == null && map != null)
            {
                var displayedMap = MapScript.CreateMap();
                MapScript.DisplayedMapInstance = displayedMap;

                this.displayedMap = map;
                displayedMap.Initialize(map, systemReferences.systemsManager);

                foreach (var camera in visionCameras)
                {
                    // The corner vector is built with the camera's own y, then half of the corner
                    // built with 0 is subtracted. The camera lands at half the top-right corner
                    // while keeping the value passed as y; for example, a corner of (40, 20) in
                    // the map's axes ends at (20, 10).
                    camera.transform.position = map.Size.ToWorldTopRight().ToVector3(camera.transform.position.y);
                    camera.transform.position -= map.Size.ToWorldTopRight().ToVector3(0) / 2f;
                    camera.orthographicSize = camera.transform.position.z;
                }

                pubsub.DispatchDisplayMapChanged(map);
            }

            if (map == null && MapScript.DisplayedMapInstance != null)
            {
                UnityEngine.Object.Destroy(MapScript.DisplayedMapInstance.gameObject);
                MapScript.DisplayedMapInstance = null;
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            cityMap.Simulate(deltaTime, unscaledTime);
            MapScript.DisplayedMapInstance?.Simulate(deltaTime, unscaledTime);

            if (SystemsManager.Instance.GameState.increasingDifficulty)
            {
                // Inverted so that a modifier doubling difficulty time halves the rate:
                // ApplyModifiers returning 2 gives timeMul 0.5.
                var timeMul = 1f / StatModifiersManager.Instance.ApplyModifiers(1f, null, "global-difficulty-time", null);
                var rateMul = StatModifiersManager.Instance.ApplyModifiers(1f, null, "df-global-rate", null);

                var popMul = GetModifierFromLevelAndProgress(SystemsManager.Instance.CitySizeManager.GetCurrentPopulation(), popDifficultyLevels, state.worldDifficulty, perLevelDifficultyRateMultiplier) / 2f;
                var infraMul = GetModifierFromLevelAndProgress(PlayerCharacter.Instance.SkillsManager.Level, infraDifficultyLevels, state.worldDifficulty, perLevelDifficultyRateMultiplier) / 2f;
                // Worked example: popMul 0.2 and infraMul 0.1 give 1.3, clamped to at most
                // maxUpDiffRateMul. With rateMul 1 and timeMul 1, a deltaTime of 0.1 adds 0.13 to
                // timeInDifficulty.
                var totalMul = Mathf.Clamp(1f + popMul + infraMul, 0f, maxUpDiffRateMul) * rateMul * timeMul;

                var finalDeltaTime = deltaTime * totalMul;

                if (SystemsManager.Instance.PauseThreatAndRaidTime || DebugSettings.Instance.pauseThreatTime)
                    finalDeltaTime = 0f;

                state.timeInDifficulty += finalDeltaTime;

                // The budget is the configured cycle count for the current level times the cycle
                // length. Reaching it raises the level, and SetWorldDifficulty zeroes the timer,
                // which drops any overshoot.
                var timePerCycle = cyclesPerDifficulty.GetValue(state.worldDifficulty) * GameConfig.CycleTimeInSeconds;
                if (state.timeInDifficulty >= timePerCycle)
                {
                    SetWorldDifficulty(state.worldDifficulty + 1);
                }
            }
        }

        public void IncreaseMapNumber()
        {
            state.mapNumber++;
        }

        /// <summary>
        /// Passing resetTimer as false keeps the accumulated time, so the new level starts with
        /// that time already counted.
        /// </summary>
        public void SetWorldDifficulty(int difficulty, bool resetTimer = true)
        {
            Debug.Log("World difficulty set to: " + difficulty);
            state.worldDifficulty = difficulty;
            if (resetTimer)
                state.timeInDifficulty = 0;
        }

        /// <summary>
        /// Computes perLevelMul raised to (inbetween minus currentDifficulty), minus 1, where
        /// inbetween is GetInbetweenFloat's result for val. Example: perLevelMul 1.5, inbetween 3
        /// and difficulty 2 give 0.5. Equal values give 0, and a lower inbetween gives a negative
        /// value that shrinks the rate.
        /// </summary>
        float GetModifierFromLevelAndProgress(float val, RangeDefintions<int> levels, int currentDifficulty, float perLevelMul)
        {
            var inbetween = levels.GetInbetweenFloat(val);
            return Mathf.Pow(perLevelMul, inbetween) / Mathf.Pow(perLevelMul, currentDifficulty) - 1;
        }
        
        protected void CacheCityMap(MapGenParams genParams)
        {
            if (state.cityMap != null)
            {
                cityMap = MapInstance.CreateMapInstance(state.cityMap, genParams, systemReferences, SystemsManager.Instance.PubsubManager.DispatchCityMapSet);
            }
        }

        /// <summary>
        /// Needs cityMap to be non-null, since this runs on every save once the constructor has
        /// subscribed it.
        /// </summary>
        protected void BeforeSavingGame()
        {
            cityMap.BeforeSavingGame();
        }
    }

}
