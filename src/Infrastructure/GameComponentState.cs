using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Saved state of a component; a component is an entity itself and may hold child components.
	/// The id is given by the entity the state is added to.
	/// </summary>
	[Serializable]
	public abstract class GameComponentState : GameEntityState
	{
		protected GameComponentState(List<GameComponentState> components) : base(0, components)
		{
		}

		/// <summary>
		/// Makes the live component for this state on obj; null when obj cannot hold it.
		/// </summary>
		public abstract GameComponent CreateComponent(GameEntity obj);
	}
}
