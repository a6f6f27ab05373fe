/*
 * Shows the HUD card for one mission: title, optional background colour, texts, and one row per
 * objective, with complete and skip controls. RefreshObjectiveStatus asks the mission system about
 * each objective and updates the rows. It then shows the complete button when expanded, or the
 * completed marker when minimized. The skip area appears only for an unfinished tutorial mission
 * while the card is expanded. Clicking the card toggles between minimized and expanded, and Expand
 * tells the manager which mission was expanded.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Infrastructure;
using TMPro;
using System.Collections.Generic;

namespace RalsaNo
{
    public class HudMissionDisplay : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] protected TextMeshProUGUI title;
        [SerializeField] protected HudMissionTextsPanel missionTexts;
        [SerializeField] protected Transform objectivesContainer;
        [SerializeField] protected TextButtonSlabScript completeButton;
        [SerializeField] protected GameObject completedMarker;
        [SerializeField] protected Button skipButton;
        [SerializeField] protected GameObject skipArea;
        [SerializeField] protected Image background;
        [SerializeField] protected HudMissionObjectiveDisplay objectivePrefab;
        [SerializeField] protected Button minimizeButton;
        [SerializeField] protected Button expandButton;
        [SerializeField] protected GameObject[] minimizeHideObjects;

        public bool IsExpanded { get; private set; }

        protected MissionSystem missionSystem;
        protected MissionType mission;
        protected HudMissionManager missionDisplayManager;

        public Dictionary<MissionObjectiveBase, HudMissionObjectiveDisplay> displayedObjectives = new();

        public MissionType Mission => mission;

        public void Initialize(HudMissionManager missionDisplayManager, MissionSystem missionSystem, MissionType mission)
        {
            this.missionSystem = missionSystem;
            this.mission = mission;

            title.text = mission.Name;

            this.missionDisplayManager = missionDisplayManager;

            // Color.clear means no custom colour, so the background keeps its prefab colour.
            if(mission.DisplayColor != Color.clear)
            {
                background.color = mission.DisplayColor;
            }

            missionTexts.Initialize(mission);

            // Old rows are destroyed first, and each new row is recorded in displayedObjectives so
            // that refreshes can reach it.
            objectivesContainer.DestroyChildren();
            foreach (var objective in mission.Objectives)
            {
                var display = objectivesContainer.InstantiateChild(objectivePrefab);
                var complete = missionSystem.IsObjectiveComplete(mission, objective.Key);
                display.Initialize(missionSystem, mission, objective, complete);
                displayedObjectives[objective] = display;
            }

            // The complete button stays hidden until RefreshObjectiveStatus finds every objective
            // complete.
            completeButton.Initialize(null, UnityActions.CreateLeftClick(CompleteClicked), null);
            completeButton.gameObject.SetActive(false);

            skipButton.SetOnClick(SkipClicked);

            minimizeButton.SetOnClick(Minimize);
            expandButton.SetOnClick(Expand);

            IsExpanded = true;
            expandButton.gameObject.SetActive(false);
        }

        public void RefreshObjectiveStatus()
        {
            // Starts as true, so a mission with no objectives counts as complete. Any incomplete
            // objective turns it false, but every row is still refreshed.
            bool complete = true;
            foreach (var objectiveDisplay in displayedObjectives)
            {
                var objComplete = missionSystem.IsObjectiveComplete(mission, objectiveDisplay.Key.Key);

                if (!objComplete) complete = false;
                objectiveDisplay.Value.RefreshObjectiveStatus(objComplete);
            }

            completeButton.gameObject.SetActive(IsExpanded & complete);

            completedMarker.SetActive(!IsExpanded && complete);
            skipArea.SetActive(mission.IsTutorial && IsExpanded && !complete);
        }


        /// <summary>
        /// Ignored while the city is in the air. The mission is finalized with false, whereas
        /// SkipClicked passes true.
        /// </summary>
        private void CompleteClicked()
        {
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            missionSystem.FinalizeMission(mission, false);

            AudioManager.PlayClipAtCamera("mission-complete-clicked");
        }

        private void SkipClicked()
        {
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            // Finalizes the mission only if the player confirms in the yes/no window.
            PanelManagerScript.OpenYesNoWindow("skip-tutorial-task", (val) =>
            {
                if (val)
                {
                    missionSystem.FinalizeMission(mission, true);
                }
            }, "skip-tutorial-task");
        }

        /// <summary>
        /// Hides the listed objects and swaps the minimize button for the expand button. The
        /// refresh then moves the completion cue from the button to the marker.
        /// </summary>
        public void Minimize()
        {
            foreach (var item in minimizeHideObjects)
            {
                item.SetActive(false);
            }

            minimizeButton.gameObject.SetActive(false);
            expandButton.gameObject.SetActive(true);
            IsExpanded = false;
            RefreshObjectiveStatus();
        }

        public void Expand()
        {
            foreach (var item in minimizeHideObjects)
            {
                item.SetActive(true);
            }

            minimizeButton.gameObject.SetActive(true);
            expandButton.gameObject.SetActive(false);
            IsExpanded = true;
            RefreshObjectiveStatus();
            missionDisplayManager.MissionExpanded(mission);
        }

        /// <summary>
        /// A left click toggles the card's state; other mouse buttons do nothing.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (IsExpanded)
                {
                    Minimize();
                }
                else
                {
                    Expand();
                }
            }
        }
    }
}
