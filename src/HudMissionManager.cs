/*
 * Mirrors the mission system's active missions as HUD displays. Each Simulate adds displays for
 * newly active missions, removes completed ones and refreshes the objectives of the rest. Displays
 * are placed among the container's children by DisplayOrder. A new display starts minimized when
 * one of the same tutorial group is already expanded. Expanding a display, as reported through
 * MissionExpanded, minimizes the others. Removing a display can expand a collapsed one of the same
 * group.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class HudMissionManager : MonoBehaviour {
        [SerializeField] protected Transform missionDisplayParent;
        [SerializeField] protected HudMissionDisplay missionDisplayPrefab;

        protected MissionSystem missionsSystem;
        private Dictionary<MissionType, HudMissionDisplay> displayedMissions = new Dictionary<MissionType, HudMissionDisplay>();

        public void Initialize(MissionSystem missionsSystem) {
            this.missionsSystem = missionsSystem;
            missionDisplayParent.DestroyChildren();
        }
        
        public void Simulate(float deltaTime, float unscaledTime) {
            foreach (MissionType type in missionsSystem.ActiveMissions) {
                if (!displayedMissions.ContainsKey(type)) {
                    DisplayMission(type);
                }
            }
            // Iterates a copy because RemoveMission removes entries from the dictionary.
            foreach (KeyValuePair<MissionType, HudMissionDisplay> pair in displayedMissions.ToList()) {
                if (missionsSystem.IsMissionComplete(pair.Key)) {
                    RemoveMission(pair.Key);
                }
                else {
                    RefreshObjectives(pair.Value);
                }
            }
        }
        
        public void MissionExpanded(MissionType mission) {
            if (mission.CanExpandAlways) {
                return;
            }
            // Minimizes displays of both tutorial groups, skipping any mission marked
            // CanExpandAlways.
            foreach (KeyValuePair<MissionType, HudMissionDisplay> pair in displayedMissions) {
                if (mission != pair.Key && !pair.Key.CanExpandAlways) {
                    pair.Value.Minimize();
                }
            }
        }
        
        protected void RefreshObjectives(HudMissionDisplay display) {
            display.RefreshObjectiveStatus();
        }

        protected void DisplayMission(MissionType mission) {
            // True when no display of the same tutorial group is expanded. In that case the new
            // display keeps its initial state; otherwise it starts minimized.
            bool hideOtherMissionsOnExpand = displayedMissions.Values
                .Where(x => x.IsExpanded && x.Mission.IsTutorial == mission.IsTutorial)
                .IsEmpty();

            HudMissionDisplay missionDisplay = missionDisplayPrefab.InstantiateChild(missionDisplayParent);
            missionDisplay.Initialize(this, missionsSystem, mission);
            if (!hideOtherMissionsOnExpand) {
                missionDisplay.Minimize();
            }
            displayedMissions[mission] = missionDisplay;
            // Example: with children ordered 1, 3, 5, a new mission of order 4 moves to index 2,
            // giving 1, 3, 4, 5. If no higher order is found, it stays where it was instantiated.
            for (int i = 0; i < missionDisplayParent.childCount; ++i) {
                HudMissionDisplay otherDisplay = missionDisplayParent.GetChild(i).GetComponentInChildren<HudMissionDisplay>();
                if (otherDisplay != missionDisplay && otherDisplay.Mission.DisplayOrder > mission.DisplayOrder) {
                    missionDisplay.transform.SetSiblingIndex(i);
                    return;
                }
            }
        }
        
        protected void RemoveMission(MissionType mission) {
            HudMissionDisplay display = displayedMissions.GetOrDefault(mission);
            if (display != null) {
                Destroy(display.gameObject);
                displayedMissions.Remove(mission);
                    
                // A replacement is expanded only when a collapsed display of the same group
                // remains. A displayed, collapsed next mission of the removed one is preferred
                // over that display.
                HudMissionDisplay otherMission = displayedMissions
                    .Select(x => x.Value)
                    .FirstOrDefault(x => !x.IsExpanded && x.Mission.IsTutorial == mission.IsTutorial);
                if (otherMission != null) {
                    foreach (MissionType nextMission in mission.NextMissions) {
                        if (displayedMissions.ContainsKey(nextMission) && !displayedMissions[nextMission].IsExpanded) {
                            displayedMissions[nextMission].Expand();
                            return;
                        }
                    }
                    otherMission.Expand();
                }
            }
        }
    }
}
