/*
 * Drives the city launch widget. Each Simulate either hides the widget while no takeoff manager is
 * known, or refreshes the weight and fuel readouts, the progress bar and the launch button's
 * enabled state. The takeoff manager comes from the current city map at Initialize and is replaced
 * whenever the pubsub cityMapSet event fires. A launch click enforces a minimum stay on the map
 * and, during an expedition, asks for confirmation before StartLaunch. A cancel click asks before
 * CancelLaunch. Two hover areas build their tooltip content on demand from the same takeoff
 * manager.
 */
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo {
    public class HudLaunchCityScript : MonoBehaviour {
        [SerializeField] private GameObject launchProgressObj;
        [SerializeField] private GameObject launchUiObj;
        [SerializeField] private WidgetProgressBar launchProgressBar;
        [SerializeField] private TextButtonSlabScript launchButton;
        [SerializeField] private TextButtonSlabScript cancelButton;
        [SerializeField] private TextMeshProUGUI weightText;
        [SerializeField] private TextMeshProUGUI fuelText;
        [SerializeField] private HoverFromDelegate hoverArea;
        [SerializeField] private HoverFromDelegate fuelHover;
        
        protected TakeoffManager takeoffManager;
        protected ItemType fuelItem;

        public void Initialize(MapManager mapManager, PubsubManager pubsub) {
            if (mapManager?.CityMap != null) {
                CityMapSet(mapManager.CityMap);
            }
            // Subscribing as well as checking directly keeps the takeoff manager current when the
            // city map is set later or replaced.
            pubsub.cityMapSet += CityMapSet;
            launchButton.Initialize(null, new UnityActions {onClick = LaunchClicked}, null);
            hoverArea.Initialize(GetLaunchHover);
            fuelHover.Initialize(GetFuelHover);
            fuelItem = TypesManager.GetByKeyWithNull<ItemType>("fuel");
            if (takeoffManager != null) {
                UpdateDisplay();
            }
            cancelButton.Initialize(null, new UnityActions {onClick = CancelClicked}, null);
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            if (takeoffManager == null) {
                launchProgressObj.SetActive(false);
                launchUiObj.SetActive(false);
                return;
            }
            UpdateDisplay();
        }
        
        protected void UpdateDisplay() {
            // Progress shows only when the countdown has started and the weight is within limits;
            // otherwise the launch controls show. If the weight goes over the limit during a
            // countdown, the launch UI returns.
            bool show = takeoffManager.IsTakeoffCountdownStarted && takeoffManager.IsWeightWithinLimits;
            launchProgressObj.SetActive(show);
            launchUiObj.SetActive(!show);

            launchProgressBar.Value = takeoffManager.TakeoffProgress;
            
            weightText.text = GameUtils.GetHaveNeedTextWithColorLimitedDigits3(takeoffManager.CarryWeight, takeoffManager.TotalWeight, true);

            int fuelHave = TakeoffManager.GetFuelHave();
            fuelText.text = GameUtils.GetHaveNeedTextWithColorLimitedDigits3(fuelHave, takeoffManager.TakeoffCosts, false);
            // Example: 40 fuel against a takeoff cost of 50 disables the button even when the
            // weight is within limits.
            launchButton.Enabled = (takeoffManager.IsWeightWithinLimits && fuelHave >= takeoffManager.TakeoffCosts);
        }

        protected void LaunchClicked() {
            // The config value counts cycles and is converted to time by cycleTime. Example: a
            // setting of 2 with a cycleTime of 600 gives 1200. After 900 in the map, 300 remain,
            // shown as "0.5" days.
            float minTimeInMap = GameConfig.Config.GetValue<float>("config.min-time-in-map") * SystemsManager.Instance.TimeManager.cycleTime;
            float inMap = SystemsManager.Instance.TimeManager.TimeInMap;
            float minTimeLeft = minTimeInMap - inMap;
            if (minTimeLeft > 0) {
                string inDays = (minTimeLeft / SystemsManager.Instance.TimeManager.cycleTime).ToString("0.#");
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.launchmintimeinmap", inDays), "error");
                return;
            }

            // In these three stages, launching needs confirmation through the "cancel-expedition"
            // window. In any other stage it starts at once.
            if (ExpeditionManager.Instance.Stage == ExpeditionManager.ExpeditionStage.Ongoing ||
                ExpeditionManager.Instance.Stage == ExpeditionManager.ExpeditionStage.Preparation ||
                ExpeditionManager.Instance.Stage == ExpeditionManager.ExpeditionStage.Complete)
            {
                PanelManagerScript.OpenYesNoWindow("cancel-expedition", proceed => {
                    if (proceed) {
                        takeoffManager.StartLaunch();
                    }
                });
            }
            else {
                takeoffManager.StartLaunch();
            }
        }

        protected void CancelClicked() {
            // Once the takeoff is in the air, cancelling is ignored without opening the window.
            if (takeoffManager.IsInAir) {
                return;
            }
            PanelManagerScript.OpenYesNoWindow(
                TextUtils.GetText("windows.yesno.cancel-takeoff.title"),
                TextUtils.GetText("windows.yesno.cancel-takeoff.text"),
                null,
                approved => {
                    // Checked again inside the callback because the takeoff may have left the
                    // ground while the window was open.
                    if (takeoffManager.IsInAir) {
                        return;
                    }
                    if (approved) {
                        takeoffManager.CancelLaunch(false);
                    }
                }
            );
        }

        protected IEnumerable<DisplayBuilderWidgetData> GetLaunchHover() {
            if (takeoffManager == null) {
                // A null result leaves the hover with nothing to show until a city map is known.
                return null;
            }
            List<DisplayBuilderWidgetData> hover = new List<DisplayBuilderWidgetData>();
            hover.AddTitle(TextUtils.GetText("widgets.launch.hover-title"));
            hover.AddText(TextUtils.GetText("widgets.launch.hover-text"));
            hover.AddSubtitle(TextUtils.GetText("widgets.launch.required-mats"));
            Inventory costsInventory = new Inventory();
            // The cost list holds only fuel at the takeoff cost, compared against the city's
            // construction inventory.
            costsInventory.AddItem(TypesManager.GetByKeyWithNull<ItemType>("fuel"), takeoffManager.TakeoffCosts);
            hover.AddCostsAndCreateCostsContainer(
                costsInventory,
                SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory
            );
            return hover;
        }

        protected IEnumerable<DisplayBuilderWidgetData> GetFuelHover() {
            if (takeoffManager == null) {
                return null;
            }
            List<DisplayBuilderWidgetData> hover = new List<DisplayBuilderWidgetData>();
            hover.AddTitle(TextUtils.GetText("items.fuel.name"));
            hover.AddText(TextUtils.GetText("items.fuel.desc"));
            // The text is filled with the takeoff cost, the fuel on hand and the global storage
            // limit for fuel, in that order.
            hover.AddText(
                TextUtils.GetText(
                    "widgets.launch.fuel-hover",
                    takeoffManager.TakeoffCosts,
                    TakeoffManager.GetFuelHave(),
                    SystemsManager.Instance.globalStorageSystem.GetGlobalLimit("fuel")
                )
            );
            return hover;
        }
        
        /// <summary>
        /// Called from Initialize and by the pubsub event. The next Simulate shows the new map's
        /// values.
        /// </summary>
        public void CityMapSet(MapInstance map) {
            takeoffManager = map.TakeoffManager;
        }
    }
}
