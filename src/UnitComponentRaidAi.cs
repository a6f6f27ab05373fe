/*
 * AI for raiding units. It exposes a group id from State and tracks a chase task, clearing that
 * reference when the component is removed.
 */
using RalsaNo.State;

namespace RalsaNo
{
    public class UnitComponentRaidAi : UnitComponentAiBase
    {
        public uint GroupId => this.State.groupId;

        public UnitComponentChaseTask ChaseTask { get; set; }

        protected new UnitComponentRaidAiState State
        {
            get { return (UnitComponentRaidAiState)state; }
        }

        public UnitComponentRaidAi(UnitComponentRaidAiState state, Unit unit) : base(state, unit)
        {
        }

        protected override void ComponentRemoved(Infrastructure.GameComponent component)
        {
            if (component == ChaseTask)
            {
                ChaseTask = null;
            }

            // The base call still runs because the chase task can also be the MoveTask, which must
            // be cleared as well.
            base.ComponentRemoved(component);
        }
    }
}
