using RalsaNo.State;
using System;
using UnityEngine;
using Infrastructure;
using UnityEngine.Assertions;

namespace RalsaNo
{
    public class NewTransportCart : MapEntity
    {
        [Serializable]
        public class TransportCartState : MapEntityState
        {
            // Note that inventory is directly owned by this type because we don't expose an inventory comp or itemcontainer type
            public InventoryState contents;
            public WorldPosition moveStartWorldPosition;

            public MapObjectComponentRefState prevGraphNode;
            public MapObjectComponentRefState nextGraphNode;

            // Deprecated!!
            [NonSerialized] [Obsolete] public MapObjectComponentRefState sourceComponent = null;
            [NonSerialized] [Obsolete] public GridPosition currentSourcePosition = null;
            [Obsolete] public GridPosition currentMovementDest = null;


            /// <summary>
            /// prevGraphNode is left null, so a new cart counts as moving toward nextGraphNode from
            /// its spawn position.
            /// </summary>
            public TransportCartState(uint id, InventoryState contents, WorldPosition worldPosition, MapObjectComponentGraphNodeBase nextGraphNode) : base(id, worldPosition)
            {
                this.contents = contents;
                this.moveStartWorldPosition = worldPosition;
                this.nextGraphNode = nextGraphNode.GetObjectRef();
            }
        }

        protected Inventory contents;
        protected Vector3 eulerAngles;

        #region IMapEntity

        public override string Name => "";
        public override string PrefabName => "";
        public override Vector3 PrefabPosition => Vector3.zero;
        public override Vector3 EulerAngles => eulerAngles;
        public override IEntityDisplayDefinition Display => map.TransportSystem.CartDisplayDef;

        #endregion IMapEntity

        public MapObjectComponentGraphNodeBase PrevGraphNode { get; protected set; }
        public MapObjectComponentGraphNodeBase NextGraphNode { get; protected set; }
        public GridPosition PreviousGrid => PrevGraphNode?.NodePosition;
        public GridPosition NextGrid => NextGraphNode?.NodePosition;
        public Inventory Contents => contents;
        /// <summary>
        /// Reference comparison; two nulls also count as not moving, which keeps Simulate from
        /// reading a null NextGrid.
        /// </summary>
        public bool IsMoving => PrevGraphNode != NextGraphNode;
        public override bool IsEnemy => false;

        // If this flag is false then the "Simulate" shouldn't be called! (probably an unsupported state for the time being)
        public bool IsValid { get; protected set; }

        public TransportCartState State => (TransportCartState)state;

        public NewTransportCart(TransportCartState state, MapInstance map) : base(state, map)
        {
            contents = new Inventory(state.contents);

            // Deprecated condition; no longer stopping spawning
            if (state.nextGraphNode == null)
            {
                Utils.LogException("Transport node loaded with no next graph node. This shouldn't happen. Position: " + GridPosition);
            }

            PrevGraphNode = state.prevGraphNode == null ? null : map.ObjectsManager.GetComponentFromRef<MapObjectComponentGraphNodeBase>(state.prevGraphNode);
            NextGraphNode = state.nextGraphNode == null ? null : map.ObjectsManager.GetComponentFromRef<MapObjectComponentGraphNodeBase>(state.nextGraphNode);

            // Only the next node is required; a missing previous node is tolerated, as on a
            // freshly spawned cart.
            IsValid = NextGraphNode != null;
            if (!IsValid)
            {
                Utils.LogException("Invalid cart (couldn't cache next graph node). Position: " + GridPosition);
            }
        }

        private MapObjectComponentGraphNodeBase GetGraphNodeInPos(GridPosition pos)
        {
            if (pos == null)
            {
                return null;
            }

            foreach (var obj in map.ObjectsManager.GetObjectsInTile(pos))
            {
                var comp = obj.GetComponentOfType<MapObjectComponentGraphNodeBase>();
                if (comp != null)
                {
                    // Returns the first graph node found on the tile; any others there are
                    // ignored.
                    return comp;
                }
            }

            return null;
        }

        // Moves the cart, assuming we've already checked we're allowed to move
        // deltaTime: how much time has passed in the tick so far
        // tickTime: the total time of the tick
        public void Simulate(float deltaTime, float tickTime)
        {
            if (!IsMoving)
            {
                return;
            }

            var startWorld = State.moveStartWorldPosition.ToVector2();
            var nextWorld = NextGrid.ToWorldCenter().ToVector2();

            // Movement Speed
            var v = nextWorld - startWorld; // Get displacement between nodes
            var distanceBetweenNodes = v.magnitude; // Get distance between nodes
            // tickTime of zero makes speed infinite or NaN, so callers must pass a positive tick
            // length.
            var speed = distanceBetweenNodes / tickTime; // Get required speed in m/s

            // Start point and step count both come from moveStartWorldPosition, so the cart covers
            // the whole leg in exactly tickTime no matter where it currently is. Example: nodes 4
            // m apart over a 0.5 s tick give 8 m/s, so a 0.1 s step advances 0.8 m. MoveTowards
            // never overshoots nextWorld.
            var newPos = Vector2.MoveTowards(State.worldPosition.ToVector2(), nextWorld, speed * deltaTime);

            SetPosition(WorldPosition.FromVector2(newPos));
        }

        public void EndTick()
        {
            // Update saved state (movement destination & anchor node)
            State.prevGraphNode = State.nextGraphNode;
            PrevGraphNode = NextGraphNode;

            // Move cart visuals to new node
            var newMovStart = PreviousGrid.ToWorldCenter();
            // Set before SetPosition so the cart counts as stopped (Prev equals Next) and keeps
            // its last heading; a later SetDestination starts the next leg from this node.
            State.moveStartWorldPosition = newMovStart; // Doing this now in case we're not moving (not doing it in SetDestination)
            SetPosition(newMovStart);
        }

        public void SetDestination(MapObjectComponentGraphNodeBase dest)
        {
            // Saved state and cached component are updated together so a saved game resumes toward
            // the same node.
            State.nextGraphNode = dest.GetObjectRef();
            NextGraphNode = dest; // Update cache
        }

        public override void SetPosition(WorldPosition pos)
        {
            base.SetPosition(pos);

            if (IsMoving) // Update rotation angle if we're moving
            {
                // Heading is taken from the leg's start rather than the current position, so it
                // stays fixed for the whole leg and does not shift once the cart reaches the node.
                var prevPos = State.moveStartWorldPosition.ToVector3(0); // Cached state movement, to account for length difference in turns
                var nextPos = NextGrid.ToWorldCenter().ToVector3(0);
                var dir = (prevPos - nextPos);

                var angle = Vector3.SignedAngle(Vector3.forward, dir, Vector3.up);
                // dir points backwards (start minus next), so 180 degrees is added to face the
                // direction of travel.
                eulerAngles = new Vector3(0, angle + 180.0f, 0);
            }
        }
    }
}
