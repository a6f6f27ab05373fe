using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// A part of an entity, built from its state. It is an entity itself, so it can hold child
	/// components, and its EntityId is its id within the owner.
	/// </summary>
	public class GameComponent : GameEntity, IGameComponent
	{
		protected GameEntity entity;

		public GameComponent ThisComponent => this;

		public GameComponent(GameComponentState state, GameEntity entity) : base(state)
		{
			this.entity = entity;
		}

		/// <summary>
		/// Called when the component is removed or its entity destroyed; overrides drop their
		/// subscriptions and call the base, which passes it on to the child components.
		/// </summary>
		public virtual void ComponentRemoved()
		{
			foreach (var component in components.Values.ToArray())
			{
				component.ComponentRemoved();
			}
		}
	}
}
