/*
 * Builds and drives one row of a production display: an item slab with an available count, a
 * per-cycle balance text and an optional progress bar. The static AddLine overloads instantiate
 * the prefab under a parent and then call Initialize or InitializeAssigned, which store getter
 * delegates and build the slab data. The plain AddLine(parent) leaves the row uninitialized.
 * LateUpdate polls the stored getters each frame to refresh the count and progress, and does
 * nothing until an initializer has created availableData.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class ProductionLineScript : UiWidgetBase
    {
        [SerializeField] protected TextMeshProUGUI balanceText;
        [SerializeField] protected IconTextSlabScript availableSlab;
        [SerializeField] protected WidgetProgressBar progressWidget;

        /// <summary>
        /// Created by either initializer; while it is null, LateUpdate skips all refreshing.
        /// </summary>
        protected IconTextSlabData availableData;
        /// <summary>
        /// Optional pollers. When one is null, LateUpdate leaves the count text or the progress bar
        /// untouched.
        /// </summary>
        protected Func<int> getAvailable;
        protected Func<float> getProgress;

        /// <summary>
        /// Runs after every Update call in the frame, so the count and progress show values changed
        /// during that frame.
        /// </summary>
        protected void LateUpdate()
        {
            if (availableData == null)
                return;

            if (getAvailable != null)
            {
                availableData.SetText(getAvailable().ToString());
                availableSlab.Refresh();
            }

            if (getProgress != null)
                progressWidget.Value = getProgress();
        }

        /// <summary>
        /// Add a new scene instance for a line and return the component.
        /// </summary>
        public static ProductionLineScript AddLine(Transform parent)
        {
            var result = Utils.InstantiateChild(ResourceLoader<ProductionLineScript>.GetResource(
                                                    "Prefabs/UiWidgets", "ProductionSlabPrefab"),
                                                parent);

            // We do not initialize the object here, because we must always initialize it because "Start" function.
            return result;
        }

        /// <summary>
        /// Add and fully initialize a new scene instance for a line.
        /// </summary>
        public static ProductionLineScript AddLine(Transform parent, ItemType item, float balance, Func<ItemType, int> getAmount,
                                                   Func<ItemType, float> getProgress, UnityActions actions = null)
        {
            ProductionLineScript result = AddLine(parent);
            // Binds the item into parameterless closures so the row polls only its own item. A
            // null source stays null, which later hides the progress bar or leaves the count
            // blank.
            Func<int> getItemAmount = getAmount != null ? () => getAmount(item) : null as Func<int>;
            Func<float> getItemProgress = getProgress != null ? () => getProgress(item) : null as Func<float>;
            result.Initialize(item, balance, getItemAmount, getItemProgress, actions);
            return result;
        }
        
        /// <summary>
        /// Add and fully initialize a new scene instance for a line, using an inventory to get radials and availables.
        /// </summary>
        public static ProductionLineScript AddLine(Transform parent, ItemType item, float balance, AccurateInventory progress,
                                                   IReadOnlyInventory available, UnityActions actions)
        {
            // The lambdas ignore their argument and read the captured item: the count comes from
            // the available inventory and the progress from the progress inventory's values.
            return AddLine(parent, item, balance, x => GameUtils.GetItemAmount(item, available),
                           x => progress.values.GetOrDefault(item), actions);
        }

        /// <summary>
        /// Add and initialize a new scene instance for a line for assigned object.
        /// </summary>
        public static ProductionLineScript AddAssignedLine(Transform parent, ItemType item, float assigned)
        {
            ProductionLineScript result = AddLine(parent);
            result.InitializeAssigned(item, assigned);
            return result;
        }

        public void Initialize(ItemType resource, float balance, Func<int> getAvailable, Func<float> getProgress,
                               UnityActions availableActions)
        {
            this.getAvailable = getAvailable;
            this.getProgress = getProgress;

            balanceText.text = GameUtils.GetPerCycleAmountText(balance);
            
            // Without a progress source the bar is hidden here, and LateUpdate never writes to it
            // afterwards.
            if (getProgress == null)
                progressWidget.gameObject.SetActive(false);
            
            // Reads the count once right away so the slab shows a value before the first
            // LateUpdate.
            string availableText = getAvailable == null ? "" : getAvailable().ToString();
            availableData = GameUtils.CreateIconTextSlabDataFromItem(resource, availableText);
            availableSlab.Initialize(availableData, availableActions);
        }
        
        public void InitializeAssigned(ItemType resource, float assigned)
        {
            // Shows the raw assigned number instead of the per-cycle text that Initialize uses.
            balanceText.text = assigned.ToString();
            
            if (getProgress == null)
                progressWidget.gameObject.SetActive(false);
            
            // The slab gets empty text and no click actions. This method assigns no getter, so
            // LateUpdate has no count source set here.
            string availableText = "";
            availableData = GameUtils.CreateIconTextSlabDataFromItem(resource, availableText);
            availableSlab.Initialize(availableData, null);
        }
    }
}
