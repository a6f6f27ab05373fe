/*
 * Shows what a passive-income object produces, as reported by the PassiveIncomeSystem. Initialize
 * draws the production area and subscribes to the system's production-change event, and OnDestroy
 * unsubscribes.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetPassiveIncome : UiWidgetBase
    {
        [SerializeField] protected DisplayBuilderWidgetProductionArea passiveIncomeArea;

        protected MapObjectComponentPassiveIncome comp;
        private PassiveIncomeSystem passiveIncomeSystem;

        /// <summary>
        /// Creates a scene instance for the widget and initializes it with the given component.
        /// </summary>
        public static UiWidgetPassiveIncome Create(MapObjectComponentPassiveIncome comp)
        {
            var result = Instantiate(ResourceLoader<UiWidgetPassiveIncome>.GetResource(
                "Prefabs/UiWidgets", "SelectedWidgetPassiveIncome"));
            result.Initialize(comp);

            return result;
        }

        private void OnDestroy()
        {
            // The system is null when Initialize never ran, and then there is nothing to
            // unsubscribe.
            if (passiveIncomeSystem != null)
                passiveIncomeSystem.onObjProductionChanged -= OnObjProductionChanged;
        }

        public void Initialize(MapObjectComponentPassiveIncome comp)
        {
            this.comp = comp;
            passiveIncomeSystem = SystemsManager.Instance.PassiveIncomeSystem;
            ResetProducedDisplay();
            passiveIncomeSystem.onObjProductionChanged += OnObjProductionChanged;
        }

        private void ResetProducedDisplay()
        {
            var producedValues = passiveIncomeSystem.GetProducedByObj(comp);
            // Rebuilds the whole area with this object's production values and no cost values.
            var displayInitData = new DisplayBuilderWidgetProductionArea.InitData
            {
                productionValues = producedValues,
                costValues = null,
            };
            passiveIncomeArea.InitializeDirect(displayInitData);
        }

        private void OnObjProductionChanged(MapObjectComponentPassiveIncome comp)
        {
            // The event carries a component argument, and only changes for this widget's own
            // component trigger a redraw.
            if (comp == this.comp)
                ResetProducedDisplay();
        }
    }
}
