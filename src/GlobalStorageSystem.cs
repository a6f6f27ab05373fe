/*
 * Keeps a shared stock of items and a per-item capacity. Capacity is made of base limits from item
 * types that carry a global-limit component, the storage inventories of enabled map objects that
 * carry a global-storage component, and amounts added through AddGlobalCapacity. Map hooks are set
 * up only when a city map is set. Enable and disable events are queued and replayed at the start
 * of Simulate. Items added before the first Simulate are buffered and applied then. Each Simulate
 * compares stock with capacity for limited items and passes the excess, all at once or per perish
 * period, to GameUtils.RemoveCosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class GlobalStorageSystem
    {
        protected State state;

        /// <summary>
        /// Current item stock, built from state.globalInventory.
        /// </summary>
        protected Inventory globalInventory;
        public IReadOnlyInventory GlobalInventory => globalInventory;

        /// <summary>
        /// Per-item capacity, rebuilt in the constructor and from component events rather than read
        /// from State, so it only matches once storage components are registered again.
        /// </summary>
        protected Inventory globalCapacity;
        protected DisabledObjectsSystem disabledObjects;

        /// <summary>
        /// Holds every registered storage component, disabled ones included, so that enabling an
        /// object later can find the inventory to add to capacity.
        /// </summary>
        protected Dictionary<MapObject, MapObjectComponentGlobalStorage> objToStorage;

        /// <summary>
        /// An item is added when units were removed for it in a Simulate pass and cleared once its
        /// stock fits. While the excess is still waiting on a perish timer, the entry stays as it
        /// was.
        /// </summary>
        protected HashSet<ItemType> exceededCapacity = new HashSet<ItemType>();
        protected Dictionary<ItemType, ItemComponentGlobalLimit> limitedItems;

        protected DelayedAddRegister<MapObjectComponentGlobalStorage> addRegistrer;

        /// <summary>
        /// Buffers AddItem calls made before the first Simulate. It is set to null afterwards, so
        /// it is only valid while initialized is false.
        /// </summary>
        protected Inventory toAddAfterInit = new Inventory();

        /// <summary>
        /// Seconds counted toward the next unit removal for each over-capacity item, mirrored into
        /// state.perishTimers by item Id so the timers are saved.
        /// </summary>
        protected Dictionary<ItemType, float> perishTimers;

        protected bool initialized = false;

        /// <summary>
        /// Capacity changes from enable and disable events wait here until Simulate replays them in
        /// arrival order.
        /// </summary>
        protected Queue<Action> enabledDisabledActions = new Queue<Action>();

        [Serializable]
        public class State
        {
            public InventoryState globalInventory;
            /// <summary>
            /// Keyed by item type Id, because State holds ints rather than type references.
            /// </summary>
            public Dictionary<int, float> perishTimers;
            /// <summary>
            /// Per construction type Id, a list of pending free buildings, each given as the set of
            /// ints passed to AddFreeBuilding as upgrades.
            /// </summary>
            public Dictionary<int, List<HashSet<int>>> freeBuildings;
            /// <summary>
            /// The sum of deltas per construction type Id; an entry is dropped when its sum returns
            /// to zero.
            /// </summary>
            public Dictionary<int, int> maxAmountModifiers;

            public State()
            {
                globalInventory = new InventoryState();
                perishTimers = new Dictionary<int, float>();
                freeBuildings = new Dictionary<int, List<HashSet<int>>>();
                maxAmountModifiers = new Dictionary<int, int>();
            }
        }

        public GlobalStorageSystem(State state)
        {
            this.state = state;

            // A deserialized State can carry null here, so an empty dictionary is put in its place
            // before it is used.
            if (state.maxAmountModifiers == null)
            {
                state.maxAmountModifiers = new Dictionary<int, int>();
            }

            objToStorage = new Dictionary<MapObject, MapObjectComponentGlobalStorage>();

            globalInventory = new Inventory(state.globalInventory);
            globalCapacity = new Inventory(new InventoryState());

            limitedItems = new Dictionary<ItemType, ItemComponentGlobalLimit>();

            // An item type becomes limited only if it has an ItemComponentGlobalLimit, and only
            // its first such component is used. Its BaseLimit seeds that item's capacity.
            foreach (var item in TypesManager.Instance.GetAllEntities<ItemType>())
            {
                var comp = item.TypeComponents.GetComponentsOfType<ItemComponentGlobalLimit>().FirstOrDefault();
                if (comp == null)
                    continue;
                limitedItems[item] = comp;
                globalCapacity.AddItem(item, comp.BaseLimit);
            }

            if (state.perishTimers == null)
            {
                state.perishTimers = new Dictionary<int, float>();
            }

            // Id keys from the saved State are turned back into ItemType keys for use at runtime.
            perishTimers = state.perishTimers.ToDictionary(x => TypesManager.Instance.GetById<ItemType>(x.Key),
                x => x.Value);

            SystemsManager.Instance.PubsubManager.cityMapSet += CityMapSet;
        }

        /// <summary>
        /// Detaches from the previous map's disable system first, so its events no longer change
        /// capacity here. objToStorage is not cleared on a map switch.
        /// </summary>
        public void CityMapSet(MapInstance cityMap)
        {
            if (disabledObjects != null)
            {
                disabledObjects.onObjectEnabled -= ObjectEnabled;
                disabledObjects.onObjectDisabled -= ObjectDisabled;
            }

            disabledObjects = cityMap.DisableSystem;
            disabledObjects.onObjectEnabled += ObjectEnabled;
            disabledObjects.onObjectDisabled += ObjectDisabled;

            // Storage component add and remove notifications go through addRegistrer; its
            // CallHandlers runs inside Simulate.
            addRegistrer =
                new DelayedAddRegister<MapObjectComponentGlobalStorage>(AddGlobalStorageComponent, RemoveGlobalStorageComponent);
            cityMap.ObjectsManager.RegisterComponentHandler<MapObjectComponentGlobalStorage>(addRegistrer.ObjectAdded,
                addRegistrer.ObjectRemoved);
        }

        public void AddGlobalStorageComponent(MapObjectComponentGlobalStorage component)
        {
            objToStorage[component.MapObject] = component;
            // A disabled object is recorded but adds no capacity until ObjectEnabledAction runs
            // for it.
            if (disabledObjects.IsObjectEnabled(component.MapObject))
            {
                globalCapacity.AddInventory(component.GlobalStorage);
            }
        }

        public void RemoveGlobalStorageComponent(MapObjectComponentGlobalStorage component)
        {
            objToStorage.Remove(component.MapObject);
            // Capacity is subtracted only when the object is enabled, which mirrors the condition
            // under which it was added.
            if (disabledObjects.IsObjectEnabled(component.MapObject))
            {
                globalCapacity.RemoveInventory(component.GlobalStorage);
            }
        }

        public void ObjectEnabled(MapObject obj)
        {
            enabledDisabledActions.Enqueue(() => ObjectEnabledAction(obj));
        }

        public void ObjectEnabledAction(MapObject obj)
        {
            // Objects that have no registered storage component are ignored.
            var storage = objToStorage.GetOrDefault(obj);
            if (storage == null)
                return;

            globalCapacity.AddInventory(storage.GlobalStorage);
        }

        public void ObjectDisabled(MapObject obj)
        {
            enabledDisabledActions.Enqueue(() => ObjectDisabledAction(obj));
        }

        public void ObjectDisabledAction(MapObject obj)
        {
            var storage = objToStorage.GetOrDefault(obj);
            if (storage == null)
                return;

            globalCapacity.RemoveInventory(storage.GlobalStorage);
        }

        /// <summary>
        /// Order matters. Queued enable and disable changes come first, then the registrar
        /// handlers, so capacity is current before the buffered first-time adds are clamped against
        /// it and before the overflow check runs.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            while (enabledDisabledActions.Count > 0)
            {
                enabledDisabledActions.Dequeue()();
            }

            addRegistrer.CallHandlers();

            if (!initialized)
            {
                initialized = true;

                // initialized is already true here, so each buffered amount goes through the
                // capacity clamp instead of being buffered again.
                foreach (var item in toAddAfterInit)
                {
                    AddItem(item.ItemType, item.Amount);
                }

                toAddAfterInit = null;
            }

            var toRemoveInventory = new Inventory(new InventoryState());
            foreach (var item in limitedItems)
            {
                // The excess is stock minus capacity, with negative capacity counted as 0. For
                // example, stock 120 and capacity 100 give 20, and stock 120 with capacity −5
                // gives 120.
                var diff = globalInventory.GetItemCount(item.Key) - Mathf.Max(0, globalCapacity.GetItemCount(item.Key));
                if (diff > 0)
                {
                    var removeAmount = AdvancePerishTimer(item.Key, item.Value, diff, deltaTime);
                    if (removeAmount > 0)
                    {
                        toRemoveInventory.AddItem(item.Key, removeAmount);
                        exceededCapacity.Add(item.Key);
                    }
                }
                else
                {
                    // Once stock fits, the timer resets, so the next overflow starts counting from
                    // zero.
                    RemovePerishTimer(item.Key);
                    exceededCapacity.Remove(item.Key);
                }
            }

            // Removals are gathered across all limited items and applied in one call after the
            // loop.
            GameUtils.RemoveCosts(null, toRemoveInventory, false);

            SystemsManager.Instance.ModifiersManager.DoFreeConstructions(this);
            SystemsManager.Instance.ModifiersManager.DoMaxAmountBuildings(this);
        }

        /// <summary>
        /// If PerishTime is 0 or less, the whole excess is removed at once. Otherwise deltaTime
        /// accumulates, and the number of whole periods elapsed is returned while the remainder is
        /// kept. For example, PerishTime 2, a stored timer of 1.5 and deltaTime 3 give 4.5: the
        /// method returns 2 and keeps 0.5. The count depends only on elapsed time, not on diff.
        /// </summary>
        protected int AdvancePerishTimer(ItemType item, ItemComponentGlobalLimit limit, int diff, float deltaTime)
        {
            if (limit.PerishTime <= 0)
            {
                return diff;
            }

            var timer = perishTimers.GetOrDefault(item, 0);
            timer += deltaTime;
            var wholePart = Mathf.FloorToInt(timer / limit.PerishTime);
            timer -= wholePart * limit.PerishTime;

            perishTimers[item] = timer;
            state.perishTimers[item.Id] = timer;

            return wholePart;
        }

        protected void RemovePerishTimer(ItemType item)
        {
            perishTimers.Remove(item);
            state.perishTimers.Remove(item.Id);
        }

        /// <summary>
        /// Returns the amount actually added. Before the first Simulate it buffers the request and
        /// reports the full amount. For limited items the amount is clamped to the free space:
        /// capacity 100, stock 90 and a request of 25 add 10, and a full or overfull stock returns
        /// 0. Unlimited items are added in full.
        /// </summary>
        public int AddItem(ItemType itemType, int amount)
        {
            if (!initialized)
            {
                toAddAfterInit.AddItem(itemType, amount);
                return amount;
            }

            if (limitedItems.ContainsKey(itemType))
            {
                amount = Mathf.Min(amount, globalCapacity.GetItemCount(itemType) - globalInventory.GetItemCount(itemType));
                if (amount <= 0)
                {
                    return 0;
                }
            }

            globalInventory.AddItem(itemType, amount);

            return amount;
        }

        public int RemoveItem(ItemType itemType, int amount)
        {
            return globalInventory.RemoveItem(itemType, amount);
        }

        /// <summary>
        /// Unlike AddItem, this adds right away with no buffering and no clamp; any excess is
        /// handled by the next Simulate.
        /// </summary>
        public void AddInventory(IReadOnlyInventory other)
        {
            globalInventory.AddInventory(other);
        }

        public void RemoveInventory(IReadOnlyInventory other)
        {
            globalInventory.RemoveInventory(other);
        }

        /// <summary>
        /// Returns −1 for null or unlimited item types, otherwise the current capacity.
        /// </summary>
        public int GetGlobalLimit(ItemType itemType)
        {
            if (itemType == null || !limitedItems.ContainsKey(itemType))
            {
                return -1;
            }

            return globalCapacity.GetItemCount(itemType);
        }

        public int GetGlobalLimit(string itemKey)
        {
            return GetGlobalLimit(TypesManager.GetByKeyWithNull<ItemType>(itemKey));
        }

        public int GetFreeBuildingsAmount(ConstructionType constructionType)
        {
            var id = constructionType.Id;
            var list = state.freeBuildings.GetOrDefault(id);
            if (list == null)
                return 0;

            return list.Count;
        }

        /// <summary>
        /// Adds amount entries with empty upgrade sets; an amount of 0 or less adds none.
        /// </summary>
        public void AddFreeBuilding(ConstructionType constructionType, int amount)
        {
            var id = constructionType.Id;
            var list = state.freeBuildings.GetOrAddNew(id);
            for (var i = 0; i < amount; i++)
            {
                list.Add(new HashSet<int>());
            }
        }

        public void AddFreeBuilding(ConstructionType constructionType, HashSet<int> upgrades)
        {
            var id = constructionType.Id;
            var list = state.freeBuildings.GetOrAddNew(id);
            list.Add(upgrades);
        }

        /// <summary>
        /// Last in, first out. The key is removed once its list is empty, so GetFreeBuildingsAmount
        /// then reports 0. Returns null when there is no entry.
        /// </summary>
        public HashSet<int> PopFreeBuilding(ConstructionType constructionType)
        {
            var id = constructionType.Id;
            var list = state.freeBuildings.GetOrDefault(id);
            if (list == null || list.Count == 0)
                return null;

            var retVal = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            if (list.Count == 0)
                state.freeBuildings.Remove(id);
            return retVal;
        }

        /// <summary>
        /// Goes into the same inventory as storage component capacity, so callers must remove
        /// exactly what they added.
        /// </summary>
        public void AddGlobalCapacity(Inventory inventory)
        {
            globalCapacity.AddInventory(inventory);
        }

        public void RemoveGlobalCapacity(Inventory inventory)
        {
            globalCapacity.RemoveInventory(inventory);
        }

        /// <summary>
        /// Reflects the state after the last Simulate pass.
        /// </summary>
        public bool IsExceededCapacity(ItemType item)
        {
            return exceededCapacity.Contains(item);
        }

        public int GetMaxBuildingModifiers(ConstructionType constructionType)
        {
            return state.maxAmountModifiers.GetOrDefault(constructionType.Id, 0);
        }

        /// <summary>
        /// For example, a current value of 2 and a delta of −2 give 0, so the key is removed and
        /// GetMaxBuildingModifiers falls back to 0.
        /// </summary>
        public void UpdateMaxBuildingModifiers(ConstructionType constructionType, int delta)
        {
            var newMax = state.maxAmountModifiers.GetOrDefault(constructionType.Id, 0) + delta;
            if (newMax == 0)
            {
                state.maxAmountModifiers.Remove(constructionType.Id);
                return;
            }

            state.maxAmountModifiers[constructionType.Id] = newMax;
        }
    }
}
