/*
 * A move task that follows a shared flow field. The direction is read from the field at the unit's
 * current grid cell. The field is fetched by metadata on first use, and its id is cached in
 * flowFieldId for later direct lookups.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentFlowFieldMoveTask : UnitComponent, IMoveTask
    {
        protected FlowFieldMetadata flowFieldMetadata;
        public FlowFieldMetadata FlowFieldMetadata => flowFieldMetadata;

        /// <summary>
        /// -1 means no field has been fetched yet.
        /// </summary>
        public int flowFieldId = -1;

        /// <summary>
        /// A positive maxSpeed in State overrides the unit's speed. Zero or a negative value falls
        /// back to Unit.Speed.
        /// </summary>
        public float MaxVelocity => State.maxSpeed > 0f ? State.maxSpeed : Unit.Speed;

        public Vector2 CurrentVelocity
        {
            get { return Unit.CurrentVelocity; }
            set { Unit.CurrentVelocity = value; }
        }

        protected new UnitComponentFlowFieldMoveTaskState State
        {
            get { return (UnitComponentFlowFieldMoveTaskState)state; }
        }

        public EntityFilterType BlockedTilesFilter => this.FlowFieldMetadata.Filter;

        public UnitComponentFlowFieldMoveTask(UnitComponentFlowFieldMoveTaskState state, Unit unit) : base(state, unit)
        {
            // The unit's velocity is zeroed when the task is created.
            this.CurrentVelocity = Vector2.zero;
            this.flowFieldMetadata = new FlowFieldMetadata(State.flowFieldMetadata);
        }

        public WorldPosition GetMoveDirection()
        {
            FlowFieldsManager ffManager = this.Unit.MapInstance.FlowFieldsManager;
            FlowField field;

            if (this.flowFieldId >= 0)
            {
                field = ffManager.GetFlowField(this.flowFieldId);
            }
            else
            {
                // GetOrCreateFlowField writes the id into flowFieldId, so later calls take the
                // direct lookup branch.
                field = ffManager.GetOrCreateFlowField(this.FlowFieldMetadata, out flowFieldId);
            }

            var gridPos = Unit.CenterPosition.ToGridPosition();

            return field.GetDirection(gridPos.x, gridPos.y);
        }
    }
}
