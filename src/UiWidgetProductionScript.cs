/*
 * Shows a production component's recipe, with one line per produced item and one per consumed
 * item. It also shows a recipe dropdown, a remaining-resource count for harvesters, and an
 * assigned-workers area when assigned costs exist. Initialize first unhooks the handlers, destroys
 * the old lines and then rebuilds everything and subscribes again, so it can be called repeatedly.
 * SetProduction calls it after a recipe is picked in the selection window, and AssignedChanged
 * calls it one frame later when the event names this component. OnDestroy runs ClearInit so the
 * harvester and assignment handlers do not outlive the widget.
 */
using Infrastructure;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class UiWidgetProductionScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetDropdown productionDropdown;
        [SerializeField]
        protected GameObject consumedObj;
        [SerializeField]
        protected GameObject producedObj;
        [SerializeField]
        protected GameObject arrowObj;
        [SerializeField]
        protected Transform consumedLines;
        [SerializeField]
        protected Transform producedLines;

        [SerializeField]
        protected GameObject remainingResourcesArea;
        [SerializeField]
        protected TextMeshProUGUI remainingResourcesText;

        [SerializeField]
        protected Button designateImporter;

        [SerializeField]
        protected GameObject assignedArea;
        [SerializeField]
        protected BuildingWorkerAssignWidgetScript assignedWidget;

        protected MapObjectComponentProduction prod;
        protected ProductionElement prodElement;

        public static UiWidgetProductionScript Create(MapObjectComponentProduction prod)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetProductionScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetProduction"));
            obj.Initialize(prod);
            return obj;
        }

        protected void OnDestroy()
        {
            this.ClearInit();
        }

        public void Initialize(MapObjectComponentProduction prod)
        {
            // ClearInit still sees the previous prod here, so the handler is removed from the old
            // harvester before the field is replaced.
            Unregister();
            ClearInit();

            this.prod = prod;
            prodElement = prod.ProductionElement;

            consumedLines.DestroyChildren();
            producedLines.DestroyChildren();
            var anyProduced = false;
            var anyConsumed = false;
            // Produced amounts are shown as they are and consumed amounts are negated, so a cost
            // of 2 units per cycle appears as a balance of -2.
            foreach (var kvp in prodElement.ProducedValues.UnitsPerCycle.values)
            {
                AddLine(producedLines, kvp.Key, kvp.Value, true);
                anyProduced = true;
            }
            foreach (var kvp in prodElement.CostValues.UnitsPerCycle.values)
            {
                AddLine(consumedLines, kvp.Key, -kvp.Value, false);
                anyConsumed = true;
            }
            consumedObj.SetActive(anyConsumed);
            producedObj.SetActive(anyProduced);
            // The arrow appears only when both sections exist; a recipe with outputs only shows
            // the produced block alone.
            arrowObj.SetActive(anyConsumed && anyProduced);

            if (prod is MapObjectComponentResourceHarvester harvester)
            {
                remainingResourcesArea.gameObject.SetActive(true);
                harvester.onResourceCountChanged += UpdateResourcesRemaining;
                UpdateResourcesRemaining(harvester.NearbyResourceCount);
                // Only the harvester branch touches the importer button; the else branch leaves
                // its visibility as it was.
                designateImporter.gameObject.SetActive(false);
            }
            else
            {
                remainingResourcesArea.gameObject.SetActive(false);
            }


            // True only when more than one recipe is unlocked: three recipes with one unlocked
            // give false, and two unlocked give true.
            Func<bool> multiplePossibleFunc = () => prod.ProductionTypes.Where(x => x.IsUnlocked).Count() > 1;
            var hasMultipleRecipes = prod.ProductionTypes.Count > 1;
            // The hint is set when several recipes exist but at most one is unlocked, which means
            // the dropdown is visible yet cannot be used.
            var hoverText = !multiplePossibleFunc() && hasMultipleRecipes ? TextUtils.GetText("widgets.production.change-hover") : null;
            productionDropdown.Initialize(prod.CurrentProduction.Name, hoverText, OpenProductionSelectionWindow);
            productionDropdown.SetDropdownActive(multiplePossibleFunc(), !hasMultipleRecipes);
            // With a single recipe the dropdown is hidden entirely.
            productionDropdown.gameObject.SetActive(hasMultipleRecipes);
            if (productionDropdown.IsDropdownActive)
                GameUtils.ActivateTutorial("multiple-productions");

            if (prod.AssignedCosts.IsEmpty)
            {
                assignedArea.gameObject.SetActive(false);
            }
            else
            {
                assignedArea.gameObject.SetActive(true);
                assignedWidget.Initialize(prod);
            }

            Register();
            // This event fires for any production component; AssignedChanged filters out the ones
            // that are not this widget's prod.
            PubsubManager.InstanceWithoutCreate.onAssignedChanged += AssignedChanged;
        }


        protected void AddLine(Transform parent, ItemType item, float balance, bool isProduction)
        {
            var getProduction = isProduction
                ? GetItemSendActions(item, prod.SendFromOutput)
                : GetItemSendActions(item, prod.SendFromInput);

            // A harvester's own resource is read from the nearby resource count instead of an
            // input inventory, and it gets no send actions.
            if (!isProduction
                && prod is MapObjectComponentResourceHarvester harvest
                && harvest.Resource == item)
            {
                ProductionLineScript.AddLine(parent, item, balance, x => harvest.NearbyResourceCount,
                    x => prod.ProductionElement.CostValues.unitProgress.values[x], null);
            }
            else
            {
                // Every other item reads the matching unit progress and inventory, and gets send
                // actions from the output side or the input side.
                var inventory = isProduction ? prod.OutputInventory : prod.InputInventory;
                ProductionLineScript.AddLine(parent, item, balance, isProduction ? prod.ProductionElement.ProducedValues.unitProgress : prod.ProductionElement.CostValues.unitProgress, inventory, getProduction);
            }
        }


        protected void ClearInit()
        {
            if (prod is MapObjectComponentResourceHarvester harvester)
            {
                harvester.onResourceCountChanged -= UpdateResourcesRemaining;
            }


            if (PubsubManager.InstanceWithoutCreate != null)
            {
                PubsubManager.InstanceWithoutCreate.onAssignedChanged -= AssignedChanged;
            }
        }

        protected void UpdateResourcesRemaining(int amount)
        {
            remainingResourcesText.text = TextUtils.GetText("widgets.production.remaining-res", amount);
        }

        protected void OpenProductionSelectionWindow()
        {
            SystemsManager.Instance.PanelManager.OpenProductionSelect(prod, selectedRecipe =>
            {
                SetProduction(selectedRecipe);
            });
        }

        protected void SetProduction(ITextSlabContent recipe)
        {
            // The selection window's result is cast to ProductionType, and Initialize then
            // rebuilds the whole widget for the new recipe.
            prod.MapObject.MapInstance.ProductionSystem.SetNewProduction(prod, (ProductionType)recipe);

            this.Initialize(prod);
        }

        /// <summary>
        /// The send amount is capped at the item's current count in the output inventory.
        /// </summary>
        protected override int GetMaxSendAmount(ItemType itemType)
        {
            return prod.OutputInventory.GetItemCount(itemType);
        }

        protected void AssignedChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            if (this.prod == prod)
            {
                // The rebuild is deferred one frame, so it runs after the current event dispatch
                // has returned.
                Utils.RunNextFrame(() => this.Initialize(prod));
            }
        }
    }
}
