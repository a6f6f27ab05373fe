/*
 * Works out which map tiles have power and tells every power user whether all of its tiles are
 * covered. Distributors are linked in a directed graph, stored in both directions, whenever one
 * distributor's range covers every tile of another. Any change to the distributor set, or to a
 * distributor's enabled state, sets a dirty flag; the next Simulate then rebuilds everything in
 * CalculateConnected. That rebuild is a best-first search from the enabled start points: it marks
 * the tiles covered by each distributor it reaches and records each node's chosen parent in
 * powerFlow. It then updates every power user's status and raises added and removed events for the
 * links that changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class PowerSystem
    {
        protected DisabledObjectsSystem disableSystem;

        /// <summary>
        /// Every registered distributor component, whether or not it is enabled or reached; this is
        /// the candidate set that AddConnections scans.
        /// </summary>
        protected HashSet<MapObjectComponentPowerDist> powerDistributors = new HashSet<MapObjectComponentPowerDist>();
        /// <summary>
        /// Holds the owning MapObjects of the distributors, so ObjectStatusChanged and IsConnected
        /// can test an object without fetching its component.
        /// </summary>
        protected HashSet<MapObject> powerDistributorObjects = new HashSet<MapObject>();
        /// <summary>
        /// Holds the distributors reached by the last CalculateConnected; it is cleared and
        /// refilled on each rebuild.
        /// </summary>
        protected HashSet<MapObjectComponentPowerDist> activeDistributors = new HashSet<MapObjectComponentPowerDist>();
        protected HashSet<MapObjectComponentPowerDist> startPoints = new HashSet<MapObjectComponentPowerDist>();
        /// <summary>
        /// Adjacency kept twice: giver -&gt; (receiver -&gt; weight) and receiver -&gt; (giver
        /// -&gt; weight). AddConnection and RemoveConnections keep both maps mirrored, and an inner
        /// dictionary that becomes empty is dropped rather than kept.
        /// </summary>
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>> giverToReceivers = new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>>();
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>> receiverToGivers = new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>>();
        /// <summary>
        /// Maps each reached, non-start distributor to the parent that powers it; it is replaced as
        /// a whole at the end of each rebuild.
        /// </summary>
        protected Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist> powerFlow = new Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist>();

        public event Action<MapObjectComponentPowerDist, MapObjectComponentPowerDist> onDistributorConnectionAdded;
        public event Action<MapObjectComponentPowerDist, MapObjectComponentPowerDist> onDistributorConnectionRemoved;

        public IEnumerable<KeyValuePair<MapObjectComponentPowerDist, MapObjectComponentPowerDist>> PowerFlow => powerFlow;

        protected bool dirty;

        protected HashSet<MapObjectComponentNeedsPower> powerUsers = new HashSet<MapObjectComponentNeedsPower>();

        protected DisablingComponentHolder disabledComponents = new DisablingComponentHolder();
        /// <summary>
        /// Holds the "no power" warning per power-user component; the NaN argument is passed
        /// through unchanged.
        /// </summary>
        protected WarningComponentHolder<MapObjectComponentNeedsPower> warningComponents = new WarningComponentHolder<MapObjectComponentNeedsPower>(float.NaN);
        /// <summary>
        /// Per-tile coverage flags, indexed [x, y] and sized to the map when constructed; they are
        /// rebuilt from scratch in CalculateConnected.
        /// </summary>
        protected bool[,] connectedTiles;

        public PowerSystem(MapInstance map)
        {
            this.disableSystem = map.DisableSystem;

            // Starts dirty so the first Simulate computes coverage before any user status is
            // trusted.
            dirty = true;
            this.disableSystem.onObjectDisabled += ObjectStatusChanged;
            this.disableSystem.onObjectEnabled += ObjectStatusChanged;
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentPowerDist>(AddDistributorComponent, RemoveDistributorComponent);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentNeedsPower>(AddPowerUser, RemovePowerUser);

            connectedTiles = new bool[map.Size.x, map.Size.y];
        }

        public void AddDistributorComponent(MapObjectComponentPowerDist component)
        {
            powerDistributors.Add(component);
            powerDistributorObjects.Add(component.MapObject);
            if (component.IsStartPoint)
            {
                startPoints.Add(component);
            }
            // Links are built from the distributors already present, so adding components in any
            // order still ends with every pair checked once.
            AddConnections(component);
            dirty = true;
        }

        public void RemoveDistributorComponent(MapObjectComponentPowerDist component)
        {
            powerDistributors.Remove(component);
            powerDistributorObjects.Remove(component.MapObject);
            startPoints.Remove(component);
            RemoveConnections(component);
            dirty = true;
        }

        public void AddPowerUser(MapObjectComponentNeedsPower component)
        {
            powerUsers.Add(component);
            // While dirty, connectedTiles is stale; the user is left for the coming
            // CalculateConnected, which sets the status of every user.
            if (!dirty)
            {
                SetConnectionStatus(component, IsConnected(component.MapObject));
            }
        }

        public void RemovePowerUser(MapObjectComponentNeedsPower component)
        {
            powerUsers.Remove(component);
            // Drops this system's disabling entry so a removed user isn't left disabled for lack
            // of power.
            disabledComponents.RemoveDisabled(component.MapObject);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Recomputation happens at most once per Simulate call, however many changes were made
            // since the last one.
            if (dirty)
            {
                CalculateConnected();
                dirty = false;
            }
            warningComponents.Simulate(deltaTime, unscaledTime);
        }

        public bool IsConnected(MapObject obj)
        {
            // A start-point distributor counts as powered on its own, without checking its tiles.
            if (powerDistributorObjects.Contains(obj) && obj.GetComponentOfType<MapObjectComponentPowerDist>().IsStartPoint)
            {
                return true;
            }
            return IsConnected(obj.PositionCalculator);
        }

        public bool IsConnected(MapObjectPositionCalc calc)
        {
            // All tiles must be covered; one unpowered tile makes the whole object unconnected,
            // and an empty position list yields true.
            foreach (var pos in calc.gridPositions)
            {
                if (!IsConnected(pos))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsConnected(GridPosition pos)
        {
            // pos must lie inside the map size given to the constructor, or the array index
            // throws.
            return connectedTiles[pos.x, pos.y];
        }

        protected virtual void ObjectStatusChanged(MapObject obj)
        {
            // Only distributor objects change the graph's reachability; enabling or disabling a
            // plain power user needs no rebuild.
            if (powerDistributorObjects.Contains(obj))
            {
                dirty = true;
            }
        }

        protected virtual void AddConnections(MapObjectComponentPowerDist component)
        {
            foreach (var other in powerDistributors)
            {
                if (component != other)
                {
                    // The value from GetDistanceMultiplied becomes the link weight in both
                    // directions, and the search sums these weights.
                    float dist = component.MapObject.GetDistanceMultiplied(other.MapObject);

                    // Other feeds component only if every tile of component lies within other's
                    // range. The reverse test below is separate, so distributors with different
                    // ranges can end up with a one-way link.
                    bool coveredToOther = true;
                    foreach (var pos in component.MapObject.Positions)
                    {
                        if (!IsInRangeOfDist(pos.x, pos.y, other))
                        {
                            coveredToOther = false;
                            break;
                        }
                    }
                    if (coveredToOther)
                    {
                        AddConnection(other, component, dist);
                    }
                    
                    bool coveredToComponent = true;
                    foreach (var pos in other.MapObject.Positions)
                    {
                        if (!IsInRangeOfDist(pos.x, pos.y, component))
                        {
                            coveredToComponent = false;
                            break;
                        }
                    }
                    if (coveredToComponent)
                    {
                        AddConnection(component, other, dist);
                    }
                }
            }
        }

        protected virtual void RemoveConnections(MapObjectComponentPowerDist component)
        {
            // Removes the links where component is the giver, and its mirror entries on each
            // receiver, dropping any receiver whose giver map becomes empty.
            if (giverToReceivers.ContainsKey(component))
            {
                foreach (var receiver in giverToReceivers[component].Keys)
                {
                    receiverToGivers[receiver].Remove(component);
                    if (receiverToGivers[receiver].Count == 0)
                    {
                        receiverToGivers.Remove(receiver);
                    }
                }
                giverToReceivers.Remove(component);
            }

            // Does the same for the links where component is the receiver, so neither map keeps a
            // reference to the removed distributor.
            if (receiverToGivers.ContainsKey(component))
            {
                foreach (var giver in receiverToGivers[component].Keys)
                {
                    giverToReceivers[giver].Remove(component);
                    if (giverToReceivers[giver].Count == 0)
                    {
                        giverToReceivers.Remove(giver);
                    }
                }
                receiverToGivers.Remove(component);
            }
        }

        protected virtual void AddConnection(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver, float distance)
        {
            // Assigning by index overwrites the weight if the link already exists, so calling this
            // again never duplicates an edge.
            giverToReceivers.GetOrAddFunc(giver, () => new Dictionary<MapObjectComponentPowerDist, float>())[receiver] = distance;
            receiverToGivers.GetOrAddFunc(receiver, () => new Dictionary<MapObjectComponentPowerDist, float>())[giver] = distance;
        }

        protected void SetConnectedTiles(MapObjectComponentPowerDist node)
        {
            var botLeft = node.MapObject.PositionCalculator.botLeft;
            var topRight = node.MapObject.PositionCalculator.topRight;

            float range = node.Range;
            // The tile scan is limited to the object's footprint grown by the ceiling of the range
            // and clipped to the map. For example, with range 2.5 and botLeft (1,4), rounded is 3,
            // startX = max(0,-2) = 0 and startY = 1.
            int rounded = Mathf.CeilToInt(range);

            int startX = Mathf.Max(0, botLeft.x - rounded);
            int startY = Mathf.Max(0, botLeft.y - rounded);

            int endX = Mathf.Min(node.Map.Size.x - 1, topRight.x + rounded);
            int endY = Mathf.Min(node.Map.Size.y - 1, topRight.y + rounded);

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    // OR-ing keeps tiles already powered by earlier distributors; only the
                    // Array.Clear in CalculateConnected resets them.
                    connectedTiles[x, y] |= IsInRangeOfDist(x, y, node);
                }
            }
        }

        protected bool IsInRangeOfDist(int x, int y, MapObjectComponentPowerDist node)
        {
            var pos = node.MapObject.CenterPosition;
            // Measures from the tile centre (x+0.5, y+0.5) and compares squared values, inclusive
            // at the edge. For example, tile (3,0) against a centre at (1,0.5) gives 2.5² = 6.25 ≤
            // 2.5² with range 2.5, so the tile is in range.
            return MapUtils.GetDistanceSquared(x + 0.5f, y + 0.5f, pos.x, pos.y) <= node.Range * node.Range;
        }

        protected virtual void CalculateConnected()
        {
            activeDistributors.Clear();
            Array.Clear(connectedTiles, 0, connectedTiles.Length);

            var newFlow = new Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist>();

            // Holds the best parent and cost found so far for each node inserted into the heap.
            // Entries are changed in place when a cheaper route is found, so each node enters the
            // heap only once.
            var candidates = new Dictionary<MapObjectComponentPowerDist, ParentCandidate>();
            MinHeap<MapObjectComponentPowerDist, ParentCandidate.DistanceCalc> heap = new MinHeap<MapObjectComponentPowerDist, ParentCandidate.DistanceCalc>(powerDistributors.Count);

            HashSet<MapObjectComponentPowerDist> visited = new HashSet<MapObjectComponentPowerDist>();

            foreach (var point in startPoints)
            {
                // visited is still empty here, so only the enabled test filters start points; they
                // enter with zero cost and no parent.
                if (IsNodeActive(point, visited))
                {
                    var dist = new ParentCandidate.DistanceCalc(0, 0, 0);
                    heap.Insert(point, dist);
                    candidates[point] = new ParentCandidate { dist = dist };
                }
            }

            while (heap.Count > 0)
            {
                var kv = heap.ExtractMin();
                var node = kv.Key;

                var candidate = candidates[node];
                var dist = candidate.dist;

                // A node removed from the heap is settled: it is marked visited, counted active,
                // and its range is painted onto the tiles.
                visited.Add(node);
                activeDistributors.Add(node);
                SetConnectedTiles(node);

                // Start points have no parent, so they never appear as keys in newFlow.
                if (candidate.parentNode != null)
                {
                    newFlow[node] = candidate.parentNode;
                }

                if (giverToReceivers.ContainsKey(node))
                {
                    foreach (var receiverKv in giverToReceivers[node])
                    {
                        var receiver = receiverKv.Key;
                        // Settled or disabled receivers are skipped, so a node's parent can't
                        // change after the node is extracted.
                        if (IsNodeActive(receiver, visited))
                        {
                            // The new cost has three parts: this link's weight, the path total
                            // through node, and one more hop. The ordering comes from
                            // DistanceCalc.CompareTo.
                            ParentCandidate.DistanceCalc newDist = new ParentCandidate.DistanceCalc(receiverKv.Value, receiverKv.Value + dist.totalDist, dist.hops + 1);

                            var existing = candidates.GetOrDefault(receiver);
                            if (existing != null)
                            {
                                if (newDist.CompareTo(existing.dist) < 0)
                                {
                                    heap.Update(receiver, newDist);
                                    existing.parentNode = node;
                                    existing.dist = newDist;
                                }
                            }
                            else
                            {
                                heap.Insert(receiver, newDist);
                                candidates[receiver] = new ParentCandidate { parentNode = node, dist = newDist };
                            }
                        }
                    }
                }
            }
            // User status is set only after all tiles are painted, since IsConnected reads
            // connectedTiles.
            foreach (var comp in powerUsers)
            {
                var isConnected = IsConnected(comp.MapObject);
                SetConnectionStatus(comp, isConnected);
            }

            // A link whose receiver vanished, or whose parent changed, raises a removed event. A
            // changed parent therefore raises a removed event for the old link and an added event
            // for the new one, removals first.
            foreach (var kv in powerFlow)
            {
                if (!newFlow.ContainsKey(kv.Key) || newFlow[kv.Key] != kv.Value)
                {
                    DispatchConnectionRemoved(kv.Value, kv.Key);
                }
            }
            foreach (var kv in newFlow)
            {
                if (!powerFlow.ContainsKey(kv.Key) || powerFlow[kv.Key] != kv.Value)
                {
                    DispatchConnectionAdded(kv.Value, kv.Key);
                }
            }
            powerFlow = newFlow;
        }

        protected bool IsNodeActive(MapObjectComponentPowerDist node, HashSet<MapObjectComponentPowerDist> visited)
        {
            // In order for a node to be valid, a node must not be disabled, with the only exception that it can be disabled because it isn't connected up
            if (!disableSystem.IsObjectEnabled(node.MapObject) && !disableSystem.GetDisablingComponents(node.MapObject).Where(x => x != disabledComponents.GetDisablingComponent(node.MapObject)).IsEmpty())
            {
                return false;
            }
            // The node must also not have been visited yet
            if (visited.Contains(node))
            {
                // Visited nodes are already final, so rejecting them prevents relaxing links into
                // settled nodes.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Holds the search state for one node: its currently chosen parent and the cost of
        /// reaching it through that parent.
        /// </summary>
        protected class ParentCandidate
        {
            public MapObjectComponentPowerDist parentNode;
            public DistanceCalc dist;

            /// <summary>
            /// Path cost made of dist (last link weight), totalDist (sum of all link weights from a
            /// start point), hop count, and totalNotIncludingDist (the total up to the parent).
            /// </summary>
            public class DistanceCalc : IComparable<DistanceCalc>
            {
                public float dist;
                public float totalDist;
                public int hops;

                public float totalNotIncludingDist;

                public DistanceCalc(float dist, float totalDist, int hops)
                {
                    this.dist = dist;
                    this.totalDist = totalDist;
                    this.hops = hops;

                    this.totalNotIncludingDist = totalDist - dist;
                }

                /// <summary>
                /// Orders by last link and by path total. When both agree, or one ties, the answer
                /// is plain. Otherwise the criterion with the larger relative gap wins. For
                /// example, a (dist 2, total 10, prefix 8) against b (dist 4, total 9, prefix 5):
                /// distFactor = 2/4 = 0.5, lessCommonStart = 5, the extras are 5 and 4,
                /// extraPowerFactor = 0.8. Since 0.5 &lt; 0.8 it returns distComp = -1, so a ranks
                /// first.
                /// </summary>
                public int CompareTo(DistanceCalc other)
                {
                    int distComp = this.dist.CompareTo(other.dist);
                    int totalPowerComp = this.totalDist.CompareTo(other.totalDist);
                    if (distComp == totalPowerComp)
                    {
                        return distComp;
                    }
                    if (distComp == 0)
                    {
                        return totalPowerComp;
                    }
                    if (totalPowerComp == 0)
                    {
                        return distComp;
                    }
                    float distFactor = Mathf.Min(dist, other.dist) / Mathf.Max(dist, other.dist);
                    float lessCommonStart = Mathf.Min(totalNotIncludingDist, other.totalNotIncludingDist);

                    float extraPowerMain = totalDist - lessCommonStart;
                    float extraPowerOther = other.totalDist - lessCommonStart;

                    float extraPowerFactor = Mathf.Min(extraPowerMain, extraPowerOther) / Mathf.Max(extraPowerMain, extraPowerOther);

                    if (distFactor < extraPowerFactor)
                    {
                        return distComp;
                    }
                    return totalPowerComp;
                }
            }
        }

        protected void DispatchConnectionAdded(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            // The null-conditional call makes dispatching with no subscribers a no-op.
            onDistributorConnectionAdded?.Invoke(giver, receiver);
        }

        protected void DispatchConnectionRemoved(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            onDistributorConnectionRemoved?.Invoke(giver, receiver);
        }

        protected void SetConnectionStatus(MapObjectComponentNeedsPower comp, bool status)
        {
            // The connected state also controls this system's disabling entry and the
            // "powermissing" warning for the object.
            comp.SetConnectedToPower(status);
            if (status)
            {
                disabledComponents.RemoveDisabled(comp.MapObject);
                warningComponents.RemoveWarning(comp.MapObject, comp);
            }
            else
            {
                disabledComponents.AddDisabled(comp.MapObject);
                // Checks for an existing warning so repeated rebuilds of an unpowered user don't
                // stack warnings.
                if (!warningComponents.HasWarning(comp.MapObject, comp))
                {
                    warningComponents.AddWarning(comp.MapObject, comp, new MapObjectWarningData("powermissing", "warningicon_warning", delegate { return TextUtils.GetText("hud.warnings.no-power-connection.hover"); }));
                }
            }
        }
    }
}
