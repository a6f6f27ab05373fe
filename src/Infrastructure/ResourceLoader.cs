using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Loads assets of type T from the engine's Resources by path, caching each path's result;
	/// a missing asset gives null and is logged when loggingEnabled.
	/// </summary>
	public static class ResourceLoader<T>
	{
		private static readonly Dictionary<string, T> cache = new Dictionary<string, T>();

		public static T GetResource(string folder, string name, bool loggingEnabled = true)
		{
			return GetResource(folder + "/" + name, loggingEnabled);
		}

		public static T GetResource(string path, bool loggingEnabled = true)
		{
			if (!cache.TryGetValue(path, out T result) || Missing(result))
			{
				result = cache[path] = (T)(object)Resources.Load(path, typeof(T));
			}
			if (Missing(result) && loggingEnabled)
			{
				Debug.LogWarning("Missing resource: " + path + " (" + typeof(T).Name + ")");
			}
			return result;
		}

		private static bool Missing(T asset) => asset is Object obj ? obj == null : asset == null;
	}
}
