/*
 * Moves items between map objects over a transport graph: output inventories load single items
 * into carts, carts step from node to node, and input inventories receive what the carts carry.
 * Component handlers keep indexes of inputs and outputs, both per owning map object and per grid
 * position. Slots cached or removed by InputOutputSlotsManager add or remove the matching nodes in
 * NewTransportGraphManager. Each Simulate call animates carts. Once enough time has built up for a
 * tick, it rebuilds the node-to-cart map and lets NewConveyorMoveSystem choose moves through the
 * callbacks given in the constructor. Objects that have both outputs and inputs also pass items
 * directly between them on the call after each tick. Cart states and tick timing live in the
 * serializable State, so CacheCarts has to run after loading to rebuild the runtime carts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Infrastructure;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

namespace RalsaNo {
    public class NewTransportSystem {
        /// <summary>
        /// Saved part of the system. timeSinceTick and nextCartId are kept here, so the tick phase
        /// and the cart numbering are restored together with the carts.
        /// </summary>
        [Serializable]
        public class State {
            public float timeSinceTick;
            public HashSet<NewTransportCart.TransportCartState> carts = new HashSet<NewTransportCart.TransportCartState>();
            public InputOutputSlotsManager.State inputOutput = new InputOutputSlotsManager.State();

            /// <summary>
            /// Starts at 1 and is post-incremented for each cart created in MoveCart, so ids are
            /// handed out as 1, 2, 3 and so on.
            /// </summary>
            public uint nextCartId = 1;
        }

        protected State state;
        protected MapInstance map;

        protected NewTransportGraphManager graphManager;
        protected InputOutputSlotsManager inputOutputManager;
        public InputOutputSlotsManager InputOutputManager => inputOutputManager;

        protected HashSet<NewTransportCart> carts;
        public IEnumerable<NewTransportCart> Carts => carts;

        public event Action<NewTransportCart> onCartAdded;
        public event Action<NewTransportCart> onCartRemoved;

        public TransportCartPrefabDisplay CartDisplayDef { get; protected set; }

        /// <summary>
        /// Indexes filled by the component handlers. The per-object maps drive internal transfers.
        /// The per-position maps let cached IO slots find their graph nodes.
        /// </summary>
        protected Dictionary<MapObject, HashSet<IOutputInventory>> outputInventories = new Dictionary<MapObject, HashSet<IOutputInventory>>();
        protected Dictionary<MapObject, HashSet<IInputInventory>> inputInventories = new Dictionary<MapObject, HashSet<IInputInventory>>();
        protected HashSet<IInputOutputGraphNode> inputOutputNodes = new HashSet<IInputOutputGraphNode>();
        protected Dictionary<GridPosition, HashSet<OutputGraphNode>> outputPositions = new Dictionary<GridPosition, HashSet<OutputGraphNode>>();
        protected Dictionary<GridPosition, HashSet<InputGraphNode>> inputPositions = new Dictionary<GridPosition, HashSet<InputGraphNode>>();

        /// <summary>
        /// Starts true, so internal transfers run on the first Simulate call. AdvanceCarts sets it
        /// again after every tick.
        /// </summary>
        protected bool shouldDoInternalTransfers = true;

        /// <summary>
        /// Records which cart occupies each graph node. AdvanceTick rebuilds it in full, and
        /// MoveCart, MoveSavedCart and PickCart then update it.
        /// </summary>
        protected Dictionary<IConveyorMoveNode, NewTransportCart> cartPositions = new Dictionary<IConveyorMoveNode, NewTransportCart>();

        public NewTransportSystem(State state, MapInstance map, NewTransportGraphManager graphManager) {
            this.state = state;
            this.map = map;
            this.graphManager = graphManager;

            // Removing a node hands its cart back to the player through PickCart.
            graphManager.onNodeRemoved += OnNodeRemoved;

            cartTickTime = GameConfig.Config.GetValue<float>("config.economy.cart-move-time");
            CartDisplayDef = new TransportCartPrefabDisplay(GameConfig.Config.GetChild("display.transportcart", false));

            receivePriorities = new Dictionary<GridPosition, CongestionState>();
            exitPriorities = new Dictionary<GridPosition, CongestionState>();
            cartSpeedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("cart-speed");

            // From here on, input and output components of map objects feed the index dictionaries
            // through the Add and Remove methods below.
            map.ObjectsManager.RegisterComponentHandler<IInputInventory>(AddInputInventory, RemoveInputInventory);
            map.ObjectsManager.RegisterComponentHandler<IOutputInventory>(AddOutputInventory, RemoveOutputInventory);

            inputOutputManager = new InputOutputSlotsManager(state.inputOutput, map);
            // Only nodes at the slot's position that belong to the same map object join the graph.
            // The indexer needs a node set at that position and throws KeyNotFoundException if
            // there is none.
            inputOutputManager.onSlotCached += inoutslot => {
                var inoutObj = inoutslot.MapObject;
                if (inoutslot.IsOutput) {
                    var realNodes = outputPositions[inoutslot.position].Where(x => x.MapObject == inoutObj);
                    foreach (var x in realNodes) graphManager.AddInputOutput(x);
                } else {
                    var realNodes = inputPositions[inoutslot.position].Where(x => x.MapObject == inoutObj);
                    foreach (var x in realNodes) graphManager.AddInputOutput(x);
                }
            };
            // Mirror of onSlotCached: the same nodes are taken out of the graph.
            inputOutputManager.onSlotRemoved += inoutslot => {
                var inoutObj = inoutslot.MapObject;
                if (inoutslot.IsOutput) {
                    var realNodes = outputPositions[inoutslot.position].Where(x => x.MapObject == inoutObj);
                    foreach (var x in realNodes) graphManager.RemoveInputOutput(x);
                } else {
                    var realNodes = inputPositions[inoutslot.position].Where(x => x.MapObject == inoutObj);
                    foreach (var x in realNodes) graphManager.RemoveInputOutput(x);
                }
            };


            // The move system learns about topology and carts only through these callbacks. Input
            // nodes are passed as priority exits and all other destinations as normal exits.
            moveSystem = new NewConveyorMoveSystem<IConveyorMoveNode>(new NewConveyorMoveSystem<IConveyorMoveNode>.InitData {
                getAllNodes = GetAllNodes,
                getPriorityExits = GetInputDestinations,
                getNormalExits = GetNormalDestinations,
                getSources = GetSources,
                wantsToMove = WantsToMove,
                moveCart = MoveCart,
                isNodeWithCart = IsOccupied,
                getCart = GetCart,
                moveSavedCart = MoveSavedCart
            });
        }

        /// <summary>
        /// The saved set is copied first because RemoveCart deletes invalid carts from it during
        /// the loop. Slots are cached afterwards, which adds their nodes to the graph.
        /// </summary>
        public void CacheCarts() {
            carts = new HashSet<NewTransportCart>();
            foreach (var cartState in state.carts.ToArray()) {
                var cart = CacheCart(cartState);
                //cache and remove invalid everywhere because carts get attached to map positions
                if (!cart.IsValid) RemoveCart(cart);
            }

            inputOutputManager.CacheStateSlots();
        }

        /// <summary>
        /// Creates one OutputGraphNode per output position and files it under both the owning map
        /// object and that position.
        /// </summary>
        public void AddOutputInventory(IOutputInventory obj) {
            outputInventories.GetOrAddNew(obj.MapObject).Add(obj);
            foreach (var pos in obj.GetOutputPositions()) {
                var node = new OutputGraphNode {
                    output = obj,
                    position = pos,
                };
                outputPositions.GetOrAddNew(pos).Add(node);
                inputOutputNodes.Add(node);
            }
        }

        /// <summary>
        /// Positions are read from obj again, so position entries are cleared only where
        /// GetOutputPositions returns what it returned on add. Empty position sets are dropped.
        /// inputOutputNodes is filtered by owner instead of by position.
        /// </summary>
        public void RemoveOutputInventory(IOutputInventory obj) {
            outputInventories.RemoveAndDeleteIfLast(obj.MapObject, obj);
            foreach (var pos in obj.GetOutputPositions()) {
                outputPositions.GetOrDefault(pos)?.RemoveWhere(x => x.output == obj);
                if (outputPositions.GetOrDefault(pos)?.IsEmpty() == true) outputPositions.Remove(pos);
            }
            inputOutputNodes.RemoveWhere(x => x is OutputGraphNode y && y.output == obj);
        }

        /// <summary>
        /// Same indexing as AddOutputInventory, using input positions.
        /// </summary>
        public void AddInputInventory(IInputInventory obj) {
            inputInventories.GetOrAddNew(obj.MapObject).Add(obj);
            foreach (var pos in obj.GetInputPositions()) {
                var node = new InputGraphNode {
                    input = obj,
                    position = pos,
                };
                inputPositions.GetOrAddNew(pos).Add(node);
                inputOutputNodes.Add(node);
            }
        }

        /// <summary>
        /// Same cleanup as RemoveOutputInventory, using input positions.
        /// </summary>
        public void RemoveInputInventory(IInputInventory obj) {
            inputInventories.RemoveAndDeleteIfLast(obj.MapObject, obj);
            foreach (var pos in obj.GetInputPositions()) {
                inputPositions.GetOrDefault(pos)?.RemoveWhere(x => x.input == obj);
                if (inputPositions.GetOrDefault(pos)?.IsEmpty() == true) inputPositions.Remove(pos);
            }
            inputOutputNodes.RemoveWhere(x => x is InputGraphNode y && y.input == obj);
        }

        /// <summary>
        /// Does nothing while the city is airborne or transport is paused, so neither the carts nor
        /// the tick timer advance then.
        /// </summary>
        public void Simulate(float deltaTime) {
            if (TakeoffManager.IsCityInAir) return;

            if (SystemsManager.Instance?.pauseTransport == true) return;

            if (shouldDoInternalTransfers) SimulateInternalTransfers();
            AdvanceCarts(deltaTime);
        }

        /// <summary>
        /// The cart is picked first. Slots at the cell are removed only when no other transport
        /// node remains at that position.
        /// </summary>
        protected void OnNodeRemoved(IConveyorMoveNode node) {
            if (cartPositions.ContainsKey(node)) PickCart(cartPositions[node]);
            if (!graphManager.DoesPosHaveTransportNode(node.NodePosition)) InputOutputManager.RemoveSlotsAtGrid(node.NodePosition);
        }

        /// <summary>
        /// Clears the flag first, so this runs once per tick. Only map objects that have both
        /// output and input components take part.
        /// </summary>
        protected void SimulateInternalTransfers() {
            shouldDoInternalTransfers = false;

            foreach (var pair in outputInventories) {
                var mapObject = pair.Key;
                var inputs = inputInventories.GetOrDefault(mapObject);
                if (inputs == null) continue;

                foreach (var output in pair.Value) TryInternalTransfer(output, inputs);
            }
        }

        /// <summary>
        /// Each stack in the output is offered to the object's inputs in turn. Example: with 5 iron
        /// and a first input wanting 3, min(3,5)=3 is sent. Whatever SendFromOutput reports as
        /// actually sent is delivered and subtracted, leaving 2 for the next input. The inventory
        /// is copied first because sending changes it.
        /// </summary>
        protected void TryInternalTransfer(IOutputInventory output, IEnumerable<IInputInventory> inputs) {
            foreach (var itemInstance in output.OutputInventory.ToArray()) {
                var itemCount = itemInstance.Amount;
                if (itemCount == 0) continue;

                ItemType type = itemInstance.ItemType;

                foreach (var input in inputs.ToArray()) {
                    if (output == input) continue; //No feedback loops.
                    // Items move only to an input whose priority number is strictly higher than
                    // the output's; equal values are skipped.
                    if (output.OutputPriority >= input.InputPriority) continue;

                    int wantedCount = input.InputDemand.GetItemCount(itemInstance.ItemType);
                    if (wantedCount == 0) continue;

                    var toTransfer = Mathf.Min(wantedCount, itemCount);
                    toTransfer = output.SendFromOutput(type, toTransfer);
                    input.InputItemsArrived(type, toTransfer);
                    itemCount -= toTransfer;
                    if (itemCount == 0) break;
                }
            }
        }

        /// <summary>
        /// Wraps a saved state in a runtime cart and announces it through onCartAdded. Callers add
        /// the state to state.carts themselves.
        /// </summary>
        protected NewTransportCart CacheCart(NewTransportCart.TransportCartState cartState) {
            var cart = new NewTransportCart(cartState, map);
            carts.Add(cart);
            onCartAdded?.Invoke(cart);
            return cart;
        }

        /// <summary>
        /// This gets the current time to wait before doing an incremental move.
        /// It changes each frame because leveling or other modifiers can influence
        /// the speed in real time.
        /// </summary>
        public float GetTickTime() {
            // Example: cart-move-time 0.5 with modifiers giving a multiplier of 2 yields a 0.25
            // tick.
            var mult = StatModifiersManager.Instance.ApplyModifiers(1f, null, cartSpeedModifier);
            return cartTickTime / mult;
        }

        /// <summary>
        /// Carts animate every frame using the current tick time. The grid step happens only when
        /// the accumulated time reaches it. The timer is reset to zero instead of being reduced, so
        /// at most one tick runs per call. For example, a 0.25 tick with 0.3 accumulated runs one
        /// tick and then restarts from 0.
        /// </summary>
        protected void AdvanceCarts(float deltaTime) {
            var tickTime = GetTickTime();

            foreach (var cart in carts) cart.Simulate(deltaTime, tickTime);

            state.timeSinceTick += deltaTime;
            if (state.timeSinceTick >= tickTime) {
                state.timeSinceTick = 0;
                AdvanceTick();
                shouldDoInternalTransfers = true;
            }
        }

        protected void AdvanceTick() {
            // A fresh map each tick. Each cart is recorded at its PrevGraphNode as read after
            // EndTick. The move system then reads and changes this map through the callbacks.
            cartPositions = new Dictionary<IConveyorMoveNode, NewTransportCart>();
            foreach (var cart in carts) {
                cart.EndTick();
                cartPositions[cart.PrevGraphNode] = cart;
            }

            moveSystem.PerformMovements();
        }

        //Compute system
        protected NewConveyorMoveSystem<IConveyorMoveNode> moveSystem;

        public class CongestionState { }

        protected Dictionary<GridPosition, CongestionState> receivePriorities;
        protected Dictionary<GridPosition, CongestionState> exitPriorities;

        protected StatModifierType cartSpeedModifier;

        protected float cartTickTime;

        public class MultiExitStatus {
            public int unmarkedExits;
            public HashSet<GridPosition> availableExits = new HashSet<GridPosition>();

            public MultiExitStatus(int unmarkedExits) {
                this.unmarkedExits = unmarkedExits;
            }
        }

        protected IEnumerable<IConveyorMoveNode> GetAllNodes() {
            return graphManager.AllNodes;
        }

        /// <summary>
        /// Destinations are split by type: input nodes become priority exits and everything else
        /// normal exits. A null result from the graph manager becomes an empty sequence.
        /// </summary>
        protected IEnumerable<IConveyorMoveNode> GetInputDestinations(IConveyorMoveNode src) {
            return graphManager.GetDestinations(src)?.Where(x => x is InputGraphNode) ?? Enumerable.Empty<IConveyorMoveNode>();
        }

        protected IEnumerable<IConveyorMoveNode> GetNormalDestinations(IConveyorMoveNode src) {
            return graphManager.GetDestinations(src)?.Where(x => !(x is InputGraphNode)) ?? Enumerable.Empty<IConveyorMoveNode>();
        }

        protected IEnumerable<IConveyorMoveNode> GetSources(IConveyorMoveNode dst) {
            return graphManager.GetSources(dst) ?? Enumerable.Empty<IConveyorMoveNode>();
        }

        /// <summary>
        /// An output node counts as occupied while its inventory has items, which is what makes it
        /// a source. An input node is never occupied, so it can always receive.
        /// </summary>
        protected bool IsOccupied(IConveyorMoveNode node) {
            if (node is OutputGraphNode output) return !output.output.OutputInventory.IsEmpty();
            if (node is InputGraphNode input) return false; //technically allowed to push new stuff into the input.
            return cartPositions.ContainsKey(node);
        }

        /// <summary>
        /// Output nodes expose their inventory with no cart. Other nodes give the cart recorded
        /// there and its contents, or two nulls when there is none.
        /// </summary>
        protected void GetNodeCartInventory(IConveyorMoveNode node, out NewTransportCart cart, out IReadOnlyInventory inv) {
            cart = null;
            inv = null;

            if (node is OutputGraphNode output) {
                inv = output.output.OutputInventory;
                return;
            }

            cart = cartPositions.GetOrDefault(node);
            inv = cart?.Contents;
        }

        /// <summary>
        /// Checks run in order. The source must hold items. An output source must be enabled if it
        /// is storage and must be allowed by its lock toward dst. An input destination must accept
        /// this source and demand the whole inventory. A splitter decides using the first item
        /// type. The input check returns before the splitter check, so a splitter feeding an input
        /// follows the input rule.
        /// </summary>
        protected bool WantsToMove(IConveyorMoveNode src, IConveyorMoveNode dst) {
            GetNodeCartInventory(src, out var cart, out var inv);
            if (inv == null || inv.IsEmpty()) return false;

            if (src is OutputGraphNode output) {
                //Dont send from a storage disabled, dont allow stuff to move off it. 
                if (output.output.IsStorage && !map.DisableSystem.IsObjectEnabled(output.MapObject)) return false;
                //allow per-object output locks
                if (!inputOutputManager.CanOutputToPosition(output.output.MapObject, dst.NodePosition, output.output.OutputInventory)) return false;
            }

            if (dst is InputGraphNode input) {
                //allow per-object input locks
                if (!inputOutputManager.CanInputFromPosition(input.input.MapObject, src.NodePosition)) return false;

                return input.input.InputDemand.HasInventory(inv);
            }

            if (src is MapObjectComponentRailSplitter splitter) {
                var type = inv.FirstOrDefault()?.ItemType;
                return splitter.DoesWantToMove(type, dst.NodePosition);
            }

            return true;
        }

        protected NewTransportCart GetCart(IConveyorMoveNode src) {
            return cartPositions.GetOrDefault(src);
        }

        /// <summary>
        /// Points an existing cart at dst and records it there. It does not touch the cart's
        /// previous entry in cartPositions.
        /// </summary>
        protected void MoveSavedCart(NewTransportCart cart, IConveyorMoveNode dst) {
            if (dst.NodePosition == null) {
                Utils.LogException("GetCart received a non-grid soruce");
                return;
            }

            if (dst is MapObjectComponentGraphNodeBase obj) {
                cart.SetDestination(obj);
                cartPositions[dst] = cart;
            }
            else {
                Utils.LogException("Moving cart to non component node is not supported " + dst);
            }
        }



        /// <summary>
        /// There are two kinds of source: an output node creates a new cart holding one item, and
        /// any other node hands over the cart recorded there. The destination then decides what
        /// happens: an input consumes the whole cart, and a component node takes it as its next
        /// target.
        /// </summary>
        protected void MoveCart(IConveyorMoveNode src, IConveyorMoveNode dst) {
            NewTransportCart cart = null;
            if (src is OutputGraphNode outputNode) {
                if (!(dst is MapObjectComponentGraphNodeBase outputDest)) {
                    Utils.LogException("Output node sending cart to non-object-component node: " + src + " -> " + dst);
                    return;
                }
                // The first item allowed toward dst is taken, one unit only, and the loop stops
                // right after, so each new cart starts with exactly one item.
                foreach (var item in outputNode.output.OutputInventory) {
                    if (inputOutputManager.CanOutputToPosition(outputNode.output.MapObject, dst.NodePosition, item.ItemType)) {
                        outputNode.output.SendFromOutput(item.ItemType, 1);

                        var inv = new RalsaNo.State.InventoryState();
                        new Inventory(inv, null).AddItem(item.ItemType, 1);

                        // The new cart starts at the output object's center and heads to
                        // outputDest. Its state joins the saved set before it is cached.
                        var cartState = new NewTransportCart.TransportCartState(state.nextCartId++, inv, outputNode.output.MapEntity.CenterPosition, outputDest);
                        state.carts.Add(cartState);
                        cart = CacheCart(cartState);
                        break;
                    }
                }
            }
            else {
                cart = cartPositions.GetOrDefault(src);
                if (cart == null) {
                    Debug.LogException(new LoggedException("Trying to move a cart from source that doesn't have it: " + src));
                    return;
                }
                cartPositions.Remove(src);
            }
            // Delivery adds every stack to the input and removes the cart, so the cart gets no
            // cartPositions entry.
            if (dst is InputGraphNode input) {
                foreach (var item in cart.Contents) {
                    input.input.InputItemsArrived(item.ItemType, item.Amount);
                }
                RemoveCart(cart);
            }
            else if (dst is MapObjectComponentGraphNodeBase obj) {
                cart.SetDestination(obj);
                cartPositions[dst] = cart;
            }
            else {
                Utils.LogException("Destination is not input nor object-component-node: " + src + " -> " + dst);
            }
        }

        /// <summary>
        /// Gives the contents to the player, then removes the cart through the map's transport
        /// system. The position entry is dropped only if it still points to this cart, so another
        /// cart that has taken that node stays recorded.
        /// </summary>
        public void PickCart(NewTransportCart cart) {
            GameUtils.GivePlayerItems(cart.Contents, true);
            map.TransportSystem.RemoveCart(cart);
            //Remove from cart position cache
            if (cart.PrevGraphNode != null && cartPositions.GetOrDefault(cart.PrevGraphNode) == cart) cartPositions.Remove(cart.PrevGraphNode);
        }

        /// <summary>
        /// Removes the cart from both the runtime set and the saved set, then raises onCartRemoved.
        /// Clearing cartPositions is left to the caller.
        /// </summary>
        public void RemoveCart(NewTransportCart cart) {
            carts.Remove(cart);
            state.carts.Remove(cart.State);
            onCartRemoved?.Invoke(cart);
        }

    }
}
