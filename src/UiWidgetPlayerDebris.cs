/*
 * Shows the rebuild panel for a player debris object: a title, the modified rebuild costs compared
 * with the shared inventory, and one button that rebuilds the object. Create instantiates the
 * prefab and calls Initialize, which reads the costs once and hands them to both the cost list and
 * the button hover. Register subscribes to timePassed, and on each tick the button's interactable
 * state is recomputed from those stored costs. A click calls Rebuild and opens the GUI of whatever
 * object it returns.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetPlayerDebris : UiWidgetBase
    {
        [SerializeField]
        protected IconTextAutoListScript costsDisplay;
        [SerializeField]
        protected TextMeshProUGUI buildingTitle;
        [SerializeField]
        protected HudButtonScript rebuildButton;

        protected MapObjectComponentPlayerDebris debris;
        /// <summary>
        /// Read once in Initialize and shared by the button check and the hover costs;
        /// UpdateButtonInteractive treats a null value as not affordable.
        /// </summary>
        protected Inventory costs;
        protected CostsContainer costsAdapter;

        public static UiWidgetPlayerDebris Create(MapObjectComponentPlayerDebris debris)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetPlayerDebris>.GetResource("Prefabs/UiWidgets", "SelectedWidgetPlayerDebrisPrefab"));
            obj.Initialize(debris);
            return obj;
        }

        public void Initialize(MapObjectComponentPlayerDebris debris)
        {
            this.debris = debris;
            this.costs = debris.GetModifiedCosts();
            // The CostsContainer is attached to this widget's own GameObject and must be
            // initialized before costsDisplay receives it.
            this.costsAdapter = this.gameObject.AddComponent<CostsContainer>();
            costsAdapter.Initialize(costs, GameUtils.SharedInventory);

            costsDisplay.Initialize(costsAdapter);
            costsDisplay.ResetDisplay();

            this.buildingTitle.text = debris.GetRebuildText();

            this.rebuildButton.Initialize(GetConstructionButtonData());

            // Sets the button state at once, so it is correct before the first timePassed event
            // arrives.
            UpdateButtonInteractive();
        }


        protected override void Register()
        {
            // Both null checks let the widget exist without a running SystemsManager; the button
            // then keeps the state set in Initialize.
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
            this.UpdateButtonInteractive();
        }

        protected void UpdateButtonInteractive()
        {
            rebuildButton.SetInteractible(costs != null && GameUtils.HasSharedCosts(costs));
        }


        protected HudButtonData GetConstructionButtonData()
        {
            // The hover list is built a single time here, and the closure below returns this same
            // list on every hover.
            var hoverData = new List<DisplayBuilderWidgetData>();
            var construction = this.debris.Construction;

            hoverData.AddTitle(construction.Name);
            hoverData.AddText(construction.Description);
            hoverData.AddCostsAndCreateCostsContainer(costs, GameUtils.SharedInventory);

            return new HudButtonData()
            {
                sprite = construction.Icon,
                complexHoverGetter = () => hoverData,
                onClick = ConstructionSelected,
            };
        }

        protected void ConstructionSelected()
        {
            var newObj = this.debris.Rebuild();
            // A null result leaves the current selection alone; otherwise the new object's GUI is
            // opened.
            if (newObj != null)
            {
                SystemsManager.Instance.SelectionManager.OpenObjectGui(newObj);
            }
        }
    }
}
