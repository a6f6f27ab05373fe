/*
 * Runs archeology research. One selected project at a time gains progress from every enabled
 * archeologist on the city map, and each archeologist adds the frame delta scaled by the
 * archeology-speed stat. Archeologists are tracked through component handlers registered when the
 * city map is set, and each one's upkeep is switched to the selected project's costs. Progress is
 * stored per project key, so switching projects keeps partial progress. Passing TimetoBuild
 * completes the project, applies its modifiers, clears the selection if the project is still
 * selected, and checks the all-projects achievement.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ArcheologyManager
    {
        protected State state;
        private StatModifierType archeologyStat;
        public ArcheologyType SelectedProject => TypesManager.GetByKeyWithNull<ArcheologyType>(state.selectedProject);
        /// <summary>
        /// Returns 0 when nothing is selected or the selected project has no recorded progress yet.
        /// </summary>
        public float Progress => !string.IsNullOrEmpty(state.selectedProject) ? state.projectProgress.GetOrDefault(state.selectedProject, 0) : 0;
        /// <summary>
        /// Fraction of the build time done; for example, 30 progress on a TimetoBuild of 120 gives
        /// 0.25.
        /// </summary>
        public float ProgressPercent => !string.IsNullOrEmpty(state.selectedProject) ? Progress / SelectedProject.TimetoBuild : 0f;
        public IEnumerable<ArcheologyType> CompletedProjects => state.completedProjects.Select(x => TypesManager.GetByKeyWithNull<ArcheologyType>(x));

        public ArcheologyManager(State state)
        {
            this.state = state;
            archeologyStat = TypesManager.GetByKeyWithNull<StatModifierType>("archeology-speed");
            // Hooks the city-map event so archeologist tracking is registered on whichever map
            // becomes the city map.
            SystemsManager.Instance.PubsubManager.cityMapSet += CityMapSet;
        }

        /// <summary>
        /// Must run after saved modifiers are loaded, because it reapplies each completed project's
        /// modifiers and achievements.
        /// </summary>
        public void InitAfterCaching()
        {
            // need to cache archeology earnings after saved modifiers are loaded
            foreach (var completedProject in state.completedProjects.Select(TypesManager.GetByKeyWithNull<ArcheologyType>).ToArray()) {
                if (completedProject != null) {
                    CacheCompletedProject(completedProject);
                }
            }
            CheckAchievement();
        }

        public void CityMapSet(MapInstance cityMap) {
            cityMap.ObjectsManager.RegisterComponentHandler<MapObjectComponentArcheologist>(OnArcheologistAdded, OnArcheologistRemoved);
        }

        /// <summary>
        /// Passing null clears the selection, and every tracked archeologist's upkeep then becomes
        /// empty inventories.
        /// </summary>
        public void SetSelectedProject(ArcheologyType option) {
            state.selectedProject = option?.Key;
            foreach (var archeologist in archeologists) {
                SetUpkeepToSelected(archeologist);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            var selectedProject = SelectedProject;
            // Archeologists added since the last frame get their upkeep set here rather than in
            // the add handler. This runs before the no-project return, so they get empty costs
            // when nothing is selected. Clearing the list makes this happen once per addition.
            foreach (var archeologist in newArcheologists) {
                SetUpkeepToSelected(archeologist);
            }
            newArcheologists.Clear();

            if (selectedProject == null) {
                return;
            }
            if (MapInstance.CurrentMap?.TakeoffManager?.IsInAir == true) {
                // do not record time while in the air
                return;
            }

            if (DebugSettings.Instance.fastArcheology) {
                deltaTime *= 500f;
            }

            float progress = 0f;
            // Contributions from all enabled archeologists are summed; disabled or null components
            // add nothing.
            foreach (var archeologist in archeologists) {
                if (archeologist.IsEnabledAndNotNull()) {
                    float added = StatModifiersManager.Instance.ApplyModifiers(
                        deltaTime, archeologist.MapObject, archeologyStat, archeologist.MapObject.Type.ModifierSpecifiers);
                    progress += added;
                }
            }

            if (progress > 0) {
                // The assignment stores the new total and the comparison then tests it. Example:
                // 118 plus 5 stores 123, which is more than 120 and completes the project.
                // Reaching exactly TimetoBuild does not complete it.
                if ((state.projectProgress[selectedProject.Key] = state.projectProgress.GetOrDefault(selectedProject.Key, 0) + progress)
                    > selectedProject.TimetoBuild) {
                    ProjectCompleted(selectedProject);
                }
            }
        }

        public void ProjectCompleted(ArcheologyType project) {
            // The set ignores duplicate keys, and removing the progress entry discards any
            // overshoot.
            state.completedProjects.Add(project.Key);
            state.projectProgress.Remove(project.Key);
            CacheCompletedProject(project);
            SplashMessageSystem.Instance.ShowUnlockSplash(TextUtils.GetText("unlocks.archeology-complete"), project.Name, project.Modifiers);
            PubsubManager.Instance?.DispatchConstructionTypeChanged();
            Debug.Log("Archeology complete: " + project.Key);
            AnalyticsManager.LogGenericEvent($"PlayerActions:Archeology:Complete:{project.Key}");

            // Deselecting also resets every archeologist's upkeep to empty costs.
            if (SelectedProject == project) {
                SetSelectedProject(null);
            }
            CheckAchievement();
        }

        /// <summary>
        /// Returns at the first incomplete project, so the achievement is granted only when every
        /// registered archeology type is complete; an empty type list grants it immediately.
        /// </summary>
        private void CheckAchievement() {
            var allProjects = TypesManager.Instance.GetAllEntities<ArcheologyType>();
            foreach (var project in allProjects) {
                if (!IsProjectComplete(project)) {
                    return;
                }
            }
            SystemsManager.Instance.AchievementsManager.SetAchievement("all-archeology");
        }

        public bool IsProjectComplete(ArcheologyType project)
        {
            // A null project counts as complete.
            return project == null || state.completedProjects.Contains(project.Key);
        }

        public string GetProgressText()
        {
            return TextUtils.GetPercentValueText(ProgressPercent);
        }

        List<MapObjectComponentArcheologist> archeologists = new List<MapObjectComponentArcheologist>();
        /// <summary>
        /// Archeologists that still need their upkeep set by the next Simulate.
        /// </summary>
        List<MapObjectComponentArcheologist> newArcheologists = new List<MapObjectComponentArcheologist>();

        public void OnArcheologistAdded(MapObjectComponentArcheologist comp)
        {
            archeologists.Add(comp);
            newArcheologists.Add(comp);
        }

        public void OnArcheologistRemoved(MapObjectComponentArcheologist comp)
        {
            archeologists.Remove(comp);
        }

        private void SetUpkeep(MapObjectComponentArcheologist comp, AccurateInventory upkeep, Inventory assigned)
        {
            // Null costs, including the case where no project is selected, become new empty
            // inventories.
            upkeep = upkeep?.MakeCopy() ?? new AccurateInventory();
            assigned = assigned?.MakeCopy() ?? new Inventory();
            comp.MapObject.GetComponentOfType<MapObjectComponentUpkeep>().SetNewCosts(upkeep, assigned);
        }

        private void SetUpkeepToSelected(MapObjectComponentArcheologist comp)
        {
            var project = SelectedProject;
            SetUpkeep(comp, project?.UpkeepCosts, project?.AssignedCosts);
        }

        private void CacheCompletedProject(ArcheologyType project)
        {
            // Applied to the player unit both on completion and again on every load through
            // InitAfterCaching.
            if (project.Modifiers != null) {
                ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, project.Modifiers, true, true);
            }
            if (!string.IsNullOrEmpty(project.AchievementOnBuild)) {
                SystemsManager.Instance.AchievementsManager.SetAchievement(project.AchievementOnBuild);
            }
        }

        [System.Serializable]
        public class State
        {
            public Dictionary<string, float> projectProgress;
            public HashSet<string> completedProjects;
            public string selectedProject;

            public State()
            {
                projectProgress = new Dictionary<string, float>();
                completedProjects = new HashSet<string>();
            }
        }
    }
}
