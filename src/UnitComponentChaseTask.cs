/*
 * A move task that steers its unit toward a target entity along a path. The path is computed
 * lazily on the first GetMoveDirection call and discarded whenever the target's grid position
 * changes. When the target entity is removed, the task removes itself from the unit. Event
 * subscriptions are made in InitAfterCaching and undone in ComponentRemoved.
 */
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentChaseTask : UnitComponent, IMoveTask
    {
        protected AstarResult astarResult;

        public MapEntity Target { get; protected set; }
        public float MaxVelocity => Unit.Speed;

        public Vector2 CurrentVelocity
        {
            get { return Unit.CurrentVelocity; }
            set { Unit.CurrentVelocity = value; }
        }

        public EntityFilterType BlockedTilesFilter { get; protected set; }

        protected new UnitComponentChaseTaskState State
        {
            get { return (UnitComponentChaseTaskState)state; }
        }

        public UnitComponentChaseTask(UnitComponentChaseTaskState state, Unit unit) : base(state, unit)
        {
            BlockedTilesFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");

            astarResult = null;
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();

            // The target is the entity owning the component referenced by the saved ref.
            Target = Map.GetComponentFromRef<MapEntityComponent>(State.targetRef).MapEntity;
            Map.GetEntityManager(Target).onEntityRemoved += EntityRemoved;
            Target.onGridChanged += TargetPosChanged;
        }

        public override void ComponentRemoved()
        {
            Map.GetEntityManager(Target).onEntityRemoved -= EntityRemoved;
            Target.onGridChanged -= TargetPosChanged;
            base.ComponentRemoved();
        }

        public WorldPosition GetMoveDirection()
        {
            if (astarResult == null)
            {
                // Calls into the shared search manager are serialized by locking on it.
                lock (Map.JumpPointSearchManager)
                {
                    // The path runs from the unit's grid cell to any of the cells the target
                    // occupies.
                    astarResult = Map.JumpPointSearchManager.GetOrCreateCalculator(BlockedTilesFilter).GetPath(
                        MapEntity.GridPosition.ToStruct(),
                        Target.GetPositions().Select(x => x.ToStruct()),
                        0);
                }
            }

            WorldPosition moveDir;
            while (true)
            {
                // With no path, or once all waypoints are used, the unit heads straight for the
                // target's centre. A null path is requested again on the next call.
                if (astarResult == null || astarResult.path.Count == 0)
                {
                    return Target.CenterPosition - MapEntity.CenterPosition;
                }
                moveDir = astarResult.path[0].ToWorldCenter() - MapEntity.CenterPosition;

                // Waypoints closer than about 0.55 units (squared distance 0.3) count as reached
                // and are dropped, so the unit moves on to the next one.
                if (moveDir.GetMagnitudeSquared() > 0.3f)
                {
                    break;
                }

                astarResult.path.RemoveAt(0);
            }
            return moveDir;
        }

        protected void EntityRemoved(MapEntity entity)
        {
            if (entity == Target)
            {
                // Removing the component runs ComponentRemoved, which unsubscribes this handler.
                MapEntity.RemoveComponent(this);
            }
        }

        protected void TargetPosChanged(MapEntity entity)
        {
            // Clearing the path makes the next GetMoveDirection call search again toward the
            // target's new cells.
            astarResult = null;
        }
    }
}
