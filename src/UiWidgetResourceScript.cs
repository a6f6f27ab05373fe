/*
 * Shows a resource node: its item with the remaining amount, a bar of remaining over max, and
 * build buttons for the constructions it offers. Initialize creates button data for every build
 * option but passes only those the build manager reports as available to the button panel. A
 * no-research marker is shown when options exist but none are available. The timePassed handler
 * refreshes the count and the bar on each tick. A click builds at the resource's position and
 * rotation and opens the new object's GUI.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetResourceScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetProgressBar progressBar;
        [SerializeField]
        protected IconTextSlabScript item;
        [SerializeField]
        protected ButtonsPanelScript buildOptionsButtons;
        [SerializeField]
        protected GameObject noResearch;

        protected MapObjectComponentResource resource;
        protected IconTextSlabData resSlabData;

        protected Dictionary<ConstructionType, HudButtonData> buttonDatas;

        public static UiWidgetResourceScript Create(MapObjectComponentResource resource)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetResourceScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetResource"));
            obj.Initialize(resource);
            return obj;
        }

        public void Initialize(MapObjectComponentResource resource)
        {
            this.Unregister();

            this.resource = resource;

            resSlabData = GameUtils.CreateIconTextSlabDataFromItem(resource.Resource, resource.Remaining.ToString());
            item.Initialize(resSlabData);
            item.Refresh();

            var anyBuildOptions = false;
            // Keyed by construction type, so a type returned twice by GetBuildOptions would make
            // Dictionary.Add throw.
            buttonDatas = new Dictionary<ConstructionType, HudButtonData>();
            foreach (var o in resource.GetBuildOptions())
            {
                buttonDatas.Add(o, GetConstructionButtonData(o));
                anyBuildOptions = true;
            }

            var buttonDatasFiltered = new List<HudButtonData>();
            var shownConstructions = false;
            foreach (var kvp in buttonDatas.Where(x => ShouldShowConstruction(x.Key)))
            {
                buttonDatasFiltered.Add(kvp.Value);
                shownConstructions = true;
            }
            // For example, two options with none available show the marker; no options at all, or
            // any available option, hide it.
            noResearch.SetActive(!shownConstructions && anyBuildOptions);

            buildOptionsButtons.Initialize(buttonDatasFiltered);
            buildOptionsButtons.gameObject.SetActive(true);

            // Run once here so the bar and the count are right before the first tick.
            ProgressChanged();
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
            this.ProgressChanged();
        }


        protected void ProgressChanged()
        {
            // The slab data is changed in place, and item.Refresh pushes the new text to the
            // display.
            resSlabData.SetText(resource.Remaining.ToString());
            // Cast to float to get a fraction: 30 remaining of 120 gives 0.25.
            progressBar.Value = resource.Remaining / (float)resource.Max;
            item.Refresh();
        }


        protected HudButtonData GetConstructionButtonData(ConstructionType construction)
        {
            var hoverData = new List<DisplayBuilderWidgetData>();

            hoverData.AddTitle(construction.Name);
            hoverData.AddText(construction.Description);
            // The modified costs are read when the button data is built, and the resulting hover
            // list is reused on every hover.
            hoverData.AddCostsAndCreateCostsContainer(construction.GetModifiedCosts(), GameUtils.SharedInventory);

            return new HudButtonData()
            {
                sprite = construction.Icon,
                complexHoverGetter = () => hoverData,
                onClick = () => ConstructionSelected(construction),
            };
        }

        protected void ConstructionSelected(ConstructionType construction)
        {
            // The construction takes the resource object's center and rotation; a null result
            // leaves the selection unchanged.
            var newObj = SystemsManager.Instance.BuildManager.BuildObject(construction, resource.MapObject.MapInstance, resource.MapObject.CenterPosition, resource.MapObject.Rotation, true, null, true);


            if (newObj != null)
            {
                SystemsManager.Instance.SelectionManager.OpenObjectGui(newObj);
            }
        }

        protected bool ShouldShowConstruction(ConstructionType construction)
        {
            return SystemsManager.Instance.BuildManager.IsConstructionAvailable(construction);
        }


    }
}
