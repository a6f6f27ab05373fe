/*
 * Resolves one round of cart moves over a node graph supplied through InitData callbacks.
 * PerformMovements resets per-round statuses and queues every node that wants to move into some
 * exit. It resolves each still-pending node by depth-first search over destinations in priority
 * order, recording which source led to each node so that cycles can be rotated. Round-robin
 * counters persist across rounds, so normal exits and competing sources take turns.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    /***
    * Each node has a priority list of destinations, followed by normal destinations.
    * Normal destinations and sources are rotated round-robin between iterations.
    */
    public class NewConveyorMoveSystem<TNode>
    where TNode : class
    {
        public enum NodeStatus
        {
            Pending, //hasn't been iterated yet
            Calculating, //Calculating state is used to detect circular dependence.
            Free, //can receive a cart
            Blocked, //There are no carts available now, or all checked destinations are blocked
        }

        public class InitData
        {
            public Func<IEnumerable<TNode>> getAllNodes;
            public Func<TNode, IEnumerable<TNode>> getPriorityExits; //order matters
            public Func<TNode, IEnumerable<TNode>> getNormalExits; //order doesn't matter, but will be rotated
            public Func<TNode, IEnumerable<TNode>> getSources; //order doesn't matter, but WILL be rotated
            public Func<TNode, TNode, bool> wantsToMove;
            public Action<TNode, TNode> moveCart;
            public Func<TNode, bool> isNodeWithCart; //used to determine if we should check the node or not

            public Func<TNode, NewTransportCart> getCart;
            public Action<NewTransportCart, TNode> moveSavedCart;
        }

        protected InitData initData;
        protected Dictionary<TNode, NodeStatus> statuses;
        protected Dictionary<TNode, TNode> currentIteratedSources;
        protected Dictionary<TNode, int> destRoundRobin = new Dictionary<TNode, int>();
        protected Dictionary<TNode, int> srcRoundRobin = new Dictionary<TNode, int>();

        public NewConveyorMoveSystem(InitData initData)
        {
            this.initData = initData;
        }

        public void PerformMovements()
        {
            statuses = new Dictionary<TNode, NodeStatus>();
            currentIteratedSources = new Dictionary<TNode, TNode>();
            var iterationQueue = new Queue<TNode>();
            foreach (var node in initData.getAllNodes())
            {
                // A node starts Blocked if it holds a cart and Free otherwise, then becomes
                // Pending if it wants any exit; it may be queued once per such exit, and
                // duplicates are skipped because only Pending nodes are iterated.
                statuses[node] = initData.isNodeWithCart(node) ? NodeStatus.Blocked : NodeStatus.Free;

                foreach (var exit in initData.getPriorityExits(node).Concat(initData.getNormalExits(node))) //it doesn't matter what exits
                {
                    if (initData.wantsToMove(node, exit))
                    {
                        statuses[node] = NodeStatus.Pending;
                        iterationQueue.Enqueue(node);
                    }
                }
            }

            while (iterationQueue.Count > 0)
            {
                var src = iterationQueue.Dequeue();
                if (statuses[src] == NodeStatus.Pending)
                {
                    IterateSource(src);
                }
            }
        }

        protected void IterateSource(TNode src)
        {
            // Calculating marks the node as on the current search path. Destinations are
            // enumerated lazily, and the loop stops as soon as this node's status changes because
            // its cart moved or a cycle closed; if nothing changed it ends Blocked.
            statuses[src] = NodeStatus.Calculating;
            foreach (var dst in GetDestinationsByPriority(src))
            {
                AdvanceDestRobin(src, dst);

                if (initData.wantsToMove(src, dst))
                {
                    IterateConnection(src, dst);
                    if (statuses[src] != NodeStatus.Calculating)
                        break;
                }
            }

            if (statuses[src] == NodeStatus.Calculating) //if no match was found       
                statuses[src] = NodeStatus.Blocked;
        }

        protected void IterateConnection(TNode src, TNode dst)
        {
            if (statuses[dst] == NodeStatus.Pending)
            {
                // Records that dst was reached from src, building the chain walked back when a
                // cycle closes.
                currentIteratedSources[dst] = src;
                IterateSource(dst);
            }

            // dst is on the search path, so the chain from dst to src forms a cycle. Example: A to
            // B to C, then C wants A: C's cart is saved, B's cart moves into C, A's into B, and
            // the saved cart goes into A.
            if (statuses[dst] == NodeStatus.Calculating) //if it can iterate the destination further and complete the circular dependency
            {
                var currentSource = src;
                var savedCart = initData.getCart(src);
                while (!currentSource.Equals(dst))
                {
                    MoveCart(currentIteratedSources[currentSource], currentSource);
                    currentSource = currentIteratedSources[currentSource];
                }
                MoveLastCycle(savedCart, src, dst);
            }

            // dst chooses among all pending or calculating sources that want it, rotated
            // round-robin, so the cart it takes may not be src's; src then keeps searching its
            // other exits.
            if (statuses[dst] == NodeStatus.Free)
            {
                foreach (var source in GetSourcesByPriority(dst))
                {
                    MoveCart(source, dst);
                    srcRoundRobin[dst]++;
                    break;
                }
            }
        }

        protected void MoveCart(TNode src, TNode dst)
        {
            initData.moveCart(src, dst);
            statuses[src] = NodeStatus.Free;
            statuses[dst] = NodeStatus.Blocked;
        }

        protected void MoveLastCycle(NewTransportCart cart, TNode source, TNode dest)
        {
            statuses[source] = NodeStatus.Blocked;
            statuses[dest] = NodeStatus.Blocked;

            initData.moveSavedCart(cart, dest);
        }

        protected IEnumerable<TNode> GetDestinationsByPriority(TNode src)
        {
            var pri = initData.getPriorityExits(src);
            var normal = new Queue<TNode>(initData.getNormalExits(src));

            // The counter is normalised to the exit count before rotating; e.g. three normal exits
            // and a counter of 4 give 1, ordering e1, e2, e0. Priority exits always come first.
            int rr = destRoundRobin[src] = destRoundRobin.GetOrDefault(src) % Mathf.Max(1, normal.Count);
            for (int i = 0; i < rr; i++) //rotate
                normal.Enqueue(normal.Dequeue());

            return pri.Concat(normal);
        }

        protected void AdvanceDestRobin(TNode src, TNode dst)
        {
            // Every examined destination other than an InputGraphNode advances the counter,
            // priority exits included.
            if (!(dst is InputGraphNode))
                destRoundRobin[src]++;
        }

        protected IEnumerable<TNode> GetSourcesByPriority(TNode dst)
        {
            // Only sources still Pending or Calculating that want dst compete; rotation uses the
            // same normalisation as for destinations.
            var probe = new Queue<TNode>(initData.getSources(dst)
                .Where(src => (statuses[src] == NodeStatus.Pending || statuses[src] == NodeStatus.Calculating) && initData.wantsToMove(src, dst)));

            int rr = srcRoundRobin[dst] = srcRoundRobin.GetOrDefault(dst) % Mathf.Max(1, probe.Count);
            for (int i = 0; i < rr; i++) //rotate
                probe.Enqueue(probe.Dequeue());

            return probe;
        }
    }
}
