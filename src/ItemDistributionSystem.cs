/*
 * Links item distributors to the item receivers within their range and routes items between them.
 * The constructor registers add and remove handlers with the map's objects manager. Each handler
 * keeps two maps in step: each distributor's DistributorInfo holds its receivers, and each
 * receiver holds its distributors. Each distributor gets two callbacks at registration. One builds
 * a combined demand from the input inventories of its receivers, cached per game time. The other
 * hands arriving items out to those inventories.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ItemDistributionSystem
    {
        protected MapInstance map;
        protected TimeManager timeManager;
        /// <summary>
        /// Keyed by distributor. Its info's receivers set mirrors the receivers map below, and the
        /// add and remove handlers update both sides together.
        /// </summary>
        protected Dictionary<MapObjectComponentItemDistributor, DistributorInfo> distributors =
            new Dictionary<MapObjectComponentItemDistributor, DistributorInfo>();

        /// <summary>
        /// For each receiver, the distributors whose range covers it. A receiver with none in range
        /// still has an empty set here.
        /// </summary>
        protected Dictionary<MapObjectComponentItemReceiver, HashSet<MapObjectComponentItemDistributor>> receivers =
            new Dictionary<MapObjectComponentItemReceiver, HashSet<MapObjectComponentItemDistributor>>();


        public ItemDistributionSystem(MapInstance map, TimeManager timeManager)
        {
            this.map = map;
            this.timeManager = timeManager;
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentItemDistributor>(AddDistributor,
                RemoveDistributor);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentItemReceiver>(AddReceiver, RemoveReceiver);
        }

        public void AddDistributor(MapObjectComponentItemDistributor component)
        {
            CombinedDemandInventory demandInventory = new CombinedDemandInventory();
            // Initialize receives the two callbacks, so later demand queries and item arrivals
            // come back into this system for this distributor.
            component.Initialize(GetDemandInventory, ItemArrived);
            // The search runs over the receivers map keys, so only receivers already registered
            // are found. That is also why the indexer on the receivers map below finds each one.
            var receivers = GetReceiversInRange(component);
            distributors[component] = new DistributorInfo {demandInventory = demandInventory, receivers = receivers};
            foreach (var receiver in receivers)
            {
                this.receivers[receiver].Add(component);
            }
        }

        public void RemoveDistributor(MapObjectComponentItemDistributor component)
        {
            foreach (var receiver in distributors[component].receivers)
            {
                receivers[receiver].Remove(component);
            }

            distributors.Remove(component);
        }


        public void AddReceiver(MapObjectComponentItemReceiver component)
        {
            var distributors = GetDistributorsInRange(component);
            foreach (var distributor in distributors)
            {
                // Each distributor found came from the distributors keys, so its info already
                // exists.
                this.distributors[distributor].receivers.Add(component);
            }

            // The set found is stored as is, so it is the same set that RemoveDistributor later
            // shrinks.
            receivers[component] = distributors;
        }

        public void RemoveReceiver(MapObjectComponentItemReceiver component)
        {
            foreach (var distributor in receivers[component])
            {
                distributors[distributor].receivers.Remove(component);
            }

            receivers.Remove(component);
        }

        protected HashSet<MapObjectComponentItemReceiver> GetReceiversInRange(
            MapObjectComponentItemDistributor distributor)
        {
            HashSet<MapObjectComponentItemReceiver> res = new HashSet<MapObjectComponentItemReceiver>();
            // Distances are compared squared to skip a square root. With Range 5, r2 is 25: a
            // receiver 4 away (16) is included, one 6 away (36) is not, and one exactly 5 away is
            // included.
            var r2 = distributor.Range * distributor.Range;
            foreach (var receiver in receivers.Keys)
            {
                if (receiver.MapObject.GetDistanceSquared(distributor.MapObject) <= r2)
                {
                    res.Add(receiver);
                }
            }

            return res;
        }

        protected HashSet<MapObjectComponentItemDistributor> GetDistributorsInRange(
            MapObjectComponentItemReceiver receiver)
        {
            HashSet<MapObjectComponentItemDistributor> res = new HashSet<MapObjectComponentItemDistributor>();
            foreach (var distributor in distributors.Keys)
            {
                // The range used is each distributor's own, so a receiver is linked by the same
                // test as in GetReceiversInRange.
                float r2 = distributor.Range * distributor.Range;
                if (distributor.MapObject.GetDistanceSquared(receiver.MapObject) <= r2)
                {
                    res.Add(distributor);
                }
            }

            return res;
        }


        protected IDemandInventory GetDemandInventory(MapObjectComponentItemDistributor distributor)
        {
            var info = distributors[distributor];

            float time = timeManager.GameTime;

            // The result is cached per game time. lastUpdated starts at -1, so the first call
            // rebuilds, and later calls at the same GameTime reuse the combined demand.
            if (info.lastUpdated >= time)
            {
                return info.demandInventory;
            }

            info.lastUpdated = time;
            // A new combined inventory is built on each rebuild rather than cleared. It collects
            // the InputDemand of every IInputInventory component on every receiver in range.
            info.demandInventory = new CombinedDemandInventory();
            foreach (var receiver in info.receivers)
            {
                foreach (var inputInventory in receiver.MapObject.GetComponentsOfType<IInputInventory>())
                {
                    info.demandInventory.AddDemand(inputInventory.InputDemand);
                }
            }

            return info.demandInventory;
        }

        /// <summary>
        /// Each input inventory gets its demanded count, capped by the amount that is left. amount
        /// also decides when to stop after a whole receiver and whether to log a surplus.
        /// </summary>
        protected void ItemArrived(MapObjectComponentItemDistributor distributor, ItemType item, int amount)
        {
            foreach (var receiver in distributors[distributor].receivers)
            {
                foreach (var inputInventory in receiver.MapObject.GetComponentsOfType<IInputInventory>())
                {
                    // Example: with amount 5 and inventories wanting 3 and 4 in that order, they
                    // receive 3 and then min(4, 2) = 2, leaving amount 0.
                    int needed = Math.Min(inputInventory.InputDemand.GetItemCount(item), amount);
                    inputInventory.InputItemsArrived(item, needed);
                    amount -= needed;
                }

                // The check comes after the whole receiver, so a receiver with several input
                // inventories is always served as far as the amount allows before the loop stops.
                if (amount <= 0)
                {
                    break;
                }
            }

            // Any amount left over after the receivers is only logged as an exception.
            if (amount > 0)
            {
                Debug.LogException(new LoggedException("Construction yard received {0} but no one needs it",
                    item.Key));
            }
        }

        /// <summary>
        /// Sums several demand inventories into one view. Because they are kept in a HashSet, the
        /// same inventory added twice counts once.
        /// </summary>
        public class CombinedDemandInventory : IDemandInventory
        {
            protected HashSet<IDemandInventory> demands;

            public CombinedDemandInventory(IEnumerable<IDemandInventory> demands)
            {
                this.demands = new HashSet<IDemandInventory>(demands);
            }

            public CombinedDemandInventory()
            {
                demands = new HashSet<IDemandInventory>();
            }

            public void AddDemand(IDemandInventory add)
            {
                demands.Add(add);
            }

            public void RemoveDemand(IDemandInventory remove)
            {
                demands.Remove(remove);
            }

            public int GetItemCount(ItemType itemType)
            {
                int res = 0;
                foreach (var demand in demands)
                {
                    res += demand.GetItemCount(itemType);
                }

                return res;
            }

            public bool HasInventory(IReadOnlyInventory other)
            {
                // For each item, demands are subtracted until the wanted amount is covered.
                // Example: 5 of an item against demands 3 and 4 gives 2, then -2, so it is
                // covered. An empty other yields true, and any item left with a count above 0
                // yields false.
                foreach (var item in other)
                {
                    int count = item.Amount;
                    foreach (var demand in demands)
                    {
                        count -= demand.GetItemCount(item.ItemType);
                        if (count <= 0)
                        {
                            break;
                        }
                    }

                    if (count > 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public class DistributorInfo
        {
            public HashSet<MapObjectComponentItemReceiver> receivers;
            public CombinedDemandInventory demandInventory;
            public float lastUpdated = -1f;
        }
    }
}
