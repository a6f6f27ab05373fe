/*
 * AI that defends around a home position. It reads aggro, deaggro and indirect ranges from config
 * and tracks a chase task and a return task, clearing each reference when that component is
 * removed.
 */
using RalsaNo.State;
using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentDefensiveAi : UnitComponentAiBase
    {
        public float UnitAggroRange { get; protected set; }
        public float BuildingAggroRange { get; protected set; }
        public float DeaggroRange { get; protected set; }
        public float IndirectRange { get; protected set; }

        public UnitComponentChaseTask ChaseTask { get; set; }
        public UnitComponentMoveTask ReturnTask { get; set; }

        public WorldPosition HomePosition => State.homePosition;

        protected new UnitComponentDefensiveAiState State
        {
            get { return (UnitComponentDefensiveAiState)state; }
        }

        public UnitComponentDefensiveAi(UnitComponentDefensiveAiState state, Unit unit) : base(state, unit)
        {
            // The building aggro, unit aggro and indirect ranges are required. The deaggro range
            // defaults to the unit aggro range.
            this.BuildingAggroRange = ComponentConfig.GetValue<float>("building-aggro-range");
            this.UnitAggroRange = ComponentConfig.GetValue<float>("unit-aggro-range");
            this.DeaggroRange = ComponentConfig.GetValueOrDefault(ConfigConstants.PropertyDeaggroRange, this.UnitAggroRange);
            this.IndirectRange = ComponentConfig.GetValue<float>("indirect-range");
        }

        public void SetHomePosition(WorldPosition newHome)
        {
            State.homePosition = newHome;
        }

        protected override void ComponentRemoved(Infrastructure.GameComponent component)
        {
            if (component == ChaseTask)
            {
                ChaseTask = null;
            }
            else if (component == ReturnTask)
            {
                ReturnTask = null;
            }

            // The base call still runs after a match, because the chase or return task can also be
            // the MoveTask and must be cleared there too.
            base.ComponentRemoved(component);
        }
    }
}
