using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// What a component state is made from: the config path and key of the component's config
	/// (empty for components made in code) and the states of its child components.
	/// </summary>
	public struct InstanceComponentData
	{
		public string configPath;
		public string key;
		public List<GameComponentState> subComponents;
	}
}
