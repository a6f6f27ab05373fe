/*
 * Base for components owned by a unit, giving typed access to that unit and its component state.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class UnitComponent : TypedMapEntityComponent, IUnitComponent
	{
		public UnitComponent ThisUnit => this;
		public Unit Unit => (Unit) (this.entity);
		protected State.UnitComponentState UnitCompState => (State.UnitComponentState)this.state;

		public UnitComponent(State.UnitComponentState state, Unit unit) : base(state, unit)
		{
			;
		}

		uint IMapEntityComponent.EntityId => this.EntityId;
	}
}
