using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// The ids given to types, per type class config key and then per type key; kept in the save so
	/// saved type ids still mean the same type when the config changes.
	/// </summary>
	[Serializable]
	public class TypeIdsManagerState
	{
		public Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
		public int nextId = 1;
	}
}
