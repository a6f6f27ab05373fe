/*
 * Maintains sumInventory as the running total of several read-only inventories. Adding an
 * inventory replays its current items and subscribes to its add and remove events. Each item
 * instance gets an update closure, stored in itemCacheInfos, that pushes only the change in amount
 * since its previous call into the sum.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class MultiInventorySystem
    {
        public class ItemInstanceInfo
        {
            /// <summary>
            /// The amount of this instance currently counted in the sum.
            /// </summary>
            public int prevAmount;
            public Action updateFunc;
        }
        
        public IReadOnlyInventory SumOfInventories => sumInventory;

        protected HashSet<IReadOnlyInventory> inventories;
        protected Inventory sumInventory;
        protected Dictionary<IReadOnlyItemInstance, ItemInstanceInfo> itemCacheInfos;

        public MultiInventorySystem(Func<ItemInstance, string> textGetter = null)
        {
            inventories = new HashSet<IReadOnlyInventory>();
            sumInventory = new Inventory(new State.InventoryState(), textGetter);
            itemCacheInfos = new Dictionary<IReadOnlyItemInstance, ItemInstanceInfo>();
        }

        public void AddInventory(IReadOnlyInventory inventory)
        {
            inventories.Add(inventory);
            foreach (IReadOnlyItemInstance itemInstance in inventory)
            {
                ItemAdded(itemInstance.ItemType.Key, itemInstance);
            }
            inventory.onItemAdded += ItemAdded;
            inventory.onItemRemoved += ItemRemoved;
        }

        /// <summary>
        /// Unsubscribes first, then subtracts each remaining instance's counted amount from the
        /// sum.
        /// </summary>
        public void RemoveInventory(IReadOnlyInventory inventory)
        {
            inventory.onItemAdded -= ItemAdded;
            inventory.onItemRemoved -= ItemRemoved;
            inventories.Remove(inventory);
            foreach (IReadOnlyItemInstance itemInstance in inventory)
            {
                ItemRemoved(itemInstance.ItemType.Key, itemInstance);
            }
        }

        protected void ItemAdded(string itemKey, IReadOnlyItemInstance itemInstance)
        {
            ItemInstanceInfo instanceInfo = new ItemInstanceInfo();
            instanceInfo.prevAmount = 0;
            // Example: prevAmount 3 and Amount 5 adds 2; if Amount then drops to 1, 4 are removed.
            // A difference of 0 takes the remove branch with 0.
            instanceInfo.updateFunc = () =>
            {
                var diff = itemInstance.Amount - instanceInfo.prevAmount;
                if (diff > 0)
                {
                    sumInventory.AddItem(itemInstance.ItemType, diff);
                }
                else
                {
                    sumInventory.RemoveItem(itemInstance.ItemType, -diff);
                }

                instanceInfo.prevAmount = itemInstance.Amount;
            };
            itemCacheInfos[itemInstance] = instanceInfo;
            itemInstance.onUpdated += instanceInfo.updateFunc;
            // Because prevAmount starts at 0, this first call adds the instance's whole current
            // amount.
            instanceInfo.updateFunc();
        }

        protected void ItemRemoved(string itemKey, IReadOnlyItemInstance itemInstance)
        {
            ItemInstanceInfo instanceInfo = itemCacheInfos[itemInstance];
            
            itemInstance.onUpdated -= instanceInfo.updateFunc;
            // Subtracts prevAmount, the amount last counted, which keeps the sum consistent even
            // if Amount has changed since.
            sumInventory.RemoveItem(itemInstance.ItemType, instanceInfo.prevAmount);
            itemCacheInfos.Remove(itemInstance);
        }
    }
}
