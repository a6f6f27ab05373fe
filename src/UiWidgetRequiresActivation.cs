/*
 * Drives the panel of an object that must be activated: it shows upfront costs, time and worker
 * counts, ongoing upkeep and a power issue note, plus progress once activation runs. Initialize
 * fills the static parts, and Register hooks the timePassed handler. On each tick the handler
 * swaps between the before-activation and ongoing object groups only when the status changes. It
 * also enables the start button only while the shared inventory covers the upfront costs, and
 * updates the progress bar while activation is ongoing. A click checks power again, then pays the
 * costs and starts activation.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class UiWidgetRequiresActivation : UiWidgetBase
    {
        [SerializeField]
        protected TextMeshProUGUI progressText;
        [SerializeField]
        protected GameObject[] beforeActivationObjects;
        [SerializeField]
        protected GameObject[] onGoingActivationObjects;
        [SerializeField]
        protected WidgetProgressBar progressWidget;
        [SerializeField]
        protected TextMeshProUGUI issueText;


        [SerializeField]
        protected Button startActivationButton;
        [SerializeField]
        protected IconTextAutoListScript upfrontCosts;
        [SerializeField]
        protected DisplayBuilderWidgetProductionArea ongoingUpkeep;
        [SerializeField]
        protected TextMeshProUGUI timeText;
        [SerializeField]
        protected TextMeshProUGUI workersText;


        protected MapObjectComponentRequiresActivation comp;
        protected CostsContainer costsAdapter;
        /// <summary>
        /// Starts at NA, so the first tick with any other status toggles the groups; a component
        /// whose status is NA itself toggles nothing.
        /// </summary>
        protected MapObjectComponentRequiresActivation.ActivationStatus lastStatus = MapObjectComponentRequiresActivation.ActivationStatus.NA;

        protected GameObject issueTextholder;

        public static UiWidgetRequiresActivation Create(MapObjectComponentRequiresActivation comp)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetRequiresActivation>.GetResource("Prefabs/UiWidgets", "SelectedWidgetRequiresActivation"));
            obj.Initialize(comp);
            return obj;
        }

        public void Initialize(MapObjectComponentRequiresActivation comp)
        {
            this.Unregister();

            this.comp = comp;

            // The issue text is shown or hidden through its parent object, so the whole holder
            // disappears when there is no issue.
            this.issueTextholder = this.issueText.transform.parent.gameObject;

            costsAdapter = this.gameObject.AddComponent<CostsContainer>();
            costsAdapter.Initialize(comp.UpfrontCosts, GameUtils.SharedInventory);
            upfrontCosts.Initialize(costsAdapter);
            upfrontCosts.ResetDisplay();

            workersText.text = TextUtils.GetText("windows.expedition-select.workers-desc", comp.ActivationProcessWorkers);
            // The original activation time is shown in cycles with at most one decimal: with
            // 60-second cycles, 450 seconds shows as 7.5 and 480 seconds as 8.
            timeText.text = TextUtils.GetText("windows.expedition-select.prep-desc", (comp.RemainingTimeToActivateOrig / GameConfig.CycleTimeInSeconds).ToString("0.#"));

            // productionValues is null, so the area shows only the upkeep costs of the activation
            // process.
            var initData = new DisplayBuilderWidgetProductionArea.InitData
            {
                productionValues = null,
                costValues = comp.ActivationProcessUpkeep,
            };
            ongoingUpkeep.InitializeDirect(initData);

            startActivationButton.SetOnClick(ActivateButtonClicked);
            string issue = null;
            if (!comp.CanActivatePowerSupply())
                issue = TextUtils.GetText("widgets.requires-activation.needs-power");
            issueText.text = issue;
            // Missing power is the only issue set here, and a null issue hides the holder.
            issueTextholder.SetActive(!string.IsNullOrEmpty(issue));

            this.Register();
        }

        protected override void Register()
        {
            if (SystemsManager.Instance != null && SystemsManager.Instance.PubsubManager != null)
                SystemsManager.Instance.PubsubManager.timePassed += TimePassed;
        }

        protected override void Unregister()
        {
            if (SystemsManager.Instance != null && SystemsManager.Instance.PubsubManager != null)
                SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
        }

        protected void TimePassed(float deltaTime, float unscaledTime)
        {
            if (lastStatus != comp.Status)
            {
                lastStatus = comp.Status;
                // Both groups are switched off first, so a status other than NotStarted or Ongoing
                // leaves neither group visible.
                foreach (var obj in beforeActivationObjects)
                {
                    obj.SetActive(false);
                }
                foreach (var obj in onGoingActivationObjects)
                {
                    obj.SetActive(false);
                }
                var toSetActive = comp.Status == MapObjectComponentRequiresActivation.ActivationStatus.NotStarted ? beforeActivationObjects
                    : comp.Status == MapObjectComponentRequiresActivation.ActivationStatus.Ongoing ? onGoingActivationObjects
                    : null;
                if (toSetActive != null)
                {
                    foreach (var obj in toSetActive)
                    {
                        obj.SetActive(true);
                    }
                }
            }


            if (comp.Status == MapObjectComponentRequiresActivation.ActivationStatus.NotStarted)
            {
                startActivationButton.interactable = GameUtils.HasSharedCosts(comp.UpfrontCosts);

                // The button's alpha follows its interactable state: 1 when the costs are
                // affordable, 0.5 when they are not.
                startActivationButton.gameObject.SetAlpha(startActivationButton.interactable ? 1 : 0.5f);
            }
            if (comp.Status == MapObjectComponentRequiresActivation.ActivationStatus.Ongoing)
            {
                progressText.text = TextUtils.GetPercentValueText(comp.ActivationProgressPercent);
                progressWidget.Value = comp.ActivationProgressPercent;
            }
        }


        protected void ActivateButtonClicked()
        {
            // Power is checked again at click time because the issue text was written only in
            // Initialize; on failure the error sound plays and nothing is paid.
            if (!comp.CanActivatePowerSupply())
            {
                AudioManager.PlayError();
                return;
            }
            comp.PayUpfrontCostsAndStartActivation();
            // The button stays visible only if the status is still NotStarted after the call, and
            // the upfront cost list copies the button's own active flag.
            startActivationButton.gameObject.SetActive(comp.Status == MapObjectComponentRequiresActivation.ActivationStatus.NotStarted);
            upfrontCosts.gameObject.SetActive(startActivationButton.gameObject.activeSelf);
        }
    }
}
