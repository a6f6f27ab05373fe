using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class NewTransportGraphManager
    {
        public event Action<IConveyorMoveNode> onNodeRemoved;
        private MapInstance map;

        // dictionary contains every node as key and the nodes that flow from it as values
        private Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>> graph;

        // dictionary contains every node as key and the nodes that flow to it as values
        private Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>> reverseGraph;

        // dictionary that contains every position that has nodes, and the nodes that are on that position. 
        // used to efficiently update graph when adding or removing conveyors
        private Dictionary<GridPosition, HashSet<IConveyorMoveNode>> posToNodes;

        // set that contains all nodes. used to efficiently iterate all nodes

        private HashSet<IConveyorMoveNode> allNodes;


        // contains all nodes that have a destination set, but the destination doesn't exist yet
        private Dictionary<GridPosition, HashSet<IConveyorMoveNode>> destinationPosToSrcNodes;

        // contains all positions that a node has a destination assigned, but no nodes on the destination position
        private Dictionary<IConveyorMoveNode, HashSet<GridPosition>> srcNodeToDestinationPos;
        
        // contains all inputs. inputs require special handling because they are reversed on paste
        private Dictionary<GridPosition, HashSet<InputGraphNode>> inputs;

        private DelayedAddRegister<IConveyorMoveNode> nodesAdder;
        
        public IEnumerable<IConveyorMoveNode> AllNodes
        {
            get { return allNodes; }
        }

        public RailConnectionsManager RailConnectionsManager { get; protected set; }

        private List<KeyValuePair<GridPosition, GridPosition>> changedRailDirections =
            new List<KeyValuePair<GridPosition, GridPosition>>();

        // this is set to true if any changes were made to the graph.
        private bool graphDirty = true;

        // used to determine when the setting was changed between frames.
        private bool prevAllowWarnings = true;
        private Dictionary<MapObject, MapObjectComponentWarning> warnings = new Dictionary<MapObject, MapObjectComponentWarning>();

        public NewTransportGraphManager(MapInstance map)
        {
            this.map = map;
            graph = new Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>>();
            reverseGraph = new Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>>();
            posToNodes = new Dictionary<GridPosition, HashSet<IConveyorMoveNode>>();

            destinationPosToSrcNodes = new Dictionary<GridPosition, HashSet<IConveyorMoveNode>>();
            srcNodeToDestinationPos = new Dictionary<IConveyorMoveNode, HashSet<GridPosition>>();

            inputs = new Dictionary<GridPosition, HashSet<InputGraphNode>>();

            allNodes = new HashSet<IConveyorMoveNode>();

            RailConnectionsManager = new RailConnectionsManager();

            nodesAdder = new DelayedAddRegister<IConveyorMoveNode>(AddTransportComponent, RemoveTransportComponent);

            map.ObjectsManager.RegisterComponentHandler<IConveyorMoveNode>(nodesAdder.ObjectAdded,
                nodesAdder.ObjectRemoved);
        }

        public void Simulate(float deltaTime)
        {
            // Pending adds and removals are applied before rail direction changes, so those
            // changes see the current nodes.
            nodesAdder.CallHandlers();

            // Direction changes are queued by ChangeRailDirection and applied once per frame here.
            foreach (var kvp in changedRailDirections)
            {
                AddRailDirectionInternal(kvp.Key, kvp.Value);
                graphDirty = true;
            }

            changedRailDirections.Clear();

            // update only if graph changes or the settings was toggled this frame
            bool allowWarnings = SettingsWindowScript.IsDisconnectedRailWarnings;

            // Warnings are rebuilt only when the graph changed or the setting flipped since the
            // previous frame.
            if (graphDirty || prevAllowWarnings != allowWarnings)
            {
                graphDirty = false;

                CheckAndAddWarnings(allowWarnings);

                prevAllowWarnings = allowWarnings;
            }
        }

        public bool DoesPosHaveTransportNode(GridPosition pos)
        {
            if (!posToNodes.ContainsKey(pos))
            {
                return false;
            }

            return posToNodes[pos].Count > 0;
        }

        public IEnumerable<IConveyorMoveNode> GetSources(IConveyorMoveNode node)
        {
            // Returns null rather than an empty sequence when the node has no sources;
            // GetDestinations behaves the same way.
            return reverseGraph.GetOrDefault(node);
        }

        public IEnumerable<IConveyorMoveNode> GetDestinations(IConveyorMoveNode node)
        {
            return graph.GetOrDefault(node);
        }

        public IEnumerable<IConveyorMoveNode> GetNodesInPosition(GridPosition pos)
        {
            return (IEnumerable<IConveyorMoveNode>)posToNodes.GetOrDefault(pos) ?? Array.Empty<IConveyorMoveNode>();
        }

        public void ChangeRailDirection(GridPosition src, GridPosition dest)
        {
            changedRailDirections.Add(new KeyValuePair<GridPosition, GridPosition>(src, dest));
        }

        public void AddInputOutput(IInputOutputGraphNode inout)
        {
            AddNodeToGraph(inout);
        }

        public void RemoveInputOutput(IInputOutputGraphNode inout)
        {
            RemoveNodeFromGraph(inout);
        }

        private void AddTransportComponent(IConveyorMoveNode comp)
        {
            AddNodeToGraph(comp);
        }

        private void RemoveTransportComponent(IConveyorMoveNode comp)
        {
            RemoveNodeFromGraph(comp);
        }

        // if removing invoke onNodeRemoved after removing from the graph


        private void AddNodeToGraph(IConveyorMoveNode node)
        {
            var nodePos = GetNodePosition(node);
            var set = posToNodes.GetOrAddNew(nodePos);
            set.Add(node);

            allNodes.Add(node);


            if (node is MapObjectComponentTransport conveyor)
            {
                foreach (var destPos in conveyor.GetDestinations())
                {
                    AddConnectionToDestPos(node, destPos);
                }
            }
            else if (node is MapObjectComponentRailCrossing crossing)
            {
                AddConnectionToDestPos(node, crossing.ExitToPosition);
            }
            else if (node is MapObjectComponentRailSplitter splitter)
            {
                // Nodes already at the splitter's entrance are connected to it here, because they
                // were placed before the splitter and would not otherwise link forward.
                var entranceNodes = posToNodes.GetOrDefault(splitter.EnterFromPosition, new HashSet<IConveyorMoveNode>());
                foreach (var entranceNode in entranceNodes)
                {
                    // queued layer -> splitter
                    AddConnectionToDestPos(entranceNode, node.NodePosition);
                }

                AddConnectionToDestPos(node, splitter.ForwardPosition);
                AddConnectionToDestPos(node, splitter.LeftPosition);
                AddConnectionToDestPos(node, splitter.RightPosition);
            }
            else if (node is OutputGraphNode output)
            {
                // the output node stores the position of its destination, from which the output can take objects
                AddConnectionToDestPos(node, output.position);
            }
            else if (node is InputGraphNode input)
            {
                AddInputToGraph(input);
            }

            // add queued connections
            AddWaitingConnectionsToNode(node, nodePos);

            graphDirty = true;
        }

        private void AddConnectionToDestPos(IConveyorMoveNode srcNode, GridPosition dstPos)
        {
            // The wanted destination is recorded before looking for nodes there, so a piece placed
            // at dstPos later picks up this link in AddWaitingConnectionsToNode.
            destinationPosToSrcNodes.GetOrAddNew(dstPos).Add(srcNode);
            srcNodeToDestinationPos.GetOrAddNew(srcNode).Add(dstPos);
            // GetValidDestNodes already filters with IsConnectionValid; the second check below
            // repeats it and leaves the result unchanged.
            var set = GetValidDestNodes(dstPos, srcNode);
            if (set == null)
            {
                return;
            }

            set.Iterate(dstNode =>
            {
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }

        private void AddInputToGraph(InputGraphNode dstNode)
        {
            inputs.GetOrAddNew(dstNode.position).Add(dstNode);


            // Inputs connect backwards: the nodes at SrcDstPosition become sources of the input,
            // the reverse of how other nodes register their destinations.
            var set = GetValidSrcNodes(dstNode.SrcDstPosition, dstNode);
            if (set == null)
            {
                return;
            }

            set.Iterate(srcNode =>
            {
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }

        private void AddRailDirectionInternal(GridPosition srcPos, GridPosition dstPos)
        {
            var nodesInSrcPos = posToNodes.GetOrDefault(srcPos);
            
            foreach (IConveyorMoveNode srcNode in (IEnumerable<IConveyorMoveNode>)nodesInSrcPos ?? Array.Empty<IConveyorMoveNode>())
            {
                // if we remove a splitter, we need to remove its current connection as well. 
                if (srcNode is MapObjectComponentTransport)
                {
                    if (posToNodes.ContainsKey(dstPos))
                    {
                        foreach (IConveyorMoveNode destNode in posToNodes[dstPos])
                        {
                            // stop if this is a splitter and the srcPos is not the splitter's entrance
                            if (destNode is MapObjectComponentRailSplitter splitter &&
                                splitter.EnterFromPosition != srcPos)
                            {
                                // Returning here ends the whole rail-direction update, not just
                                // this destination node: any remaining nodes at srcPos are skipped
                                // and the new connection for this source is never added.
                                return;
                            }

                            RemoveAwaitingDestination(destNode, srcPos);

                            // if destNode exists in graph with srcNode
                            if (graph.ContainsKey(destNode) && graph[destNode].Contains(srcNode))
                            {
                                // The stored edge runs dest -> src, so this drops the old reverse
                                // link before the source is pointed at dstPos, keeping a direction
                                // change from leaving a two-way link.
                                RemoveConnectionFromGraph(destNode, srcNode);
                            }
                        }
                    }


                    AddConnectionToDestPos(srcNode, dstPos);
                }
            }
        }

        // should be called when an object has been removed completely
        private void RemoveAwaitingDestination(IConveyorMoveNode srcNode)
        {
            var dstPosSet = srcNodeToDestinationPos.GetOrDefault(srcNode);
            if (dstPosSet == null)
            {
                return;
            }

            // The set is copied first because RemoveAwaitingDestination(srcNode, dstPos) removes
            // entries from it during the loop.
            var dstPosArr = dstPosSet.ToArray();

            if (dstPosArr == null)
            {
                return;
            }

            dstPosArr.Iterate(dstPos => { RemoveAwaitingDestination(srcNode, dstPos); });
        }

        private void RemoveAwaitingDestination(IConveyorMoveNode srcNode, GridPosition dstPos)
        {
            destinationPosToSrcNodes.RemoveAndDeleteIfLast(dstPos, srcNode);
            srcNodeToDestinationPos.RemoveAndDeleteIfLast(srcNode, dstPos);
        }

        private void AddWaitingConnectionsToNode(IConveyorMoveNode node, GridPosition nodePos)
        {
            var srcNodesSet = destinationPosToSrcNodes.GetOrDefault(nodePos);
            if (srcNodesSet != null)
            {
                srcNodesSet.Iterate(srcNode =>
                {
                    var dstNode = node;
                    if (IsConnectionValid(srcNode, dstNode))
                    {
                        AddConnectionToGraph(srcNode, dstNode);
                    }
                });
            }

            // if would have an input
            var dstNodeInputSet = inputs.GetOrDefault(nodePos);
            if (dstNodeInputSet == null)
            {
                return;
            }

            dstNodeInputSet.Iterate(dstNode =>
            {
                var srcNode = node;
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }

        // validations that are missed because the connections still haven't been added to the graph
        private bool IsConnectionValid(IConveyorMoveNode srcNode, IConveyorMoveNode dstNode)
        {
            // Outputs only ever act as sources and inputs only ever as destinations, so edges into
            // an output or out of an input are refused.
            if (dstNode is OutputGraphNode)
            {
                return false;
            }

            if (srcNode is InputGraphNode)
            {
                return false;
            }

            // A crossing accepts flow only from its entry side and passes it only to its exit
            // side; nodes at other neighbouring positions are refused.
            if (dstNode is MapObjectComponentRailCrossing cross)
            {
                return cross.EnterFromPosition == srcNode.NodePosition;
            }

            // if inputs are added first and the nodes are added afterwards
            if (dstNode is InputGraphNode && srcNode is OutputGraphNode)
            {
                return false;
            }

            if (srcNode is MapObjectComponentRailCrossing cross2)
            {
                return cross2.ExitToPosition == dstNode.NodePosition;
            }

            return true;
        }


        private void AddConnectionToGraph(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            graph.GetOrAddNew(src).Add(dst);
            reverseGraph.GetOrAddNew(dst).Add(src);

            RailConnectionsManager.AddConnection(GetNodePosition(src), GetNodePosition(dst));

            // Edges into input/output nodes are not pushed to the conveyor as a destination; only
            // edges to real transport pieces set one.
            if (src is MapObjectComponentTransport && !(dst is IInputOutputGraphNode))
            {
                ((MapObjectComponentTransport)src).SetDestination(GetNodePosition(dst));
            }
        }


        private void RemoveConnectionFromGraph(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            graph.RemoveAndDeleteIfLast(src, dst);
            reverseGraph.RemoveAndDeleteIfLast(dst, src);
            GridPosition srcPos = GetNodePosition(src);
            GridPosition dstPos = GetNodePosition(dst);
            if (!AreStillConnected(srcPos, dstPos))
            {
                if (!AreStillConnected(dstPos, srcPos))
                {
                    // The rail link between the two positions is dropped only when no node at
                    // either position still has an edge to the other, since several nodes can
                    // share one position.
                    RailConnectionsManager.RemoveConnection(GetNodePosition(src), dstPos);
                }

                // The transport's destination and its queued entry are cleared only when no other
                // node at srcPos still reaches dstPos.
                if (src is MapObjectComponentTransport)
                {
                    ((MapObjectComponentTransport)src).RemoveDestination(dstPos);
                    // Once a transport's edge is gone, its wait on dstPos is dropped too, so a
                    // piece placed there later does not reconnect it.
                    RemoveAwaitingDestination(src, dstPos);
                }
            }
        }

        // checks if any of the nodes in srcPos, are connected to nodes in the dstPos
        private bool AreStillConnected(GridPosition srcPos, GridPosition dstPos)
        {
            return posToNodes.ContainsKey(srcPos) && !posToNodes[srcPos].Where(nodeInSrcPos => 
                 graph.ContainsKey(nodeInSrcPos) && !graph[nodeInSrcPos].Where(dstNode =>
                    dstNode.NodePosition == dstPos).IsEmpty()
            ).IsEmpty();
        }


        private void RemoveNodeFromGraph(IConveyorMoveNode node)
        {
            GridPosition nodePos = GetNodePosition(node);
            allNodes.Remove(node);

            // Removing a node that is not registered is logged and ignored. allNodes has already
            // been updated by that point.
            if (!posToNodes.ContainsKey(nodePos) || !posToNodes[nodePos].Contains(node))
            {
                Utils.LogException("Trying to remove conveyor node that doesn't exist: " + node + " at " + (string)nodePos);
                return;
            }

            // if the node is queued somewhere and is being removed, we need to remove it for sure.
            RemoveAwaitingDestination(node);

            if (node is InputGraphNode input)
            {
                inputs.RemoveAndDeleteIfLast(input.SrcDstPosition, input);
            }

            // When this was the last node at its position, RailConnectionsManager is told below,
            // after the edges are removed.
            var removedLastFromPos = posToNodes.RemoveAndDeleteIfLast(nodePos, node);

            if (graph.ContainsKey(node))
            {
                // The edge sets are copied because RemoveConnectionFromGraph changes them during
                // the loop.
                foreach (var dstNode in graph[node].ToArray())
                {
                    RemoveConnectionFromGraph(node, dstNode);
                }
            }

            if (reverseGraph.ContainsKey(node))
            {
                foreach (var srcNode in reverseGraph[node].ToArray())
                {
                    RemoveConnectionFromGraph(srcNode, node);
                }
            }

            if (removedLastFromPos)
            {
                RailConnectionsManager.NodeRemoved(node.NodePosition);
            }

            // if node removed and was only connection between two rail paths
            // remove connection from path

            graphDirty = true;

            // Listeners get the event only after every edge and queued destination of the node is
            // gone.
            onNodeRemoved?.Invoke(node);
        }


        private GridPosition GetNodePosition(IConveyorMoveNode node)
        {
            return node.NodePosition;
        }

        // gets the nodes that are in a destination position and are valid for a connection
        private IEnumerable<IConveyorMoveNode> GetValidDestNodes(GridPosition dstPos, IConveyorMoveNode srcNode)
        {
            var set = posToNodes.GetOrDefault(dstPos);
            if (set == null)
            {
                return null;
            }

            return set.Where(dstNode => IsConnectionValid(srcNode, dstNode));
        }

        // gets the nodes that are in a source position and are valid for a connection
        private IEnumerable<IConveyorMoveNode> GetValidSrcNodes(GridPosition srcPos, IConveyorMoveNode dstNode)
        {
            var set = posToNodes.GetOrDefault(srcPos);
            if (set == null)
            {
                return null;
            }

            return set.Where(srcNode => IsConnectionValid(srcNode, dstNode));
        }
        private void CheckAndAddWarnings(bool allowWarnings)
        {
            // With warnings turned off, every warning that was added is taken off its object and
            // forgotten.
            if (!allowWarnings)
            {
                if (warnings.Count > 0)
                {
                    foreach (var kvp in warnings)
                    {
                        kvp.Key.RemoveComponent(kvp.Value);
                    }

                    warnings.Clear();
                }

                return;
            }
            // create set into which we collect the objects that have at least one valid edge to another conveyor node
            var connectedObjects = new HashSet<MapObject>();
            var notConnected = new HashSet<MapObjectComponentGraphNodeBase>();
            // create set into which we collect the nodes that contain no edges at all
            foreach (var kvp in reverseGraph)
            {
             
                // Only nodes with at least one incoming edge are checked, so a node with no edges
                // at all never gets a warning.
                if (kvp.Key is MapObjectComponentGraphNodeBase node)
                {
                    var obj = node.MapObject;
                    if (graph.ContainsKey(kvp.Key))
                    {
                        // if the node has at least a single edge to another conveyor node, it is considered connected
                        connectedObjects.Add(obj);
                    }
                    else
                    {
                        notConnected.Add(node);
                    }
                }
                
                // all the objects that do not have an edge to another conveyor will need to be flagged with a warning
            }
            
            // An object is flagged only when none of its nodes has an outgoing edge. One connected
            // node clears the warning for the whole object.
            var disconnectedObjects = 
                notConnected.Select(x => x.MapObject)
                    .Where(x => !connectedObjects.Contains(x))
                    .ToHashSet();
            
            // if the object has an edge, and it has a warning - remove its warning
            var toRemove = new List<MapObject>();
            // Warnings on objects that are now connected, or that no longer appear in the graph,
            // are removed.
            foreach (var kvp in warnings)
            {
                var obj = kvp.Key;
                if (!disconnectedObjects.Contains(obj))
                {
                    obj.RemoveComponent(kvp.Value);
                    toRemove.Add(obj);
                }
            }
            
            warnings.RemoveAll(toRemove);
             
            foreach (var obj in disconnectedObjects)
            {
                // for all objects that have no edge, and do not have a warning, add the warning
                if (!warnings.ContainsKey(obj))
                {
                    var data = new MapObjectWarningData(
                        "disconnected-rail",
                        "warningicon_disconnected",
                        () => TextUtils.GetText("objwarnings.disconnected-rail"));
                    var warning = new MapObjectComponentWarning(obj, data);
                    obj.AddStatelessComponent(warning);
                    warnings[obj] = warning;
                }
            }
        }
    }
}
