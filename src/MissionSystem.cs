/*
 * Tracks which missions are active and which are complete for a saved game, and drives their
 * objectives, actions, dialogue, analytics and rewards. The constructor takes the serializable
 * State, drops ids whose mission type no longer resolves, and stages the saved active missions in
 * afterLoadActiveMissionsTemp. The first Simulate call then moves them into the runtime
 * activeMissions set and restarts their objectives instead of simulating that frame. On a game
 * with no loaded save, Simulate seeds the starting missions once. ActivateMission and
 * FinalizeMission keep State's collections in step with the runtime set, and finishing a mission
 * activates its NextMissions in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MissionSystem
    {
        /// <summary>
        /// Serialized progress: activeMissions maps a mission id to its per-run objective progress,
        /// completeMissions holds finished ids, and initialized records that starting missions were
        /// already seeded.
        /// </summary>
        [Serializable]
        public class State
        {
            public Dictionary<int, MissionInstanceState> activeMissions;
            public HashSet<int> completeMissions;
            public bool initialized;

            public State()
            {
                activeMissions = new Dictionary<int, MissionInstanceState>();
                completeMissions = new HashSet<int>();
            }
        }

        /// <summary>
        /// FinalizeMission stores the current build number under this PlayerPrefs key when an
        /// end-tutorial mission finishes, and LastCompletedTutorial reads it back with 0 as the
        /// default.
        /// </summary>
        public const string PrefKeyLastCompletedTutorial = "~TUT-FINISH-BUILD~";
        /// <summary>
        /// Assigned in the constructor, so the most recently constructed system is the one exposed.
        /// </summary>
        public static MissionSystem Instance { get; private set; }

        /// <summary>
        /// Evaluated lazily, so each enumeration reflects completeMissions as it is at that moment.
        /// </summary>
        public IEnumerable<MissionType> CompletedMissions =>
            state.completeMissions.Select(x => TypesManager.GetByIdWithNull<MissionType>(x));

        protected State state;

        /// <summary>
        /// Runtime mirror of the keys in state.activeMissions. SimulateObjectives indexes
        /// state.activeMissions for every member, so a mission must have a state entry before it is
        /// added here.
        /// </summary>
        protected HashSet<MissionType> activeMissions = new HashSet<MissionType>();
        public IEnumerable<MissionType> ActiveMissions => activeMissions;

        private HashSet<MissionType> advancePauseMissions = new HashSet<MissionType>();
        /// <summary>
        /// Saved active missions wait here until the first Simulate call hands them to
        /// CacheActiveMissions.
        /// </summary>
        protected HashSet<MissionType> afterLoadActiveMissionsTemp;
        protected HashSet<MissionType> milestonesToActivate;

        public static int LastCompletedTutorial => PlayerPrefs.GetInt(PrefKeyLastCompletedTutorial, 0);

        public static int NeededTutorialBuild => GameConfig.Config.GetValue<int>("config.last-tutorial-build-warn");

        private TutorialCheckSystem tutorialChecker;

        public MissionSystem(State state)
        {
            this.state = state;

            // Unresolvable ids are removed before the lookup below maps the remaining keys to
            // mission types.
            RemoveMissingMissions(state.activeMissions.Keys, x => state.activeMissions.Remove(x));
            RemoveMissingMissions(state.completeMissions, x => state.completeMissions.Remove(x));

            // Objectives are not restarted here; CacheActiveMissions does that on the first
            // Simulate call.
            afterLoadActiveMissionsTemp =
                new HashSet<MissionType>(state.activeMissions.Select(x =>
                    TypesManager.Instance.GetById<MissionType>(x.Key)));

            Instance = this;

            // Only a loaded build number from 1 to 399 shows this popup; a value of 0 or below
            // skips it.
            if (SaveGameSystem.LastLoadedBuildNumber < 400 && SaveGameSystem.LastLoadedBuildNumber > 0)
            {
                PopupMessageSystem.Instance.ShowPopup(
                    Infrastructure.TextUtils.FormatHighlight(
                        Infrastructure.TextUtils.GetText("missions.welcome-pre-fortifications-save.name"), "#85E29B"),
                    new TextWithVideoOrImage(
                        Infrastructure.TextUtils.FormatHighlight(
                            Infrastructure.TextUtils.GetText("missions.welcome-pre-fortifications-save.desc"), "#85E29B"),
                        null, null),
                    null);
            }

            tutorialChecker = new TutorialCheckSystem(this);

            // The current local time is stored as a tick-count string, which
            // ShouldShowNoTutWelcomeMessage parses back with long.Parse.
            var now = DateTime.Now;
            PlayerPrefs.SetString("~LAST~PLAY~", now.Ticks.ToString());
        }

        /// <summary>
        /// Per-frame order: one-time seeding, then restoring the loaded missions (which ends the
        /// frame), then nothing while the city is in the air, then the tutorial checker, ongoing
        /// actions and objective checks.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Seeding happens once per game state and only when no save was loaded, that is, when
            // LastLoadedBuildNumber is 0 or below.
            if (!state.initialized && SaveGameSystem.LastLoadedBuildNumber <= 0)
            {
                state.initialized = true;
                List<MissionType> startingMissions = new List<MissionType>();
                // With tutorials disabled, non-tutorial starting missions are queued. A tutorial
                // mission that is a starting mission, or whose LastBuildShown has reached a
                // non-negative ShowIfLastSeenEarlierThan, is marked complete together with
                // everything reachable through NextMissions, so their prerequisites count as met.
                // Example: threshold 500 and LastBuildShown 520 marks it complete; LastBuildShown
                // 480 leaves it, so ActivateMission may still show it.
                if (SystemsManager.Instance.GameState.tutorialsDisabled)
                {
                    foreach (MissionType missionType in TypesManager.Instance.GetAllEntities<MissionType>())
                    {
                        if (!missionType.IsTutorial)
                        {
                            if (missionType.IsStartingMission)
                            {
                                startingMissions.Add(missionType);
                            }
                        }
                        else if (missionType.IsStartingMission || missionType.ShowIfLastSeenEarlierThan >= 0 &&
                                 missionType.LastBuildShown >= missionType.ShowIfLastSeenEarlierThan)
                        {
                            AddMission(missionType);
                        }

                        // Recurses depth-first through NextMissions; the HashSet absorbs ids that
                        // are reached more than once.
                        void AddMission(MissionType mission)
                        {
                            state.completeMissions.Add(mission.Id);
                            foreach (MissionType next in mission.NextMissions)
                            {
                                AddMission(next);
                            }
                        }
                    }
                }
                else
                {
                    foreach (MissionType missionType in TypesManager.Instance.GetAllEntities<MissionType>()
                                 .Where(x => x.IsStartingMission))
                    {
                        startingMissions.Add(missionType);
                    }
                }

                // Starting missions activate in ascending DisplayOrder, which sets the order in
                // which their popups and dialogue are queued.
                foreach (MissionType missionType in startingMissions.OrderBy(x => x.DisplayOrder))
                {
                    ActivateMission(missionType);
                }
            }

            // Ongoing actions and objective checks begin on the frame after the loaded missions
            // are restored.
            if (afterLoadActiveMissionsTemp.Count > 0)
            {
                CacheActiveMissions();
                return;
            }

            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            tutorialChecker.Simulate(deltaTime, unscaledTime);

            if (activeMissions.Count == 0)
                return;

            foreach (MissionType activeMission in activeMissions)
            {
                foreach (TutorialStepActions action in activeMission.Actions)
                {
                    action.PerformOngoing(deltaTime, unscaledTime);
                }
            }

            SimulateObjectives(deltaTime, unscaledTime);
        }

        /// <summary>
        /// force skips the completed check, the tutorials-disabled filter and the prerequisite
        /// check, but a mission that is already active is still not started again.
        /// </summary>
        public void ForceActivateMission(string missionKey)
        {
            var mission = TypesManager.GetByKeyWithNull<MissionType>(missionKey);
            if (mission == null)
            {
                Utils.LogException($"Mission not found: {missionKey}");
                return;
            }

            ActivateMission(mission, true);
        }

        public void ActivateMission(string missionKey)
        {
            var mission = TypesManager.GetByKeyWithNull<MissionType>(missionKey);
            if (mission == null)
            {
                Utils.LogException($"Mission not found: {missionKey}");
                return;
            }

            ActivateMission(mission, false);
        }

        /// <summary>
        /// A repeating mission is removed from the completed set first so it can run again.
        /// Activation then stops if the mission is already complete (unless forced) or active, if
        /// tutorials are off and the show-again threshold is negative or already reached, or if any
        /// prerequisite is incomplete.
        /// </summary>
        public void ActivateMission(MissionType mission, bool force = false)
        {
            if (mission.IsRepeating)
            {
                state.completeMissions.Remove(mission.Id);
            }

            if ((state.completeMissions.Contains(mission.Id) && !force)
                || state.activeMissions.ContainsKey(mission.Id))
                return;
            if (!force && mission.IsTutorial && SystemsManager.Instance.GameState.tutorialsDisabled)
            {
                if (mission.ShowIfLastSeenEarlierThan < 0)
                {
                    return;
                }

                if (mission.LastBuildShown >= mission.ShowIfLastSeenEarlierThan)
                {
                    return;
                }
            }

            // The build stamp is written before the prerequisite check, so it is updated even when
            // activation stops at a missing prerequisite.
            mission.LastBuildShown = GameConfig.VersionBuildNumber;

            foreach (MissionType prereqMission in mission.PrereqMissions)
            {
                if (!force && !IsMissionComplete(prereqMission))
                    return;
            }

            if (!mission.NoAnaltics)
            {
                AnalyticsManager.LogMissionStarted(mission);
            }

            if (mission.IsPopup)
            {
                ShowMissionPopups(mission);
            }

            // The state entry is created before the mission joins activeMissions, because
            // SimulateObjectives below reads that entry for every active mission.
            MissionInstanceState missionState = state.activeMissions[mission.Id] = new MissionInstanceState();
            foreach (var missionObjective in mission.Objectives)
            {
                missionObjective.StepStarted();
                if (!mission.NoAnaltics)
                {
                    AnalyticsManager.LogObjectiveStarted(mission, missionObjective);
                }
            }

            activeMissions.Add(mission);
            foreach (TutorialStepActions action in mission.Actions)
            {
                action.PerformBefore();
            }

            // One objective pass with a tiny time step runs over all active missions, not only
            // this one. If every objective of this mission is then complete, it is finalized
            // without its dialogue being shown.
            if (mission.IsSkipIfCompleteAtStart)
            {
                SimulateObjectives(0.0001f, 0.0001f);
                // A mission with no objectives also passes this check.
                if (mission.Objectives.Where(x => !missionState.completedObjectives.Contains(x.Key)).IsEmpty())
                {
                    FinalizeMission(mission);
                    return;
                }
            }

            ShowDialogue(mission);

            // A mission with no objectives and IsAutoComplete finishes right after its dialogue is
            // queued.
            if (mission.Objectives.Count == 0 && mission.IsAutoComplete)
            {
                FinalizeMission(mission);
                return;
            }

            if (mission.IsSituational)
            {
                AudioManager.PlayClipAtCamera("situational-tutorial");
            }
        }

        /// <summary>
        /// A null sequence is ignored, and each mission goes through the non-forced activation
        /// path.
        /// </summary>
        public void ActivateMissions(IEnumerable<MissionType> missions)
        {
            if (missions == null)
                return;

            foreach (var missionType in missions)
            {
                ActivateMission(missionType);
            }
        }

        /// <summary>
        /// For a completed mission every key reports complete. A mission that is neither complete
        /// nor active reports false.
        /// </summary>
        public bool IsObjectiveComplete(MissionType mission, string objectiveKey)
        {
            if (state.completeMissions.Contains(mission.Id))
                return true;

            var objectiveState = state.activeMissions.GetOrDefault(mission.Id);
            return objectiveState != null && objectiveState.completedObjectives.Contains(objectiveKey);
        }

        public bool IsMissionCompleteOrActive(MissionType mission)
        {
            return state.completeMissions.Contains(mission.Id) || state.activeMissions.ContainsKey(mission.Id);
        }

        public bool IsMissionComplete(MissionType mission)
        {
            return state.completeMissions.Contains(mission.Id);
        }

        public bool IsMissionComplete(string missionKey)
        {
            return state.completeMissions.Contains(TypesManager.Instance.GetByKey<MissionType>(missionKey).Id);
        }

        /// <summary>
        /// StepEnded is called here only for objectives not yet complete, because
        /// SimulateObjectives already called it for the ones it completed.
        /// </summary>
        public void FinalizeMission(MissionType finishedMission, bool skip = false)
        {
            foreach (var missionObjective in finishedMission.Objectives)
            {
                if (!IsObjectiveComplete(finishedMission, missionObjective.Key))
                {
                    missionObjective.StepEnded();
                }
            }

            // Finishing an end-tutorial mission sets the game's tutorialFinished flag, stops the
            // new-game window from defaulting to the tutorial, stores the build number and grants
            // the achievement.
            if (finishedMission.IsEndTutorial)
            {
                SystemsManager.Instance.GameState.tutorialFinished = true;
                NewGameWindowScript.SetTutorialOnDefault(false);
                PlayerPrefs.SetInt(PrefKeyLastCompletedTutorial, GameConfig.VersionBuildNumber);

                SystemsManager.Instance.AchievementsManager.SetAchievement("finished-tutorial");
            }

            if (!finishedMission.NoAnaltics)
            {
                AnalyticsManager.LogMissionComplete(finishedMission);
            }

            foreach (TutorialStepActions action in finishedMission.Actions)
            {
                action.PerformAfter();
            }

            // This mission is marked complete before its next missions are activated, so a next
            // mission that lists it as a prerequisite starts.
            state.activeMissions.Remove(finishedMission.Id);
            activeMissions.Remove(finishedMission);
            state.completeMissions.Add(finishedMission.Id);

            // Next missions use non-forced activation, so each still needs its other prerequisites
            // and is skipped if it is already complete and not repeating.
            foreach (MissionType missionType in finishedMission.NextMissions)
            {
                ActivateMission(missionType);
            }

            // skip suppresses both the reward popup and the grant, and a reward set with no item
            // types gives nothing.
            if (!skip && finishedMission.Rewards != null && finishedMission.Rewards.TypesCount > 0)
            {
                PopupMessageSystem.Instance.ShowPopup(
                    TextUtils.GetText("events.tutorial-reward.title"),
                    new TextWithVideoOrImage(
                        TextUtils.FormatHighlight(TextUtils.GetText("events.tutorial-reward.text"), "#85E29B"), null,
                        null),
                    finishedMission.Rewards);

                // The mission's "rewards.city-core" flag sends rewards into the city core's
                // storage component instead of handing them to the player.
                if (finishedMission.Config.GetValueOrDefault<bool>("rewards.city-core"))
                {
                    GameUtils.CityCore.GetComponentOfType<MapObjectComponentStorage>().AddItems(finishedMission.Rewards);
                }
                else
                {
                    GameUtils.GivePlayerItems(finishedMission.Rewards, true);
                }
            }
        }

        /// <summary>
        /// Returns null when the mission is not active or the objective has no stored state.
        /// </summary>
        public object GetObjectiveState(MissionType mission, MissionObjectiveBase objective)
        {
            var missionInstanceState = state.activeMissions.GetOrDefault(mission.Id);
            if (missionInstanceState == null)
                return null;

            return missionInstanceState.objectiveStates.GetOrDefault(objective.Key);
        }

        /// <summary>
        /// Creates the objective-state dictionary and the per-objective object on first use. It
        /// logs and returns null when the mission is not active, and an existing entry of another
        /// type makes the cast throw.
        /// </summary>
        public T GetObjectiveStateOrCreateNew<T>(MissionType mission, MissionObjectiveBase objective)
            where T: class, new()
        {
            var missionInstanceState = state.activeMissions.GetOrDefault(mission.Id);
            if (missionInstanceState == null)
            {
                Utils.LogException("Trying to get state for mission {0} objective {1} but didn't find a mission instance state", mission.Key, objective.Key);
                return null;
            }

            if (missionInstanceState.objectiveStates == null)
            {
                missionInstanceState.objectiveStates = new Dictionary<string, object>();
            }
            
            return (T)missionInstanceState.objectiveStates.GetOrAddFunc(objective.Key, () => new T());
        }

        /// <summary>
        /// Active missions are left untouched. situationalOnly false clears every completed
        /// mission, while true clears only situational ones, so they can be activated again.
        /// </summary>
        public void ResetTutorial(bool situationalOnly)
        {
            var removedTutorials = new List<string>();
            // The ids are copied with ToList because the loop removes entries from
            // completeMissions.
            foreach (MissionType missionType in state.completeMissions.Select(x => TypesManager.GetByIdWithNull<MissionType>(x)).ToList())
            {
                if (!situationalOnly || missionType.IsSituational)
                {
                    state.completeMissions.Remove(missionType.Id);
                    removedTutorials.Add(missionType.Key);
                }
            }

            Debug.Log($"Removed tutorials from completed list:\n{removedTutorials.JoinString("\n")}");
        }

        /// <summary>
        /// Queues one dialogue popup per DialogBefore entry. Only the last one gets the objectives
        /// appended, each formatted as a goal line and joined by newlines, and only that popup
        /// receives true. With no entries, neither dialogue nor objectives are shown.
        /// </summary>
        public static void ShowDialogue(MissionType mission)
        {
            if (mission.DialogBefore != null && mission.DialogBefore.Count > 0)
            {
                for (int i = 0; i < mission.DialogBefore.Count; i++)
                {
                    var dialog = mission.DialogBefore[i];
                    var text = TextUtils.GetText(dialog.textKey);
                    if (i == mission.DialogBefore.Count - 1)
                    {
                        text = TextUtils.GetText("missions.dialogue-goals-format", text,
                            mission.Objectives.Select(x => TextUtils.GetText("missions.dialogue-goals-line", x.Text))
                                .JoinString("\n"));
                    }
                    PopupMessageSystem.Instance.ShowDialoguePopup(dialog.character, text, i == mission.DialogBefore.Count - 1);
                }
            }
        }

        /// <summary>
        /// The ids are copied with ToArray because removeAction deletes from the collection being
        /// enumerated. Each id is turned back into a key and kept only if TypesManager still has
        /// that entity.
        /// </summary>
        private void RemoveMissingMissions(IEnumerable<int> ids, Action<int> removeAction)
        {
            foreach (int id in ids.ToArray())
            {
                string missingKey = TypesManager.Instance.GetKeyFromId<MissionType>(id);
                if (!TypesManager.Instance.HasEntity<MissionType>(missingKey))
                {
                    Utils.LogException($"Missing mission with key: {missingKey}");
                    removeAction(id);
                }
            }
        }

        /// <summary>
        /// Restores loaded missions without calling PerformBefore or showing dialogue again.
        /// Unfinished objectives get StepStarted and finished ones get SetComplete, and the temp
        /// set is then cleared so this runs once per load.
        /// </summary>
        private void CacheActiveMissions()
        {
            foreach (MissionType mission in afterLoadActiveMissionsTemp)
            {
                activeMissions.Add(mission);
                MissionInstanceState missionState = state.activeMissions[mission.Id];
                foreach (var missionObjective in mission.Objectives)
                {
                    if (!missionState.completedObjectives.Contains(missionObjective.Key))
                    {
                        missionObjective.StepStarted();
                    }
                    else
                    {
                        missionObjective.SetComplete();
                    }
                }
            }

            afterLoadActiveMissionsTemp.Clear();
        }

        /// <summary>
        /// Each objective is checked until its key is recorded. On completion it gets StepEnded and
        /// then SetComplete, a sound plays and analytics are logged. This method does not finalize
        /// a mission even when all its objectives are complete.
        /// </summary>
        private void SimulateObjectives(float deltaTime, float unscaledTime)
        {
            foreach (MissionType activeMission in activeMissions)
            {
                MissionInstanceState missionState = state.activeMissions[activeMission.Id];

                foreach (MissionObjectiveBase objective in activeMission.Objectives)
                {
                    //Complete check
                    if (!missionState.completedObjectives.Contains(objective.Key) &&
                        objective.IsObjectiveComplete(deltaTime, unscaledTime))
                    {
                        missionState.completedObjectives.Add(objective.Key);
                        objective.StepEnded();
                        objective.SetComplete();
                        AudioManager.PlayClipAtCamera("objective-complete");
                        if (!activeMission.NoAnaltics)
                        {
                            AnalyticsManager.LogObjectiveComplete(activeMission, objective);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows one popup per mission text, each titled with the mission title.
        /// </summary>
        private void ShowMissionPopups(MissionType mission)
        {
            foreach (TextWithVideoOrImage missionText in mission.MisionTexts)
            {
                PopupMessageSystem.Instance.ShowPopup(mission.Title, missionText);
            }
        }

        /// <summary>
        /// Returns true when no play time is stored, otherwise when more whole-or-fractional days
        /// have passed than the configured minimum. With a minimum of 7, a gap of 10 days gives
        /// true and exactly 7.0 days gives false.
        /// </summary>
        private bool ShouldShowNoTutWelcomeMessage()
        {
            var lastPlayed = PlayerPrefs.GetString("~LAST~PLAY~", null);

            if (string.IsNullOrEmpty(lastPlayed))
                return true;

            var longnum = long.Parse(lastPlayed);

            var lastPlayTime = new DateTime(longnum);
            var now = DateTime.Now;

            return (now - lastPlayTime).TotalDays > GameConfig.Config.GetValue<int>("config.not-tutorial-message-min-days");
        }
    }
}
