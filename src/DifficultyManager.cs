/*
 * Turns the chosen difficulty options into game effects. Each setting key maps to a chosen value
 * key, and GetSelectedDifficulties resolves that key against the "difficulty.settings" config. The
 * constructor then passes every resolved value's modifiers to ModifiersManager and sums their
 * score points into Multiplier. Starting items come later, through
 * ActivateDifficultyPostInitialization. The last choices can be written to and read back from
 * PlayerPrefs.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class DifficultyManager
    {
        /// <summary>
        /// Serializable state. Keys are setting names, and each value is a key into that setting's
        /// possible values.
        /// </summary>
        [System.Serializable]
        public class State
        {
            public bool gaveStartingItems = false;
            public Dictionary<string, string> difficultySettings = new Dictionary<string, string>();

            /// <summary>
            /// True only when the chosen value of the "ironman" setting is exactly "hard".
            /// </summary>
            public bool IsIronman => difficultySettings.GetOrDefault("ironman") == "hard";
        }

        protected State state;
        protected ModifiersManager modifiersManager;
        protected Dictionary<string, DifficultySettingValue> difficultySettings;

        public float Multiplier { get; protected set; }

        public DifficultyManager(State state, ModifiersManager modifiersManager)
        {
            this.state = state;
            this.modifiersManager = modifiersManager;
            // Order matters here: settings must be resolved before their modifiers are activated
            // and before the multiplier is summed from them.
            this.difficultySettings = GetSelectedDifficulties(state);
            ActivateDifficultyModifiers();

            Multiplier = GetScoreMultiplier(difficultySettings);
        }

        public static State CreateDefaultState(bool useMemory)
        {
            State state = new State();

            foreach (var entry in GameConfig.Config.GetChild("difficulty.settings").GetChildEntities())
            {
                string key = entry.Key;
                string value = DifficultySetting.GetDefaultFromDifficultyConfig(entry, useMemory);
                state.difficultySettings[key] = value;
            }

            return state;
        }

        public static Dictionary<string, DifficultySettingValue> GetSelectedDifficulties(State state)
        {
            var settings = GetAllDifficulties();
            // Each state entry is looked up first by setting key, then by value key. The settings
            // map is a Dictionary, so a setting key that is absent from config throws
            // KeyNotFoundException.
            return state.difficultySettings.ToDictionary(x => x.Key, x => settings[x.Key].possibleValues[x.Value]);
        }

        public static Dictionary<string, DifficultySetting> GetAllDifficulties()
        {
            return GameConfig.Config.GetChild("difficulty.settings").GetChildEntities().ToDictionary(x => x.Key, x => new DifficultySetting(x));
        }

        public static float GetScoreMultiplier(State state)
        {
            return GetScoreMultiplier(GetSelectedDifficulties(state));
        }

        public static float GetScoreMultiplier(Dictionary<string, DifficultySettingValue> settings)
        {
            // Points from every selected value are summed and then mapped through the ranges in
            // "difficulty.score-modifiers". For example, values worth 1 and 2 points give 3, and
            // the result is whatever the ranges yield for 3.
            float points = 0;
            foreach (var setting in settings)
            {
                points += setting.Value.scorePoints;
            }

            RangeDefintions<float> multiplier = new RangeDefintions<float>(GameConfig.Config.GetChild("difficulty.score-modifiers"));
            return multiplier.GetValue(points);
        }

        public void ActivateDifficultyPostInitialization()
        {
            // The flag lives in the state, so start items are given once per state, however often
            // this is called.
            if (state.gaveStartingItems == false)
            {
                state.gaveStartingItems = true;

                foreach (var active in difficultySettings)
                {
                    GameUtils.GivePlayerItems(active.Value.startItems);
                }
            }
        }

        public static void SaveLastDifficulties(State state)
        {
            foreach (var entry in state.difficultySettings)
            {
                // Keys are wrapped by GetLastDifficultyKey, so they match what
                // GetSavedDifficultyVal reads back.
                PlayerPrefs.SetString(GetLastDifficultyKey(entry.Key), entry.Value);
            }
        }

        public static string GetSavedDifficultyVal(string key, string defaultVal)
        {
            key = GetLastDifficultyKey(key);
            // defaultVal is returned when nothing was stored under the wrapped key.
            return PlayerPrefs.GetString(key, defaultVal);
        }

        public bool CheckDifficulty(string presetId)
        {
            var config = GameConfig.Config.GetChild($"difficulty.presets.{presetId}").ParseDictionary<string>();

            var allDifficutlties = GetAllDifficulties();
            // Preset entries that name an unknown setting or an unknown value are dropped instead
            // of throwing.
            var selected = config.Where(x => allDifficutlties.ContainsKey(x.Key) && allDifficutlties[x.Key].possibleValues.ContainsKey(x.Value))
                .ToDictionary(x => x.Key, x => allDifficutlties[x.Key].possibleValues[x.Value]);

            // Returns false as soon as the preset gives a setting more score points than the
            // active value has; settings the preset leaves out are not checked. Example: a preset
            // value worth 3 against an active value worth 2 fails.
            foreach (var entry in difficultySettings)
            {
                var other = selected.GetOrDefault(entry.Key);
                if (other != null)
                {
                    if (other.scorePoints.FloatGreater(entry.Value.scorePoints))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void ActivateDifficultyModifiers()
        {
            foreach (var active in difficultySettings)
            {
                // Passing no entity means no per-entity capacity record is kept for these
                // modifiers.
                modifiersManager.SetModifiers(null, active.Value.modifiers);
                UnityEngine.Debug.LogFormat("Set difficulty {0} to {1}", active.Value, active.Value.valueKey);
            }
        }

        private static string GetLastDifficultyKey(string key)
        {
            return $"~LAST-DIFFICULTY-{key}~";
        }
    }
}
