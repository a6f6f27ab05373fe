/*
 * A move task that steers its unit to a fixed destination along a path found once, on first use.
 * GetMoveDirection returns null when the unit has arrived or when no path is found.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentMoveTask : UnitComponent, IMoveTask
    {
        protected AstarResult astarResult;

        public WorldPosition Destination => State.dest;
        public float MaxVelocity
        {
            get { return Unit.Speed; }
        }

        public Vector2 CurrentVelocity
        {
            get { return Unit.CurrentVelocity; }
            set { Unit.CurrentVelocity = value; }
        }

        public EntityFilterType BlockedTilesFilter { get; protected set; }

        protected new UnitComponentMoveTaskState State
        {
            get { return (UnitComponentMoveTaskState)state; }
        }

        public UnitComponentMoveTask(UnitComponentMoveTaskState state, Unit unit) : base(state, unit)
        {
            BlockedTilesFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
        }

        public WorldPosition GetMoveDirection()
        {
            if (astarResult == null)
            {
                lock (Map.JumpPointSearchManager)
                {
                    astarResult = Map.JumpPointSearchManager.GetOrCreateCalculator(BlockedTilesFilter).GetPath(
                        MapEntity.GridPosition.ToStruct(),
                        Destination.ToGridPosition().ToStruct(),
                        0);
                }
            }

            // With no path, an error is logged and null is returned. The next call searches again
            // because astarResult is still null.
            if (astarResult == null)
            {
                Utils.LogException("I'm totally stuck!");
                return null;
            }

            WorldPosition moveDir;
            while (true)
            {
                // Once the waypoints are used up, the unit aims at the destination itself.
                moveDir =
                    (astarResult.path.Count > 0
                    ? astarResult.path[0].ToWorldCenter()
                    : Destination)
                    - MapEntity.CenterPosition;

                // Arrival means no waypoints are left and the unit is within about 0.55 units
                // (squared distance 0.3) of the destination.
                if (astarResult.path.Count == 0 && moveDir.GetMagnitudeSquared() <= 0.3f)
                {
                    return null;
                }

                // A waypoint this close is dropped. The loop ends either by breaking out or by
                // returning on arrival.
                if (moveDir.GetMagnitudeSquared() > 0.3f)
                {
                    break;
                }
                
                astarResult.path.RemoveAt(0);
            }
            return moveDir;
        }
    }
}
