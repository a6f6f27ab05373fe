/*
 * Shows one objective row as a checkbox labelled with the objective's text. Initialize sets only
 * the checkbox state. The status text is first filled by RefreshObjectiveStatus.
 */
using Infrastructure;
using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo

{
    public class HudMissionObjectiveDisplay: MonoBehaviour
    {
        [SerializeField] private WidgetToggleScript checkbox;
        [SerializeField] private TextMeshProUGUI statusText;


        protected MissionSystem missionSystem;
        protected MissionType mission;
        protected MissionObjectiveBase objective;

        public void Initialize(MissionSystem missionSystem, MissionType mission, MissionObjectiveBase objective, bool complete)
        {
            this.missionSystem = missionSystem;
            this.mission = mission;
            this.objective = objective;

            checkbox.Initialize(objective.Text, complete);
        }

        /// <summary>
        /// HudMissionDisplay calls this with the completion state it got from the mission system.
        /// The status text is read again from the objective on each call.
        /// </summary>
        public void RefreshObjectiveStatus(bool complete)
        {
            checkbox.SetIsOn(complete);
            statusText.text = objective.GetStatusText();
        }
    }
}
