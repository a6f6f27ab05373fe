using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Gives every type (type class config key and type key) an int id, unique over all classes;
	/// a key keeps its id for as long as the state lives.
	/// </summary>
	public class TypeIdsManager
	{
		private readonly TypeIdsManagerState state;
		private readonly Dictionary<int, string> keys = new Dictionary<int, string>();

		public TypeIdsManager(TypeIdsManagerState state)
		{
			this.state = state;
			foreach (var classIds in state.ids.Values)
			{
				foreach (var pair in classIds)
				{
					keys[pair.Value] = pair.Key;
				}
			}
		}

		/// <summary>
		/// The id of the type, given a new one the first time it is asked for.
		/// </summary>
		public int GetId(string typeConfigKey, string key)
		{
			if (!state.ids.TryGetValue(typeConfigKey, out var classIds))
			{
				state.ids[typeConfigKey] = classIds = new Dictionary<string, int>();
			}
			if (!classIds.TryGetValue(key, out var id))
			{
				classIds[key] = id = state.nextId++;
				keys[id] = key;
			}
			return id;
		}

		/// <summary>
		/// The key that was given the id, also for types no longer in the config; null for an
		/// unknown id.
		/// </summary>
		public string GetKey<T>(int id) where T : TypeBase
		{
			return keys.TryGetValue(id, out var key) ? key : null;
		}
	}
}
