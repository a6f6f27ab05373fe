/*
 * Mirrors the counts of a chosen set of item types from a read-only inventory into its own
 * ItemInstance objects and exposes them as read-only items. It hooks the inventory's add and
 * remove events lazily. CheckRegisterNeeded attaches them when the first handler is added to
 * either of its own events and detaches them after the last one is removed. On attach it re-reads
 * every count. While attached, ItemAdded follows later amount changes of an added item through its
 * onUpdated event, and ItemRemoved zeroes the mirror.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class ItemContainerWithMonitoring : IContainer<IReadOnlyItemInstance>
    {
        protected IReadOnlyInventory monitoredInventory;
        /// <summary>
        /// True exactly while ItemAdded and ItemRemoved are attached to the inventory. Only
        /// CheckRegisterNeeded changes it.
        /// </summary>
        protected bool registered = false;
        /// <summary>
        /// A HashSet stores a handler added twice only once, so a single removal drops it. Only the
        /// sizes of these sets decide whether the inventory is hooked.
        /// </summary>
        protected HashSet<System.Action<string, IReadOnlyItemInstance>> _onItemAdded = new HashSet<System.Action<string, IReadOnlyItemInstance>>();
        protected HashSet<System.Action<string, IReadOnlyItemInstance>> _onItemRemoved = new HashSet<System.Action<string, IReadOnlyItemInstance>>();
        public event System.Action<string, IReadOnlyItemInstance> onItemAdded
        {
            add
            {
                _onItemAdded.Add(value);
                // Rechecking after every add and remove makes the first subscriber attach to the
                // inventory and the last removal detach from it.
                CheckRegisterNeeded();
            }
            remove
            {
                _onItemAdded.Remove(value);
                CheckRegisterNeeded();
            }
        }
        public event System.Action<string, IReadOnlyItemInstance> onItemRemoved
        {
            add
            {
                _onItemRemoved.Add(value);
                CheckRegisterNeeded();
            }
            remove
            {
                _onItemRemoved.Remove(value);
                CheckRegisterNeeded();
            }
        }

        /// <summary>
        /// One mirror per type passed to the constructor. Item types missing here are ignored by
        /// ItemAdded and ItemRemoved.
        /// </summary>
        protected Dictionary<ItemType, ItemInstance> items = new Dictionary<ItemType, ItemInstance>();

        public ItemContainerWithMonitoring(IReadOnlyInventory monitoredInventory, IEnumerable<ItemType> itemTypes)
        {
            this.monitoredInventory = monitoredInventory;
            foreach (var it in itemTypes)
            {
                // Takes a snapshot of the count at construction. It is only re-read once a
                // listener attaches. A type listed twice keeps a single entry because the indexer
                // overwrites it.
                items[it] = new ItemInstance(new ItemInstanceState(it.Id, monitoredInventory.GetItemCount(it)));
            }
        }

        public IEnumerator<IReadOnlyItemInstance> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected void ItemAdded(string key, IReadOnlyItemInstance item)
        {
            // When the lookup gives null, the item's type is not tracked and the event is ignored.
            var myInstance = items.GetOrDefault(item.ItemType);
            if (myInstance != null)
            {
                // The closure captures both instances, so each later update of the inventory's
                // item copies its current amount into the mirror.
                System.Action refreshAction = () => myInstance.SetAmount(item.Amount);
                item.onUpdated += refreshAction;

                myInstance.SetAmount(item.Amount);
            }
        }

        protected void ItemRemoved(string key, IReadOnlyItemInstance item)
        {
            var myInstance = items.GetOrDefault(item.ItemType);
            if (myInstance != null)
            {
                // A removed item means a count of zero, so the inventory is not queried.
                myInstance.SetAmount(0);
            }
        }

        protected void CheckRegisterNeeded()
        {
            if (registered)
            {
                if (_onItemAdded.Count == 0 && _onItemRemoved.Count == 0)
                {
                    monitoredInventory.onItemAdded -= ItemAdded;
                    monitoredInventory.onItemRemoved -= ItemRemoved;
                    registered = false;
                }
            }
            else
            {
                if (_onItemAdded.Count > 0 || _onItemRemoved.Count > 0)
                {
                    monitoredInventory.onItemAdded += ItemAdded;
                    monitoredInventory.onItemRemoved += ItemRemoved;
                    registered = true;
                    // Counts may have changed while detached, so every mirror is refreshed right
                    // after attaching.
                    RefreshValues();
                }
            }
        }

        protected void RefreshValues()
        { 
            foreach (var tpl in items)
            {
                // Copies the inventory's current count for each tracked type.
                tpl.Value.SetAmount(monitoredInventory.GetItemCount(tpl.Key));
            }
        }
    }
}
