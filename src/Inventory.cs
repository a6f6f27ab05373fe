/*
 * Keeps item counts per item type in two places kept in step. One is a serializable InventoryState
 * keyed by type id; the other is a dictionary of ItemInstance wrappers keyed by ItemType, which
 * all lookups use. AddItem and RemoveItem update both, call the base container's delegate handler
 * when a type appears or disappears, and raise onItemCountChanged with the signed change.
 * SetItemCount, AddInventory, RemoveInventory, Clear and VerifyOnlyGlobals are built on those two
 * methods, while Multiply edits amounts directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class Inventory: ContainerBase<IReadOnlyItemInstance>, IReadOnlyInventory, IDemandInventory
    {
        /// <summary>
        /// Receives the item type and the signed change. A removal that empties a type reports
        /// minus the whole amount it had.
        /// </summary>
        public event Action<ItemType, int> onItemCountChanged;
        public IEnumerable<IReadOnlyItemInstance> Items => items.Values.Cast<IReadOnlyItemInstance>();
        public bool IsEmpty => items.Count == 0;

        public int TypesCount => items.Count;

        /// <summary>
        /// Shared instance whose AddItem and RemoveItem are rejected with a logged exception.
        /// </summary>
        public readonly static Inventory EmptyInventory = new EmptyInventoryClass();

        protected InventoryState state;

        /// <summary>
        /// Cache of wrappers over the entries in state.items. AddItem and RemoveItemInstance add
        /// and drop a type in both at once.
        /// </summary>
        protected Dictionary<ItemType, ItemInstance> items;

        protected TypesManager typesManager;

        protected Func<ItemInstance, string> textGetter;

        public Inventory(): this(new InventoryState())
        {
        }

        /// <summary>
        /// Builds one ItemInstance per saved entry, each sharing this inventory's text getter.
        /// </summary>
        public Inventory(InventoryState state, Func<ItemInstance, string> textGetter = null)
        {
            this.state = state;
            items = new Dictionary<ItemType, ItemInstance>();
            this.textGetter = textGetter;

            foreach (ItemInstanceState itemState in state.items.Values)
            {
                CacheItem(itemState);
            }
        }

        /// <summary>
        /// Like the state constructor, except that when removeNull is true it skips saved entries
        /// whose type id is not registered in TypesManager. No text getter is set here.
        /// </summary>
        public Inventory(InventoryState state, bool removeNull)
        {
            this.state = state;
            items = new Dictionary<ItemType, ItemInstance>();

            foreach (ItemInstanceState itemState in state.items.Values)
            {
                if (!removeNull || TypesManager.Instance.HasEntityId<ItemType>(itemState.typeId))
                {
                    CacheItem(itemState);
                }
            }
        }

        /// <summary>
        /// Turns the target into one add or remove of the difference. With 3 held, a target of 7
        /// adds 4 and a target of 1 removes 2; an equal target does nothing.
        /// </summary>
        public virtual void SetItemCount(ItemType itemType, int amount)
        {
            int change = amount - GetItemCount(itemType);

            if (change > 0)
            {
                AddItem(itemType, change);
            }

            if (change < 0)
            {
                RemoveItem(itemType, -change);
            }
        }

        public virtual ItemInstance AddItem(string key, int amount)
        {
            return AddItem(TypesManager.GetByKeyWithNull<ItemType>(key), amount);
        }

        public virtual ItemInstance AddItem(ItemType itemType, int amount)
        {
            // Non-positive amounts are ignored, and so are global types when the state ignores
            // globals. A null return means nothing was added.
            if (amount <= 0 || state.ignoreGlobals && itemType.IsGlobal)
            {
                return null;
            }

            // A new type gets a fresh state entry and a cached instance, and only this branch
            // reports an add to the delegate handler.
            if (!items.ContainsKey(itemType))
            {
                ItemInstanceState itemState = new ItemInstanceState(itemType.Id, amount);
                state.items[itemState.typeId] = itemState;
                ItemInstance item = CacheItem(itemState);

                delegateHandler.CallAdd(itemType.Key, item);

                onItemCountChanged?.Invoke(itemType, amount);

                return item;
            }
            else
            {
                // An existing type only has its amount raised; the delegate handler is not called
                // again.
                items[itemType].Add(amount);
                
                onItemCountChanged?.Invoke(itemType, amount);

                return items[itemType];
            }
        }

        public virtual int RemoveItem(ItemType itemType, int amount)
        {
            if (!items.ContainsKey(itemType))
            {
                return 0;
            }
            else
            {
                int amountBefore = items[itemType].Amount;

                ItemInstance item = items[itemType];
                // Add returns the new amount, which drops below zero when more is removed than is
                // held.
                int remaining = item.Add(-amount);

                // Example: with 5 held, removing 8 leaves -3, so the type is dropped, the event
                // reports -5, and the method returns 8 + -3 = 5, the amount actually removed.
                if (remaining <= 0)
                {
                    RemoveItemInstance(itemType);

                    delegateHandler.CallRemove(itemType.Key, item);

                    onItemCountChanged?.Invoke(itemType, -amountBefore);

                    return amount + remaining;
                }

                onItemCountChanged?.Invoke(itemType, -amount);

                return amount;
            }
        }

        /// <summary>
        /// True only if every type in needed is held in at least its amount; an empty needed
        /// inventory gives true.
        /// </summary>
        public bool HasInventory(IReadOnlyInventory needed)
        {
            foreach (IReadOnlyItemInstance item in needed.Items)
            {
                if (GetItemCount(item.ItemType) < item.Amount)
                {
                    return false;
                }
            }

            return true;
        }

        public ItemInstance GetItem(ItemType itemType)
        {
            if (!items.ContainsKey(itemType))
            {
                return null;
            }

            return items[itemType];
        }

        public void AddInventory(IReadOnlyInventory other)
        {
            foreach (IReadOnlyItemInstance item in other.Items)
            {
                AddItem(item.ItemType, item.Amount);
            }
        }

        public void RemoveInventory(IReadOnlyInventory other)
        {
            foreach (IReadOnlyItemInstance item in other.Items)
            {
                RemoveItem(item.ItemType, item.Amount);
            }
        }

        public int GetItemCount(string itemKey)
        {
            return GetItemCount(TypesManager.Instance.GetByKey<ItemType>(itemKey));
        }

        public int GetItemCount(ItemType itemType)
        {
            ItemInstance item = GetItem(itemType);
            if (item != null)
            {
                return item.Amount;
            }
            
            return 0;
        }

        /// <summary>
        /// Builds a new Inventory with its own state and no text getter, adding each type through
        /// AddItem so the source is left untouched.
        /// </summary>
        public Inventory MakeCopy()
        {
            Inventory inventory = new Inventory();

            foreach (ItemInstance itemInstance in Items)
            {
                inventory.AddItem(itemInstance.ItemType, itemInstance.Amount);
            }

            return inventory;
        }

        public override string ToString()
        {
            MyStringBuilder sb = new MyStringBuilder();

            foreach (ItemInstance item in items.Values)
            {
                sb.AddTextNextLine(item.ToString());
            }

            return sb.ToString();
        }

        public void Clear()
        {
            // Iterates over a snapshot list, because RemoveItem deletes entries from the
            // dictionary that Items reads.
            foreach (IReadOnlyItemInstance item in new List<IReadOnlyItemInstance>(Items))
            {
                RemoveItem(item.ItemType, item.Amount);
            }
        }

        /// <summary>
        /// Logs and then removes every non-global type. The types are collected first so the key
        /// collection is not changed while it is being enumerated.
        /// </summary>
        public void VerifyOnlyGlobals()
        {
            List<ItemType> toRemove = new List<ItemType>();

            foreach (ItemType item in items.Keys)
            {
                if (!item.IsGlobal)
                {
                    Debug.LogException(new LoggedException("Item {0} is not a global", item.Key));
                    toRemove.Add(item);
                }
            }

            foreach (ItemType item in toRemove)
            {
                RemoveItem(item, GetItemCount(item));
            }
        }

        public int CountAllItems()
        {
            return items.Values.Select(x => x.Amount).Sum();
        }

        /// <summary>
        /// Scales each amount in place and returns this same inventory. Example: 3 × 0.4 = 1.2
        /// rounds by default to 1, while 3 × 0.1 = 0.3 rounds to 0 and the type is removed.
        /// </summary>
        public Inventory Multiply(float scalar, Func<float, int> rounding = null)
        {
            if (rounding == null)
            {
                rounding = Mathf.RoundToInt;
            }

            // ToArray takes a snapshot, since RemoveItem may delete entries during the loop.
            foreach (ItemInstance item in items.Values.ToArray())
            {
                int target = rounding(item.Amount * scalar);
                if (target <= 0)
                {
                    RemoveItem(item.ItemType, item.Amount);
                }
                else
                {
                    // SetAmount writes the shared state and raises the instance's onUpdated, but
                    // not onItemCountChanged or the delegate handler.
                    item.SetAmount(target);
                }
            }
            
            return this;
        }

        public InventoryState GetState()
        {
            return state;
        }

        /// <summary>
        /// Drops the type from both the saved state and the cache so the two stay in step.
        /// </summary>
        private void RemoveItemInstance(ItemType itemType)
        {
            state.items.Remove(itemType.Id);
            items.Remove(itemType);
        }

        /// <summary>
        /// Replaces any cached instance for the same type; the new wrapper works on the given state
        /// entry.
        /// </summary>
        private ItemInstance CacheItem(ItemInstanceState itemState)
        {
            ItemInstance itemInstance = new ItemInstance(itemState, textGetter);
            items[itemInstance.ItemType] = itemInstance;
            return itemInstance;
        }

        public override IEnumerator<IReadOnlyItemInstance> GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
