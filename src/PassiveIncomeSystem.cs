/*
 * Splits per-item passive income rates across map objects with a passive-income component and pays
 * them out over time. TotalPassiveIncome holds the rate for each item. Whenever a rate, a
 * component or a component's accepted items change, RedistributeIncomeForItem clears that item's
 * share from every object and splits the rate evenly among accepting components of the highest
 * IncomePriority, or gives it to the fallback object. Simulate accumulates fractional progress per
 * object and item and delivers whole units. Component handlers are registered once the city map is
 * set through the pubsub event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PassiveIncomeSystem : BalanceAffector
    {
        [Serializable]
        public class State
        {
            public State()
            {
            }
        }

        protected State state;

        public AccurateInventory TotalPassiveIncome { get; protected set; }

        /// <summary>
        /// Raised once for each object whose share of an item changed during a redistribution.
        /// </summary>
        public event Action<MapObjectComponentPassiveIncome> onObjProductionChanged;
        /// <summary>
        /// The most recently added component flagged IsFallback. It receives an item's whole rate
        /// when no component qualifies for it.
        /// </summary>
        private MapObjectComponentPassiveIncome fallbackObject;
        /// <summary>
        /// Each object's share of the item rates. Only objects in this map are paid in Simulate.
        /// </summary>
        private Dictionary<MapObjectComponentPassiveIncome, AccurateInventory> passiveIncomePerObject = new Dictionary<MapObjectComponentPassiveIncome, AccurateInventory>();

        public PassiveIncomeSystem(State state)
        {
            this.state = state;
            TotalPassiveIncome = new AccurateInventory();
            
            SystemsManager.Instance.PubsubManager.cityMapSet += CityMapSet;
        }

        public void CityMapSet(MapInstance cityMap)
        {
            cityMap.ObjectsManager.RegisterComponentHandler<MapObjectComponentPassiveIncome>(PassiveIncomeCompAdded,
                PassiveIncomeCompRemoved);
        }

        public override AccurateInventory GetProduced()
        {
            return TotalPassiveIncome;
        }

        public AccurateInventory GetProducedByObj(MapObjectComponentPassiveIncome comp)
        {
            return passiveIncomePerObject.GetOrDefault(comp);
        }

        /// <summary>
        /// Rates are per cycle and are scaled by deltaTime / CycleTimeInSeconds. Example: a rate of
        /// 3, a 60 s cycle and a 0.5 s frame add 0.025 progress. At a progress of 2.3, 2 units are
        /// delivered and 0.3 carries over.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            foreach (KeyValuePair<MapObjectComponentPassiveIncome, AccurateInventory> pair in passiveIncomePerObject)
            {
                var comp = pair.Key;

                foreach (var incomeValue in pair.Value.values)
                {
                    var item = incomeValue.Key;
                    var progress = comp.AddItemProgress(item, incomeValue.Value * deltaTime / GameConfig.CycleTimeInSeconds);
                    if (progress >= 1)
                    {
                        int amountToPass = Mathf.FloorToInt(progress);
                        comp.AddItemProgress(item, -amountToPass);
                        AddItemToObject(comp, item, amountToPass);
                    }
                }
            }
        }

        /// <summary>
        /// amount may be negative. A resulting rate of 0 or less deletes the item, so 2 plus -5
        /// leaves no entry rather than -3. Non-global items also activate the "passive-income"
        /// tutorial.
        /// </summary>
        public void AddPassiveIncome(ItemType item, float amount)
        {
            var currentAmount = TotalPassiveIncome.values.GetOrDefault(item, 0f);
            var newIncome = currentAmount + amount;
            if (newIncome <= 0)
            {
                TotalPassiveIncome.values.Remove(item);
            }
            else
            {
                TotalPassiveIncome.values[item] = newIncome;
            }
            RedistributeIncomeForItem(item);
            PubsubManager.Instance.DispatchBalanceDirty();

            if (!item.IsGlobal)
                GameUtils.ActivateTutorial("passive-income");
        }

        private void PassiveIncomeCompAdded(MapObjectComponentPassiveIncome comp)
        {
            // The new share starts empty and is filled by redistribution.
            passiveIncomePerObject[comp] = new AccurateInventory();
            // When a fallback arrives, every item is redistributed so that income no component
            // accepted can now go to it.
            if (comp.IsFallback)
            {
                fallbackObject = comp;
                foreach (ItemType item in TotalPassiveIncome.values.Keys.ToList())
                {
                    RedistributeIncomeForItem(item);
                }
            }

            // Each item already accepted is redistributed once before the component subscribes to
            // later changes.
            foreach (ItemType itemType in comp.AcceptedItems)
            {
                AcceptedItemChanged(comp, itemType, true);
            }
            comp.onAcceptedItemChanged += AcceptedItemChanged;
        }

        private void PassiveIncomeCompRemoved(MapObjectComponentPassiveIncome comp)
        {
            // The items this object held shares of are captured before its entry is removed, then
            // redistributed among the remaining objects.
            var itemsToRedistribute = passiveIncomePerObject.GetOrDefault(comp)?.values?.Keys;

            passiveIncomePerObject.Remove(comp);
            if (comp == fallbackObject)
            {
                Utils.LogException($"Removed fallback object: {comp.MapObject.DebugName}");
                fallbackObject = null;
            }

            if (itemsToRedistribute != null)
            {
                foreach (var item in itemsToRedistribute)
                {
                    RedistributeIncomeForItem(item);
                }
            }

            comp.onAcceptedItemChanged -= AcceptedItemChanged;
        }

        /// <summary>
        /// allow is not used; redistribution reads AcceptedItems directly.
        /// </summary>
        private void AcceptedItemChanged(MapObjectComponentPassiveIncome comp, ItemType item, bool allow)
        {
            RedistributeIncomeForItem(item);
        }

        private void RedistributeIncomeForItem(ItemType item)
        {
            Debug.Log("Redistribute income from item: " + item.Key);
            var changedObjects = new HashSet<MapObjectComponentPassiveIncome>();

            foreach (KeyValuePair<MapObjectComponentPassiveIncome, AccurateInventory> pair in passiveIncomePerObject)
            {
                if (pair.Value.values.ContainsKey(item))
                {
                    pair.Value.values.Remove(item);
                    changedObjects.Add(pair.Key);
                }
            }

            var acceptingComponents = passiveIncomePerObject.Keys.Where(x => x.AcceptedItems.Contains(item)).ToList();
            var incomeForItem = TotalPassiveIncome.values.GetOrDefault(item, 0f);
            if (incomeForItem <= 0)
            {
                foreach (MapObjectComponentPassiveIncome changedComp in changedObjects)
                {
                    onObjProductionChanged?.Invoke(changedComp);
                }
                return;
            }

            // Because highestPriority starts at 0, accepting components with only negative
            // priorities never match, and the income goes to the fallback.
            int highestPriority = 0;
            foreach (MapObjectComponentPassiveIncome comp in acceptingComponents)
            {
                highestPriority = Mathf.Max(comp.IncomePriority, highestPriority);
            }

            // Example: priorities 2, 2 and 1 with a rate of 6 give the two priority-2 components 3
            // each and the third nothing.
            var objectsForIncome = acceptingComponents.Where(x => x.IncomePriority == highestPriority).ToList();
            // With neither an accepting component nor a fallback, the loop below assigns no share.
            if (objectsForIncome.Count == 0)
            {
                if (fallbackObject == null)
                {
                    Utils.LogException("No fallback object and no comp accepting item " + item.Key);
                }
                else
                {
                    objectsForIncome.Add(fallbackObject);
                }
            }
            var incomeForEach = incomeForItem / objectsForIncome.Count;
            foreach (MapObjectComponentPassiveIncome comp in objectsForIncome)
            {
                passiveIncomePerObject[comp].values[item] = incomeForEach;
                changedObjects.Add(comp);
            }

            foreach (MapObjectComponentPassiveIncome comp in changedObjects)
            {
                onObjProductionChanged?.Invoke(comp);
            }
        }

        /// <summary>
        /// Global items go straight to the player, while the rest go to the IStorageComponent on
        /// the component's own map object.
        /// </summary>
        private void AddItemToObject(MapObjectComponentPassiveIncome comp, ItemType item, int amount)
        {
            if (item.IsGlobal)
            {
                GameUtils.GivePlayerItems(item, amount, true);
            }
            else
            {
                comp.MapObject.GetComponentOfType<IStorageComponent>().AddItemToStorage(item, amount);
            }
        }
    }
}
