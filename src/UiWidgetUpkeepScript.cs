/*
 * Widget that lists an upkeep component's costs. RefreshUpkeep clears the list and adds one line
 * per per-cycle cost, with send actions and the input inventory, then one line per assigned cost.
 * Initialize subscribes to production-change events, removing the handler first so repeated calls
 * leave only one. The handler refreshes only for this widget's map object, and OnDestroy
 * unsubscribes if the event manager exists.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class UiWidgetUpkeepScript : UiWidgetBase
    {
        [SerializeField]
        protected Transform upkeepList = null;

        protected MapObjectComponentUpkeep upkeep;

        public static UiWidgetUpkeepScript Create(MapObjectComponentUpkeep upkeep)
        {
            var widget = Instantiate(ResourceLoader<UiWidgetUpkeepScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetUpkeep"));
            widget.Initialize(upkeep);
            return widget;
        }

        protected void OnDestroy()
        {
            if (PubsubManager.InstanceWithoutCreate != null)
            {
                PubsubManager.InstanceWithoutCreate.onProductionChanged -= OnProductionChanged;
            }
        }

        public void Initialize(MapObjectComponentUpkeep upkeep)
        {
            Unregister();

            this.upkeep = upkeep;

            RefreshUpkeep();

            Register();

            // Removing before adding keeps a single subscription when Initialize is called several
            // times on the same widget.
            PubsubManager.Instance.onProductionChanged -= OnProductionChanged;
            PubsubManager.Instance.onProductionChanged += OnProductionChanged;
        }

        protected override void Register()
        {
        }

        protected override void Unregister()
        {
        }

        protected override int GetMaxSendAmount(ItemType itemType)
        {
            return upkeep.InputInventory.GetItemCount(itemType);
        }

        protected void RefreshUpkeep()
        {
            // Unity's overloaded equality makes this true once the component is destroyed, so an
            // event that arrives after destruction does nothing.
            if (this == null)
            {
                return;
            }

            upkeepList.DestroyChildren();
            var prd = MapInstance.CurrentMap.UpkeepSystem.GetUpkeepProductionElement(upkeep);
            foreach (var c in prd.CostValues.UnitsPerCycle.values)
            {
                var actions = GetItemSendActions(c.Key, upkeep.TrySendItem);
                var inputInventory = upkeep.InputInventory;

                // Costs are negated so they show as consumption, so 3 units per cycle shows as -3.
                ProductionLineScript.AddLine(upkeepList, c.Key, -c.Value, prd.CostValues.unitProgress, inputInventory, actions);
            }
            foreach (var c in upkeep.Map.UpkeepSystem.GetAssignedCosts(upkeep))
            {
                ProductionLineScript.AddAssignedLine(upkeepList, c.ItemType, -c.Amount);
            }
        }

        protected void OnProductionChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            if (obj == upkeep.MapObject)
            {
                RefreshUpkeep();
            }
        }
    }
}
