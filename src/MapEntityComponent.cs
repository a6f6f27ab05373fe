/*
 * Base for components attached to a map entity. It gives typed access to the owning entity, its
 * map and the component state. It also builds reference states that identify the component by its
 * own id and its entity's id.
 */
using Infrastructure;
using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class MapEntityComponent : GameComponent, IMapEntityComponent
	{
		public MapEntityComponent ThisMapEntity => this;
		public MapEntity MapEntity => (MapEntity)(this.entity);
		protected State.MapEntityComponentState MapCompState => (State.MapEntityComponentState)this.state;
		public MapInstance Map => MapEntity.MapInstance;

		public MapEntityComponent(State.MapEntityComponentState state, MapEntity obj) : base(state, obj)
		{
		}

		/// <summary>
		/// Empty by default; subclasses may override it.
		/// </summary>
		public virtual void InitAfterCaching()
		{
			;
		}

		public State.MapObjectComponentRefState GetObjectRef()
		{
			return new State.MapObjectComponentRefState(this.EntityId, this.MapEntity.EntityId);
		}

		public State.MapEntityComponentRefState GetEntityRef()
		{
			return new State.MapEntityComponentRefState(this.EntityId, this.MapEntity.EntityId, GameUtils.GetMapEntityClassFromObj(this.MapEntity));
		}

		uint IMapEntityComponent.EntityId => this.EntityId;
	}
}
