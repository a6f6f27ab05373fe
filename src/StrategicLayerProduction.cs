/*
 * Shows the current production of a building as a clickable icon in the strategic view, with a
 * hover listing cost and output per cycle. It polls the production component every frame and
 * rebuilds the icon and hover only when the current production changes. A click opens a recipe
 * choice when more than one type exists and applies the choice through the map's production
 * system.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    public class StrategicLayerProduction : StrategicLayerSlabBase
    {
        [SerializeField] IconTextSlabScript productionIcon = null;
        HoverFromDelegate hover = null;
        MapObjectComponentProduction productionComponent;
        ProductionType prodType;

        private void Update()
        {
            // Polled every frame; Refresh returns early when nothing has changed.
            Refresh();
        }

        public override void Initialize(StrategicModeSlabScript slabParent)
        {
            base.Initialize(slabParent);
            var mapObj = slabParent.MapObject;

            productionComponent = mapObj.GetComponentOfType<MapObjectComponentProduction>();
            DoesHaveDisplay = productionComponent != null;
            if (!DoesHaveDisplay)
                return;

            hover = productionIcon.gameObject.AddComponent<HoverFromDelegate>();
        }

        public override void Refresh()
        {
            if (productionComponent == null)
            {
                return;
            }

            // Comparing with the last seen production avoids re-initialising the icon and hover
            // every frame.
            if (productionComponent.CurrentProduction == prodType)
            {
                return;
            }

            prodType = productionComponent.CurrentProduction;

            var iconOptions = new IconTextSlabData(productionComponent.Icon, productionComponent.Key);
            productionIcon.Initialize(iconOptions, UnityActions.CreateLeftClick(ProductionClicked));

            hover.Initialize(GetHoverData);
        }

        void ProductionClicked()
        {
            // With a single production type there is nothing to choose, so a click does nothing.
            if (productionComponent.ProductionTypes.Count > 1)
            {
                SystemsManager.Instance.PanelManager.OpenProductionSelect(productionComponent, (selectedRecipe) =>
                {
                    SetProduction(selectedRecipe);
                });
            }
        }

        private void SetProduction(ProductionType recipe)
        {
            if (recipe == null)
            {
                return;
            }
            Debug.Log("Setting new recipe: " + recipe.Key);

            productionComponent.MapObject.MapInstance.ProductionSystem.SetNewProduction(productionComponent, recipe);
            // Refreshes at once so the icon shows the new recipe without waiting for the next
            // frame.
            Refresh();
        }

        private System.Collections.Generic.IEnumerable<DisplayBuilderWidgetData> GetHoverData()
        {
            var dataList = new System.Collections.Generic.List<DisplayBuilderWidgetData>();
            DisplayBuilderGameExtensions.AddProductionArea(dataList, productionComponent.ProductionElement.CostValues.UnitsPerCycle, productionComponent.ProductionElement.ProducedValues.UnitsPerCycle);
            // Uses the same condition as ProductionClicked, so the hint appears only when a click
            // has an effect.
            if (productionComponent.ProductionTypes.Count > 1)
            {
                DisplayBuilderExtentions.AddText(dataList, TextUtils.GetText("widgets.production.click-to-change"), false);
            }
            return dataList;
        }
    }
}
