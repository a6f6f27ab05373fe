using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// A live object built from its saved state: each component state becomes a component, keyed by
	/// its id. Adding and removing components keeps the state in step, so the state is what is saved.
	/// </summary>
	public class GameEntity : IGameEntity
	{
		protected GameEntityState state;
		protected Dictionary<uint, GameComponent> components = new Dictionary<uint, GameComponent>();
		private uint statelessId;
		private uint lastStatelessId = uint.MaxValue;

		public event Action<GameComponent> onChildComponentAdded;
		public event Action<GameComponent> onChildComponentRemoved;

		/// <summary>
		/// The id in the state; a component without state gets one (from the top down) when added.
		/// </summary>
		public uint EntityId => state != null ? state.id : statelessId;
		public GameEntity ThisEntity => this;

		/// <summary>
		/// A null state (a component made in code) has no saved components.
		/// </summary>
		public GameEntity(GameEntityState state)
		{
			this.state = state;
			foreach (var componentState in state?.components.ToArray() ?? new GameComponentState[0])
			{
				CacheComponent(componentState);
			}
		}

		public IEnumerable<GameComponent> GetComponents()
		{
			return components.Values;
		}

		public IEnumerable<T> GetComponentsOfType<T>()
		{
			return components.Values.OfType<T>();
		}

		public T GetComponentOfType<T>()
		{
			return components.Values.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Null when there is no component with that id or it is not a T.
		/// </summary>
		public T GetComponentById<T>(uint id) where T : class
		{
			return components.TryGetValue(id, out var component) ? component as T : null;
		}

		public virtual GameComponent AddComponent(GameComponentState componentState)
		{
			state.AddComponentState(componentState);
			var component = CacheComponent(componentState);
			if (component != null)
			{
				onChildComponentAdded?.Invoke(component);
			}
			return component;
		}

		/// <summary>
		/// Adds a component that has no state, so it is not saved; handlers hear of it as of any other.
		/// </summary>
		public void AddStatelessComponent(GameComponent component)
		{
			((GameEntity)component).statelessId = lastStatelessId--;
			components[component.EntityId] = component;
			onChildComponentAdded?.Invoke(component);
		}

		/// <summary>
		/// Drops the component and its state; handlers hear of it before the component cleans up.
		/// </summary>
		public void RemoveComponent(GameComponent component)
		{
			if (component == null || !components.Remove(component.EntityId))
			{
				return;
			}
			if (component.state is GameComponentState componentState)
			{
				state.RemoveComponentState(componentState);
			}
			onChildComponentRemoved?.Invoke(component);
			component.ComponentRemoved();
		}

		/// <summary>
		/// Called once the entity is gone; every component cleans up.
		/// </summary>
		public virtual void ObjectDestroyed()
		{
			foreach (var component in components.Values.ToArray())
			{
				component.ComponentRemoved();
			}
		}

		/// <summary>
		/// Makes the live component of a state that is already in this entity's state.
		/// </summary>
		protected virtual GameComponent CacheComponent(GameComponentState componentState)
		{
			var component = componentState.CreateComponent(this);
			if (component != null)
			{
				components[componentState.id] = component;
			}
			return component;
		}
	}
}
