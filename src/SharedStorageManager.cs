/*
 * Wraps a serializable inventory state in an Inventory exposed as SharedStorage. The nested State
 * owns that inventory state.
 */
namespace RalsaNo
{
	using System;
	using RalsaNo.State;

	public class SharedStorageManager
	{
		public Inventory SharedStorage { get; protected set; }

		protected MapInstance map;
		protected State state;

		public SharedStorageManager(State state, MapInstance map)
		{
			this.map = map;
			this.state = state;
			this.SharedStorage = new Inventory(state.sharedStorageState);
		}

		[Serializable]
		public class State
		{
			public InventoryState sharedStorageState;

			public State()
			{
				this.sharedStorageState = new InventoryState();
			}
		}
	}
}
