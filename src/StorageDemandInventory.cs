/*
 * Demand view of a storage that tracks only which item types it accepts. Each accepted type
 * reports a count of 999 and any other type reports 0. The capacity and stored-amount callbacks do
 * nothing.
 */
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    public class StorageDemandInventory : IDemandInventory
    {
        protected HashSet<ItemType> acceptedItems;
        
        public StorageDemandInventory(IEnumerable<ItemType> acceptedItems)
        {
            this.acceptedItems = new HashSet<ItemType>(acceptedItems);
        }

        public void SetCapacity(int capacity)
        { }

        public void ItemStored(int amount)
        { }

        public void ItemRemoved(int amount)
        { }

        public int GetItemCount(ItemType type)
        {
            if (!acceptedItems.Contains(type))
            {
                return 0;
            }

            return 999;
        }

        public void SetItemsStored(int amount)
        {}

        /// <summary>
        /// Set semantics mean that accepting or removing the same type again has no further effect.
        /// </summary>
        public void SetAcceptedItem(ItemType item, bool accepted)
        {
            if (accepted)
            {
                acceptedItems.Add(item);
            }
            else
            {
                acceptedItems.Remove(item);
            }
        }

        /// <summary>
        /// Checks only that each type in other is accepted, ignoring amounts; an empty other gives
        /// true.
        /// </summary>
        public bool HasInventory(IReadOnlyInventory other)
        {
            foreach (IReadOnlyItemInstance otherItem in other)
            {
                if (!acceptedItems.Contains(otherItem.ItemType))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
