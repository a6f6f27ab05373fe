/*
 * Turns difficulty into a point budget and then into enemy counts. Three range tables and a
 * variation range are read once from config, and GetValueFromDefintions combines them into points.
 * The two GenerateUnitDict methods add a random variation and an extra multiplier, pass the result
 * through the df-enemy-numbers stat modifier, and let EnemySpawnUtils split it across the offered
 * enemy sets. The GenerateSet methods wrap the resulting counts into serializable spawn set state.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class EnemyValueFromDifficultyConfig : ICreateFromConfig
    {
        /// <summary>
        /// The field is static, so switching it on logs scoring for every instance.
        /// </summary>
        public static bool debugScore = false;
        protected RangeDefintions<float> baseValues;
        protected RangeDefintions<float> levelDeltaMultipliers;
        protected RangeDefintions<float> inMapMultipliers;
        protected RangeValue variation;

        public EnemyValueFromDifficultyConfig(ConfigEntity config)
        {
            baseValues = new RangeDefintions<float>(config.GetValue<ConfigEntity>("base-values"));
            levelDeltaMultipliers = new RangeDefintions<float>(config.GetValue<ConfigEntity>("per-level-delta"));
            inMapMultipliers = new RangeDefintions<float>(config.GetValue<ConfigEntity>("in-map-multiplier"));
            variation = config.GetValue<RangeValue>("variation");
        }

        public Dictionary<UnitType, int> GenerateUnitDictLerp(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, float nextDiffProgress, float extraPointsMul = 1f)
        {
            // Both ends use inMapValue 0 and variation 1, so the in-map multiplier for 0 still
            // applies and randomness enters only once below. For example, lower 10, upper 20 and
            // progress 0.25 give 12.5; with extraPointsMul 2 and variation 1.1 the budget is 27.5.
            // Mathf.Lerp clamps progress to the range 0 to 1.
            float valueLower = GetValueFromDefintions(difficulty, 0, 1);
            float valueUpper = GetValueFromDefintions(difficulty + 1, 0, 1);
            float valueLerp = Mathf.Lerp(valueLower, valueUpper, nextDiffProgress);
            float variationVal = variation.GetRandomFloat();
            float pointsFor = valueLerp * extraPointsMul * variationVal;

            if (debugScore)
            {
                Debug.LogFormat("Points for difficulty {0} progress to next {1} ({2} - {3}): {4}\nAfter extraPointsMul / variationVal ({5} / {7}): {6}",
                                difficulty, 
                                nextDiffProgress,
                                valueLower, 
                                valueUpper, 
                                valueLerp,
                                extraPointsMul,
                                pointsFor, variationVal
                                );
            }

            // Stat modifiers run after variation and before the split, so the logged value is the
            // budget before modifiers.
            pointsFor = StatModifiersManager.Instance.ApplyModifiers(pointsFor, null, "df-enemy-numbers", null);
            return EnemySpawnUtils.GenerateUnitDict(enemySetOptions, pointsFor);
        }

        public Dictionary<UnitType, int> GenerateUnitDict(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, int inMapValue, float extraPointsMul = 1f)
        {
            // On this path variation is applied inside GetValueFromDefintions, together with the
            // in-map multiplier, rather than after a lerp.
            float variationVal = variation.GetRandomFloat();
            float pointsFor = GetValueFromDefintions(difficulty, inMapValue, variationVal) * extraPointsMul;
            if (debugScore)
            {
                Debug.Log("Points before difficulty: " + pointsFor + ", extraMul: " + extraPointsMul);
            }

            pointsFor = StatModifiersManager.Instance.ApplyModifiers(pointsFor, null, "df-enemy-numbers", null);
            return EnemySpawnUtils.GenerateUnitDict(enemySetOptions, pointsFor);
        }

        /// <summary>
        /// Works like GenerateSet but interpolates toward the next difficulty instead of using an
        /// in-map value.
        /// </summary>
        public EnemySpawnSetInstance.State GenerateSetLerp(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, float nextDiffProgress, float extraPointsMul = 1f)
        {
            Dictionary<UnitType, int> spawns = GenerateUnitDictLerp(enemySetOptions, difficulty, nextDiffProgress, extraPointsMul);
            var set = GenerateSetInternal(spawns);
            return set;
        }

        public EnemySpawnSetInstance.State GenerateSet(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, int inMapValue, float extraPointsMul = 1f)
        {
            Dictionary<UnitType, int> spawns = GenerateUnitDict(enemySetOptions, difficulty, inMapValue, extraPointsMul);
            var set = GenerateSetInternal(spawns);
            return set;
        }

        private float GetValueFromDefintions(int difficulty, int inMapValue, float variationVal)
        {
            float lastWithValue;
            float baseVal = baseValues.GetValue(difficulty, out lastWithValue);
            float levelDeltaMulBase = levelDeltaMultipliers.GetValue(difficulty);
            // The exponent counts the difficulty steps past the lastWithValue reported by
            // baseValues, floored at zero. For example, baseVal 100, lastWithValue 5, delta 1.2
            // and difficulty 7 give 100 × 1.2² = 144, before the in-map multiplier and variation
            // are applied.
            float levelDeltaMulPow = Mathf.Max(0, difficulty - Mathf.RoundToInt(lastWithValue));
            float inMapMultiplier = inMapMultipliers.GetValue(inMapValue);
            float points = baseVal * Mathf.Pow(levelDeltaMulBase, levelDeltaMulPow) * inMapMultiplier * variationVal;
            if (debugScore)
            {
                Debug.Log("Points: " + points +
                    "\nvariationVal: " + variationVal +
                    "\ninMapMultiplier: " + inMapMultiplier +
                    "\ninMapValue: " + inMapValue +
                    "\nlevelDeltaMulBase: " + levelDeltaMulBase +
                    "\nlevelDeltaMulPow: " + levelDeltaMulPow +
                    "\nbaseVal: " + baseVal);
            }

            return points;
        }

        /// <summary>
        /// Both GenerateSet paths use this method, so the conversion from dictionary to state lives
        /// in one place.
        /// </summary>
        protected EnemySpawnSetInstance.State GenerateSetInternal(Dictionary<UnitType, int> spawns)
        {
            var st = EnemySpawnSetInstance.GenerateSetFromDict(spawns);
            return st;
        }
    }
}
