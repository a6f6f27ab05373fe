/*
 * Holds the debug and cheat switches as fields of a prefab loaded from Resources, exposed through
 * a lazily created singleton that survives scene loads. The first Instance access instantiates the
 * prefab and, unless allowDefaultOnInBuild is set on it, clears most switches; ResetDebugSettings
 * destroys the copy so the next access starts again from the prefab.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DebugSettings : MonoBehaviour
    {
        private static DebugSettings _instance;

        public static DebugSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    // A copy is instantiated, so runtime changes leave the prefab asset untouched;
                    // DontDestroyOnLoad keeps the copy across scene changes.
                    _instance = Instantiate(ResourceLoader<DebugSettings>.GetResource("Data", "DebugSettingsPrefab"));
                    DontDestroyOnLoad(_instance);
                    if (!_instance.allowDefaultOnInBuild)
                    {
                        _instance.DisableAll();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Clearing the field after destroying the GameObject makes the next Instance access
        /// rebuild from the prefab and rerun the allowDefaultOnInBuild check.
        /// </summary>
        public static void ResetDebugSettings()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        public bool allowDefaultOnInBuild;
        public bool disableAllOnStart;

        public bool debugStart;
        public bool freeBuildings;
        public bool unlockAllBuildings;
        public bool ignoreUpkeep;
        public bool ignoreAssignments;
        public bool infiniteResources;
        public bool noAbilityCooldown;
        public bool pauseThreatTime;
        public bool removeFogOfWar;
        public bool revealMap;
        public bool enableDebugTools;
        public bool instantResearch;
        public bool freeCamera;
        public bool disableAutosave;
        public bool disableTutorial;
        public bool showAttackBar;
        public bool unscaledTimeIsScaled;
        public bool noEnemySpawn;
        public bool fastExpeditions;
        public bool fastArcheology;
        public bool disableEdgeScrollingInEditor;

        public int seed;
        public string scriptPlayerName = "default";

        /// <summary>
        /// Clears only the switches assigned below and zeroes seed; fields not assigned here, such
        /// as fastArcheology and scriptPlayerName, keep their prefab values.
        /// </summary>
        private void DisableAll()
        {
            debugStart = false;
            freeBuildings = false;
            unlockAllBuildings = false;
            ignoreUpkeep = false;
            ignoreAssignments = false;
            infiniteResources = false;
            noAbilityCooldown = false;
            pauseThreatTime = false;
            removeFogOfWar = false;
            revealMap = false;
            enableDebugTools = false;
            instantResearch = false;
            freeCamera = false;
            disableAutosave = false;
            disableTutorial = false;
            showAttackBar = false;
            noEnemySpawn = false;
            fastExpeditions = false;
            seed = 0;
        }
    }
}
