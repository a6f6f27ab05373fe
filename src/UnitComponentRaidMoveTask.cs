/*
 * Movement task for raiding units that takes the move direction from the raid flow fields at the
 * unit's tile, preferring the aggro field over the normal one. Its speed limit depends on which
 * field was used by the last direction lookup.
 */
using UnityEngine;

using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentRaidMoveTask : UnitComponent, IMoveTask
    {
        protected bool isInRaidFlowField;
        public float MaxVelocity
        {
            get
            {
                // When the unit is following the aggro field, or the state has no positive
                // maxSpeed, the unit's plain speed is used; the negated comparison also treats NaN
                // as not positive.
                if(isInRaidFlowField || !(this.State.maxSpeed > 0f))
                    return this.Unit.Speed;

                return this.Unit.GetModifiedSpeed(this.State.maxSpeed);
            }
        }
        public Vector2 CurrentVelocity { get => this.Unit.CurrentVelocity; set => this.Unit.CurrentVelocity = value; }
        public EntityFilterType BlockedTilesFilter { get; private set; }

        protected State.UnitComponentRaidMoveTaskState State => (State.UnitComponentRaidMoveTaskState)state;

        public UnitComponentRaidMoveTask(State.UnitComponentRaidMoveTaskState state, Unit unit) : base(state, unit)
        {
            this.CurrentVelocity = Vector2.zero;
            this.BlockedTilesFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy-movement");
        }
        /// <summary>
        /// Returns null without a raid system. A direction in the aggro field takes priority;
        /// otherwise the normal field is used. The isInRaidFlowField flag it sets is what
        /// MaxVelocity reads, so MaxVelocity reflects the most recent call to this method.
        /// </summary>
        public WorldPosition GetMoveDirection()
        {
            RaidAiSystem raidAiSystem = this.Map.RaidAiSystem;
            if (raidAiSystem == null)
                return null;

            GridPosStruct unitGridPos = this.Unit.CenterPosition.ToGridPositionStruct();
            WorldPosition moveDir = raidAiSystem.AggroRaidFlowFieldSystem.FlowField[unitGridPos.x, unitGridPos.y];
            isInRaidFlowField = moveDir != null;
            if (!isInRaidFlowField)
                moveDir = raidAiSystem.NormalRaidFlowFieldSystem.FlowField[unitGridPos.x, unitGridPos.y];
            return moveDir;
        }

        uint IMapEntityComponent.EntityId => this.EntityId;
    }
}
