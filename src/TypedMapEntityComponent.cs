/*
 * Extends map entity components with a key and an optional config path taken from the component
 * state. ComponentConfig looks that path up in the game config each time it is read and returns
 * null when the path is empty.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TypedMapEntityComponent : MapEntityComponent
	{
		public TypedMapEntity MapEntity => (TypedMapEntity)(this.entity);
		public string Key => MapCompState.key;
		protected State.TypedMapEntityComponentState MapCompState => (State.TypedMapEntityComponentState)this.state;

		protected ConfigEntity ComponentConfig
		{
			get
			{
				if (!string.IsNullOrEmpty(this.MapCompState.configPath))
					return GameConfig.Config.GetChild(MapCompState.configPath, false);
				return null;
			}
		}

		public TypedMapEntityComponent(State.TypedMapEntityComponentState state, MapEntity obj) : base(state, obj)
		{
		}

		public override string ToString()
		{
			// Leaves the key empty if there is no config path, because ComponentConfig is then null.
			return this.MapEntity.DebugName + "." + this.ComponentConfig?.Key;
		}
	}
}
