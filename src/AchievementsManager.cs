/*
 * Tracks achievement progress and unlocks for a game session, and passes each unlock to
 * store-specific backends such as Steam. The constructor reads requirement and difficulty tables
 * from game config and decides from current and past mods whether achievements are allowed. It
 * also subscribes handlers to cycle, time, raid and unit-loss events. Progress values live in the
 * serializable State passed in, while the set of ids handled this session lives only in the
 * manager. Progress paths go through SetAchievementProgress, which stores the value and calls
 * SetAchievement once the configured requirement is met.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AchievementsManager
    {
        /// <summary>
        /// Persisted part of achievement tracking; the manager keeps the instance it was built with
        /// and changes it directly.
        /// </summary>
        [Serializable]
        public class State
        {
            public bool isRaid;
            /// <summary>
            /// Progress per achievement id; ids with no entry read as 0 through
            /// GetAchievementProgress.
            /// </summary>
            public Dictionary<string, float> achievementProgress = new Dictionary<string, float>();
            /// <summary>
            /// Titles of mods that ever disabled achievements; entries are only added, so dropping
            /// a mod later does not turn achievements back on for this state.
            /// </summary>
            public HashSet<string> achievementsDisablingMods = new HashSet<string>();
        }

        private State state;
        
        /// <summary>
        /// Usually enabled, but in certain conditions social achievements are disabled.
        /// </summary>
        public bool AchievementsAllowed { get; private set; }

        /// <summary>
        /// Replaces the mod-based decision made in the constructor; every gated method reads this
        /// flag on each call.
        /// </summary>
        public void DebugSetAchievementsAllowed(bool val)
        {
            AchievementsAllowed = val;
        }
        
        // DO NOT REMOVE THIS. ACHIEVEMENTS NEED TO BE WORKING FOR 100% COMPLETION.
        public const string AchievementIdTakeOffWeight = "take-off-weight";

        /// <returns>Returns whether steam connection is initialized and these social achievements should maybe work.</returns>
        public static bool DoesPlatformSupportAchievements()
        {
            return SteamManager.Initialized;
        }
        
        public static List<MyModInfo> GetAchievmeentDisablingMods()
        {
            return GetAchievmeentDisablingMods(GameConfig.ModUtilsInstance.ActiveMods);
        }

        /// <summary>
        /// Loads each mod's own config tree on its own, so the check sees only what that one mod
        /// changes. Matching mods are returned in input order, and an empty input gives an empty
        /// list.
        /// </summary>
        public static List<MyModInfo> GetAchievmeentDisablingMods(IEnumerable<MyModInfo> modList)
        {
            // Only mods that are targetting config files are banned
            // This is determined by changed.json files in root of changed config file folders.
            var res = new List<MyModInfo>();
            foreach (var mod in modList)
            {
                var modConfig = GameConfig.GetModConfigs(Utils.MakeArray(mod.modFolder));
                if (IsModDisablingAchievements(mod.title, modConfig))
                {
                    res.Add(mod);
                }
            }

            return res;
        }

        /// <summary>
        /// Top-level config sections a mod may change without affecting achievements.
        /// </summary>
        private static HashSet<string> allowedConfigChanges = new HashSet<string>
        {
            "display",
            "languages",
            "audio",
            "keybind"
        };
        
        private static bool IsModDisablingAchievements(string name, ConfigEntity modConfig)
        {
            // Any child name outside the allowed set counts: a mod that touches only display and
            // audio passes, while one with any other section disables achievements.
            var modifiedConfigs = modConfig.ChildNames.Where(x => !allowedConfigChanges.Contains(x)).ToList();
            if (modifiedConfigs.Count > 0)
            {
                Debug.Log($"Current active mod '{name}' disabled achievements because it updates configs:\n" + modifiedConfigs.JoinString("\n"));
            }
            return modifiedConfigs.Count > 0;
        }

        protected List<AchievementsStoreSpecificImplementation> implementations =
            new List<AchievementsStoreSpecificImplementation>();

        /// <summary>
        /// Ids already handled this session, including ones refused for difficulty, so each id
        /// passes through SetAchievement at most once per manager.
        /// </summary>
        protected HashSet<string> gotAchievements = new HashSet<string>();

        /// <summary>
        /// Required progress per id, from the config dictionary achievement-requirements.
        /// </summary>
        protected Dictionary<string, float> achievementRequirements;

        /// <summary>
        /// Optional difficulty condition per id; the difficulty manager checks it before an unlock
        /// is forwarded.
        /// </summary>
        protected Dictionary<string, string> achievementDifficultyReqs;


        private ItemType powerItem;
        private ItemType fuelItem;

        /// <summary>
        /// Set during a raid once core health drops to the comeback requirement; cleared when a
        /// raid starts.
        /// </summary>
        private bool isComebackCoreHealth;
        /// <summary>
        /// Cached on first use during a raid and not fetched again afterwards.
        /// </summary>
        private MapEntityComponentHealth coreHealth;

        /// <summary>
        /// Reads the dictionary directly, so an id with no configured requirement throws here,
        /// unlike SetAchievementProgress, which uses 1 for a missing requirement.
        /// </summary>
        public float GetAchievmentReq(string id)
        {
            return achievementRequirements[id];
        }

        public int GetAchievmentReqInt(string id)
        {
            return Mathf.RoundToInt(achievementRequirements[id]);
        }

        public bool IsGainedAchievementThisSession(string id)
        {
            return gotAchievements.Contains(id);
        }

        public float GetAchievementProgress(string id)
        {
            return state.achievementProgress.GetOrDefault(id, 0);
        }

        public bool IsAchievementProgressReached(string id)
        {
            return GetAchievementProgress(id) >= GetAchievmentReq(id);
        }

        /// <summary>
        /// Gated by AchievementsAllowed and a non-empty id. The id goes into gotAchievements before
        /// the difficulty check, so an id refused for difficulty is not tried again this session.
        /// </summary>
        public void SetAchievement(string id)
        {
            if (!AchievementsAllowed || String.IsNullOrEmpty(id))
            {
                return;
            }

            if (gotAchievements.Contains(id))
            {
                return;
            }

            gotAchievements.Add(id);

            if (achievementDifficultyReqs.ContainsKey(id))
            {
                // possibly disable this achievement.
                if (!SystemsManager.Instance.DifficultyManager.CheckDifficulty(achievementDifficultyReqs[id]))
                {
                    Debug.Log($"Didn't get achievement {id} because of difficulty level");

                    return;
                }
            }
            
            Utils.DebugTime("Got achievement: " + id);

            // Each registered backend is told in turn; the constructor adds only the Steam one.
            foreach (var impl in implementations)
            {
                impl.SetAchievement(id);
            }
        }

        // Sets progress if new is greater
        public void SetAchievementProgressMax(string id, float newVal, bool giveIfReached = true)
        {
            // Only raises progress: with 3 stored, a new value of 5 is written and checked, while
            // 2 is ignored.
            var existing = GetAchievementProgress(id);
            if (newVal > existing)
            {
                SetAchievementProgress(id, newVal, giveIfReached);
            }
        }

        // Only gives when it's crossed the threshold
        public void SetAchievementProgress(string id, float newValue, bool giveIfReached = true)
        {
            // Progress is frozen once the id was handled this session, and nothing is written
            // while achievements are disallowed.
            if (!AchievementsAllowed || IsGainedAchievementThisSession(id))
            {
                return;
            }

            state.achievementProgress[id] = newValue;
            // An id with no configured requirement uses 1, so a value of 1 unlocks it. With
            // giveIfReached false the value is only stored, and the caller decides when to grant.
            if (giveIfReached && newValue >= achievementRequirements.GetOrDefault(id, 1))
            {
                SetAchievement(id);
            }
        }

        /// <summary>
        /// Adds to stored progress: with 2 stored, adding 1 writes 3 and grants the id if its
        /// requirement is 3 or less.
        /// </summary>
        public void AddAchievementProgress(string id, float addValue, bool giveIfReached = true)
        {
            var newValue = GetAchievementProgress(id) + addValue;
            SetAchievementProgress(id, newValue, giveIfReached);
        }

        /// <summary>
        /// Groups object types by their TotalHaveAchievementId, so CheckObjHaveAchievement can sum
        /// counts across all types that share one achievement.
        /// </summary>
        private Dictionary<string, List<MapObjectType>> haveObjTypes = new Dictionary<string, List<MapObjectType>>();

        /// <summary>
        /// Reads active mods, config tables and the type registry, so those must be available when
        /// it runs.
        /// </summary>
        public AchievementsManager(State state)
        {
            this.state = state;
            
            // Add newly equiped mods to banned list.
            if (state.achievementsDisablingMods == null)
            {
                // States saved without this set get an empty one before mods are merged in.
                state.achievementsDisablingMods = new HashSet<string>();
            }

            foreach (var mod in GetAchievmeentDisablingMods())
            {
                state.achievementsDisablingMods.Add(mod.title);
            }
            
            // Achievements stay off while any title is recorded, whether or not that mod is still
            // active.
            if (state.achievementsDisablingMods.Count > 0)
            {
                Debug.Log("Achievements disabled due to mods (including those active in the past):\n" + state.achievementsDisablingMods.JoinString("\n"));
                AchievementsAllowed = false;
            }
            else
            {
                Debug.Log("Achievements enabled");
                AchievementsAllowed = true;
            }

            implementations.Add(new SteamAchievementsImplementation());

            achievementRequirements =
                GameConfig.Config.GetChild("config", false).ParseDictionary<float>(
                    "achievement-requirements");

            achievementDifficultyReqs =
                GameConfig.Config.GetChild("config", false).ParseDictionary<string>(
                    "achievement-difficulty-reqs");

            powerItem = TypesManager.Instance.GetByKey<ItemType>("power");
            fuelItem = TypesManager.Instance.GetByKey<ItemType>("fuel");

            // These handlers drive all automatic progress; the other checks happen through
            // NewMapStarted and CheckObjHaveAchievement.
            PubsubManager.Instance.cycleChanged += CheckAchievementsEndOfCycle;
            PubsubManager.Instance.timePassed += Simulate;
            PubsubManager.Instance.onRaidStarted += OnRaidStarted;
            PubsubManager.Instance.onRaidEnded += OnRaidEnded;
            PubsubManager.Instance.onPlayerUnitDestroyed += OnTinyDied;

            foreach (MapObjectType oType in TypesManager.Instance.GetAllEntities<MapObjectType>())
            {
                if (!string.IsNullOrEmpty(oType.TotalHaveAchievementId))
                {
                    haveObjTypes.GetOrAddNew(oType.TotalHaveAchievementId).Add(oType);
                }
            }
        }

        /// <summary>
        /// Grants the landing achievement for the biome, so biome key K gives id landing-K. It then
        /// sets progress to zero for each id listed in achievement-reset-on-new-map, except ids
        /// already handled this session.
        /// </summary>
        public void NewMapStarted(MapInstance map)
        {
            SetAchievement("landing-" + map.GenParams.biome.Key);

            foreach (var id in GameConfig.Config.GetChild("config", false)
                .ParseSet("achievement-reset-on-new-map"))
            {
                SetAchievementProgress(id, 0);
            }
        }

        public void CheckObjHaveAchievement(string achievementId)
        {
            // Sums current counts across all types mapped to the id; an id with no mapped types
            // gives 0, which never raises stored progress.
            var amt = 0;
            // Couldn't SetIfMore because we want an accurate count.
            // Could make total amount achivement separate but I see no need to micromanage performance like this
            foreach (var type in haveObjTypes.GetOrDefault(achievementId).EmptyIfNull())
            {
                amt += type.GetHaveAmount();
            }

            // Given how the other object can get left behind if something like power or science ship it's better of this max is buggy.
            SystemsManager.Instance.AchievementsManager.SetAchievementProgressMax(achievementId, amt);
        }

        /// <summary>
        /// Cycle-change handler; every id here only ever increases, through
        /// SetAchievementProgressMax.
        /// </summary>
        private void CheckAchievementsEndOfCycle(int cycle)
        {
            MapInstance map = MapInstance.CurrentMap;

            // Applies only on maps with no positive traits and at least two negative ones.
            // Progress is the whole number of cycles spent in the map: time in map divided by
            // cycle length, rounded.
            if (map.GenParams.mapTraits.Where(x => x.IsPositive).IsEmpty() &&
                map.GenParams.mapTraits.Where(x => x.IsNegative).Count() >= 2)
            {
                // It's harder than this but good enough
                SetAchievementProgressMax("hardship",
                    Mathf.RoundToInt(SystemsManager.Instance.TimeManager.TimeInMap / GameConfig.CycleTimeInSeconds));
            }

            SetAchievementProgressMax("long-song", cycle);

            // This could be calculating even without the feature but it's fine. How often does cycle change?
            SetAchievementProgressMax("ultimate-survivor", cycle);

            // Uses the shared count of the power item at the cycle change.
            SetAchievementProgressMax("powermonger", GameUtils.GetSharedItemCount(powerItem));
        }


        /// <summary>
        /// Per-tick handler; a zero or negative delta skips all checks.
        /// </summary>
        private void Simulate(float deltaTime, float unscaledTime)
        {
            if (deltaTime <= 0)
            {
                return;
            }

            if (!IsGainedAchievementThisSession("big-oil"))
            {
                // For big-oil, the peak power held is stored without granting. The unlock comes on
                // a later tick, once that peak has met the requirement and the current count is
                // exactly 0.
                var amount = GameUtils.GetSharedItemCount(powerItem);
                SetAchievementProgressMax("big-oil", amount, false);
                // if we had at least something and now we have all spent - announce it.
                if (IsAchievementProgressReached("big-oil"))
                {
                    if (amount == 0)
                    {
                        SetAchievement("big-oil");
                    }
                }    
            }

            // Records only the first time core health falls to or below the comeback requirement
            // during a raid; OnRaidEnded reads the flag.
            if (state.isRaid)
            {
                // This is based on base core but we want to track comback during ship fight which is the end so not only base core!!!
                if (!isComebackCoreHealth)
                {
                    if (coreHealth == null)
                    {
                        coreHealth = GameUtils.CityCore.GetComponentOfType<MapEntityComponentHealth>();
                    }

                    if (coreHealth.HealthPercent <= GetAchievmentReq("comeback"))
                    {
                        isComebackCoreHealth = true;
                    }   
                }
            }
            
            // Any tick where shared fuel is below the takeoff cost records 1 as a flag, without
            // granting here.
            if (GameUtils.GetSharedItemCount(fuelItem) < MapInstance.CurrentMap.TakeoffManager.TakeoffCosts)
            {
                SetAchievementProgressMax("running-on-fumes", 1, false); // this is just boolean test
            }
        }

        /// <summary>
        /// Sets kamikaze progress to 0 at each raid start, so it counts losses within a single
        /// raid.
        /// </summary>
        void OnRaidStarted()
        {
            SetAchievementProgress("kamikaze", 0); // this is just boolean test
            state.isRaid = true;
            isComebackCoreHealth = false;
        }

        void OnRaidEnded()
        {
            // kamikaze is granted when the player units lost during this raid reach the
            // requirement.
            if (IsAchievementProgressReached("kamikaze"))
            {
                SetAchievement("kamikaze");
            }

            // defense2 and defense3 both use the raid's threat level as progress and unlock at
            // their own configured thresholds.
            var threatLevel = MapInstance.CurrentMap.EnemyRaidSystem.CurrentThreatLevel;
            SetAchievement("defense1"); // first raid at threat level 1 - no condition.
            SetAchievementProgressMax("defense2", threatLevel);
            SetAchievementProgressMax("defense3", threatLevel);

            // Granted only if core health fell to the threshold during this raid and the raid then
            // ended.
            if (isComebackCoreHealth)
            {
                // Already set that we succeeded - but now we die right away -> it was a raid threshold triggered raid
                SetAchievement("comeback");
            }

            state.isRaid = false;
        }

        /// <summary>
        /// Each destroyed player unit adds 1 to kamikaze; it is stored without granting until the
        /// raid ends.
        /// </summary>
        void OnTinyDied()
        {
            AddAchievementProgress("kamikaze", 1, false);
        }
    }
}
