using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Saved state of an entity: its id and the states of its components. Each component state gets
	/// an id unique within this entity (from 1) as it is added.
	/// </summary>
	[Serializable]
	public class GameEntityState
	{
		public uint id;
		public List<GameComponentState> components;
		public uint lastComponentId;

		public GameEntityState(uint id, List<GameComponentState> components)
		{
			this.id = id;
			this.components = new List<GameComponentState>();
			if (components != null)
			{
				foreach (var component in components)
				{
					AddComponentState(component);
				}
			}
		}

		/// <summary>
		/// False keeps the entity out of a save.
		/// </summary>
		public virtual bool ShouldSave => true;

		public void AddComponentState(GameComponentState componentState)
		{
			componentState.id = ++lastComponentId;
			components.Add(componentState);
		}

		public void RemoveComponentState(GameComponentState componentState)
		{
			components.Remove(componentState);
		}
	}
}
