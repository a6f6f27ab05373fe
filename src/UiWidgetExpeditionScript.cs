/*
 * Selection-panel widget for an expedition building that mirrors the map's ExpeditionManager.
 * Initialize caches the manager from the component's map, shows the objects for the current stage
 * and wires the select, cancel, reward and info buttons. Every frame, Update copies the progress
 * text and percent. It re-runs the stage display only when the stage differs from lastStage. It
 * also disables the select button while the takeoff manager reports the city in the air or
 * counting down. The button handlers forward to the manager or open the selection and confirmation
 * panels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class UiWidgetExpeditionScript : UiWidgetBase
    {
        [SerializeField] protected TextMeshProUGUI selectedExpeditionText;
        [SerializeField] protected TextMeshProUGUI progressText;
        [SerializeField] protected WidgetProgressBar progressWidget;
        [SerializeField] protected Button selectExpeditionButton;
        [SerializeField] protected Button cancelButton;
        [SerializeField] protected Button selectRewardButton;
        [SerializeField] protected HudButtonScript showExpeditionDataButton;
        
        [SerializeField] protected GameObject notSelectedStageObj;
        [SerializeField] protected GameObject preparationStageObj;
        [SerializeField] protected GameObject ongoingStageObj;
        [SerializeField] protected GameObject completedStageObj;

        protected MapObjectComponentExpedition expeditionComp;
        protected ExpeditionManager expeditionManager;
        /// <summary>
        /// Stage recorded by the last ActivateStageObjects call. Update compares against it so the
        /// stage objects are toggled only when the stage changes.
        /// </summary>
        ExpeditionManager.ExpeditionStage lastStage;

        /// <summary>
        /// Creates a scene instance for the widget and initializes it with the given component.
        /// </summary>
        public static UiWidgetExpeditionScript Create(MapObjectComponentExpedition comp)
        {
            var result = Instantiate(ResourceLoader<UiWidgetExpeditionScript>.GetResource(
                                         "Prefabs/UiWidgets", "SelectedWidgetExpedition"));
            result.Initialize(comp);

            return result;
        }

        private void Update()
        {
            progressText.text = expeditionManager.GetProgressText();
            progressWidget.Value = expeditionManager.ProgressPercent;

            if (expeditionManager.Stage != lastStage)
                ActivateStageObjects();

            selectExpeditionButton.interactable = !MapInstance.CurrentMap.TakeoffManager.IsInAir &&
                                                  !MapInstance.CurrentMap.TakeoffManager.IsTakeoffCountdownStarted;
            // Dims the button to half alpha while it cannot be pressed.
            selectExpeditionButton.gameObject.SetAlpha(selectExpeditionButton.interactable ? 1f : 0.5f);
        }

        public void Initialize(MapObjectComponentExpedition comp)
        {
            expeditionComp = comp;
            expeditionManager = comp.Map.ExpeditionManager;

            ActivateStageObjects();

            // Init buttons.
            selectExpeditionButton.SetOnClick(OpenExpeditionSelection);
            cancelButton.SetOnClick(CancelExpeditionClicked);
            selectRewardButton.SetOnClick(SelectRewardClickd);

            showExpeditionDataButton.Initialize(new HudButtonData
            {
                hoverText = TextUtils.GetText("widgets.expedition.show-expedition-hover"),
                onClick = ShowExpeditionInfo,
            });
        }

        private void ActivateStageObjects()
        {
            // Simple: Activate every stage objects and then deactivate those that aren't in current stage. 
            ActivateStageObjects(notSelectedStageObj, expeditionManager.Stage == ExpeditionManager.ExpeditionStage.NotSelected);
            ActivateStageObjects(preparationStageObj, expeditionManager.Stage == ExpeditionManager.ExpeditionStage.Preparation);
            ActivateStageObjects(ongoingStageObj, expeditionManager.Stage == ExpeditionManager.ExpeditionStage.Ongoing);
            ActivateStageObjects(completedStageObj, expeditionManager.Stage == ExpeditionManager.ExpeditionStage.Complete);

            // The progress bar and the expedition name are hidden only in the NotSelected stage.
            progressWidget.gameObject.SetActive(expeditionManager.Stage != ExpeditionManager.ExpeditionStage.NotSelected);
            selectedExpeditionText.gameObject.SetActive(expeditionManager.Stage != ExpeditionManager.ExpeditionStage.NotSelected);

            // When no expedition is selected, the text keeps whatever it showed before.
            if (expeditionManager.SelectedExpedition != null)
                selectedExpeditionText.text = TextUtils.GetText("widgets.expedition.selected-expedition", expeditionManager.SelectedExpedition.Name);

            lastStage = expeditionManager.Stage;
        }

        /// <summary>
        /// Skips stage objects that are left unassigned in the prefab.
        /// </summary>
        private void ActivateStageObjects(GameObject obj, bool val)
        {
            if(obj != null)
                obj.SetActive(val);
        }

        private void OpenExpeditionSelection()
        {
            // Passes the manager's SelectExpedition method as the selection panel's callback.
            SystemsManager.Instance.PanelManager.OpenExpeditionSelect(expeditionManager.SelectExpedition);
        }

        private void CancelExpeditionClicked()
        {
            // Cancelling needs confirmation in a yes/no window; declining does nothing.
            PanelManagerScript.OpenYesNoWindow("cancel-expedition", (accept) =>
            {
                if (accept)
                    CancelExpedition();
            });
        }

        private void CancelExpedition()
        {
            expeditionManager.CancelExpedition(false);
        }

        private void SelectRewardClickd()
        {
            expeditionManager.ActivateSelectReward();
        }

        private void ShowExpeditionInfo()
        {
            // Opens the same selection panel with no callback and the current expedition.
            SystemsManager.Instance.PanelManager.OpenExpeditionSelect(null, expeditionManager.SelectedExpedition);
        }
    }
}
