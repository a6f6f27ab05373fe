/*
 * Decides which enemies guard a generated map. GetSpawnDifficulty derives a fractional difficulty
 * from the map's difficulty, the island spawn type, the distance and stat modifiers. That value
 * selects both the biome's weighted enemy set options and its point range. GetRandomUnitDict rolls
 * a set and a budget from them and hands both to EnemySpawnUtils. The only state kept is the
 * distance table, loaded once in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapEnemyChooser
    {
        public class Params
        {
            public MapGenParams mapGenParams;
            /// <summary>
            /// This may be null; every read uses ?. so a missing spawn type adds no difficulty and
            /// does not skip the distance bonus.
            /// </summary>
            public MapSpawnType islandSpawn;
            public int distance;
            public RangeValue variation;

            public Params(MapGenParams mapGenParams, MapSpawnType islandSpawn, int distance, RangeValue variation)
            {
                this.mapGenParams = mapGenParams;
                this.islandSpawn = islandSpawn;
                this.distance = distance;
                this.variation = variation;
            }

            public string GetDebugStr()
            {
                return "Distance: " + distance +
                    ", SpawnType: " + islandSpawn?.Key;
            }
        }

        private RangeDefintions<float> extraForDistance;
        private bool debugLog = false;

        public MapEnemyChooser()
        {
            extraForDistance = new RangeDefintions<float>(GameConfig.Config.GetValue<ConfigEntity>("difficulty.landing-difficulty.island-enemies.distance-difficulties"));
        }

        public RangeValue GetEnemiesValueNoVariation(Params p)
        {
            return p.mapGenParams.biome.EnemyValuePerDifficulty.GetInbetweenRange(GetSpawnDifficulty(p));
        }

        public float GetSpawnDifficulty(Params p)
        {
            float difficultyToIndexRatio = p.mapGenParams.biome.EnemySpawnPointsPerSkull;
            // This equals ratio × (mapDifficulty − 1), floored at 0: ratio 2 and mapDifficulty 3
            // give 4, and mapDifficulty 0 gives 0.
            float baseDifficulty = Mathf.Max(0f, p.mapGenParams.mapDifficulty * difficultyToIndexRatio - difficultyToIndexRatio);
            float finalDifficulty = baseDifficulty + (p.islandSpawn?.ExtraMapEnemyDifficulty ?? 0) + GetExtraDifficultyFromDistance(p);

            if (debugLog)
            {
                Debug.LogFormat("Spawn difficulty params:\n{0}\nDifficulty Step before modifiers: {1}\nbaseVal: {2}", p.GetDebugStr(), finalDifficulty, baseDifficulty);
            }

            if (p.mapGenParams.mapNum == 0) // Lower difficulty for spawning on 1st map
            {
                // The decrement is applied after the floor above, so the first map can go below
                // zero.
                finalDifficulty--;
            }

            // Both modifier passes are skipped when no StatModifiersManager exists; when one does,
            // df-map-spawn runs before map-enemy-difficulty.
            if (StatModifiersManager.Instance != null)
            {
                finalDifficulty = StatModifiersManager.Instance.ApplyModifiers(finalDifficulty, null, "df-map-spawn", null);
                finalDifficulty = StatModifiersManager.Instance.ApplyModifiers(finalDifficulty, null, "map-enemy-difficulty", null);
            }

            if (debugLog)
            {
                Debug.LogFormat("Final Difficulty Step: {0}\nmapNum: {1}\ndifficulty modifier: {2}",
                    finalDifficulty,
                    p.mapGenParams.mapNum,
                    StatModifiersManager.Instance.ApplyModifiers(0f, null, "df-map-spawn", null));
            }

            return finalDifficulty;
        }

        public EnemyTypeSetDef GetRandomEnemySetDef(Params p)
        {
            // Each set's chance range is rolled once to get a weight, and then one set is picked
            // by those weights.
            return Utils.GetRandomByChances<EnemyTypeSetDef>(GetEnemySetChances(p).ToDictionary(x => x.Key, x => x.Value.GetRandomFloat()));
        }

        public Dictionary<EnemyTypeSetDef, RangeValue> GetEnemySetChances(Params p)
        {
            return p.mapGenParams.biome.EnemySetsPerDifficulty.GetValue(GetSpawnDifficulty(p));
        }

        public Dictionary<UnitType, int> GetRandomUnitDict(Params p)
        {
            EnemyTypeSetDef typesDef = GetRandomEnemySetDef(p);
            // Two independent rolls are multiplied: a point value from the biome range for this
            // difficulty and a factor from the variation range in the params.
            float totalPoints = GetEnemiesValueNoVariation(p).GetRandomFloat() * p.variation.GetRandomFloat();
            totalPoints = StatModifiersManager.Instance.ApplyModifiers(totalPoints, null, "df-enemy-numbers", null);
            return EnemySpawnUtils.GenerateUnitDict(typesDef, totalPoints);
        }

        private float GetExtraDifficultyFromDistance(Params p)
        {
            // The comparison with true matters because a null islandSpawn yields null, which keeps
            // the distance bonus.
            if (p.islandSpawn?.EnemyDifficultyIgnoreDisance == true)
            {
                return 0;
            }

            return extraForDistance.GetValue(p.distance);
        }
    }
}
