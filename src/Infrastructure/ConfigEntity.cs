using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// One object of the config tree. Values are strings, doubles, bools, null, List&lt;object&gt;
	/// or child entities; paths are dotted keys relative to this entity ("economy.economyticktime").
	/// </summary>
	public class ConfigEntity
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public ConfigEntity(string key = "", string configPath = "")
		{
			Key = key;
			ConfigPath = configPath;
		}

		/// <summary>
		/// The last part of the path; empty for a root.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// The dotted path from the root of the config this entity was loaded into.
		/// </summary>
		public string ConfigPath { get; }

		public string[] ChildNames => values.Keys.ToArray();

		public IEnumerable<ConfigEntity> GetChildEntities()
		{
			return values.Values.OfType<ConfigEntity>();
		}

		public bool HasPath(string path)
		{
			return TryGetRaw(path, out _);
		}

		public bool HasChild(string path)
		{
			return TryGetRaw(path, out _);
		}

		public bool HasConfigEntityChild(string path)
		{
			return TryGetRaw(path, out var value) && value is ConfigEntity;
		}

		/// <summary>
		/// The entity at path; a missing path throws when required, else gives null.
		/// </summary>
		public ConfigEntity GetChild(string path, bool required = true)
		{
			if (TryGetRaw(path, out var value) && value is ConfigEntity entity)
			{
				return entity;
			}
			if (required)
			{
				throw new KeyNotFoundException("No config entity at " + ChildPath(path));
			}
			return null;
		}

		/// <summary>
		/// The value at path converted to T (see ConfigUtils.ParseConfigValue); a missing path throws.
		/// </summary>
		public T GetValue<T>(string path)
		{
			if (!TryGetRaw(path, out var value))
			{
				throw new KeyNotFoundException("No config value at " + ChildPath(path));
			}
			return ConfigUtils.ParseConfigValue<T>(value);
		}

		public T GetValueOrDefault<T>(string path, T defaultValue = default)
		{
			return TryGetRaw(path, out var value) && value != null ? ConfigUtils.ParseConfigValue<T>(value) : defaultValue;
		}

		public bool TryGetRaw(string path, out object value)
		{
			value = null;
			var entity = this;
			var parts = path.Split('.');
			for (var i = 0; i < parts.Length; i++)
			{
				if (entity == null || !entity.values.TryGetValue(parts[i], out value))
				{
					value = null;
					return false;
				}
				entity = value as ConfigEntity;
			}
			return true;
		}

		/// <summary>
		/// The entity at path, made (or put in place of a plain value) where missing.
		/// </summary>
		public ConfigEntity GetOrAddChild(string path)
		{
			var entity = this;
			foreach (var part in path.Split('.'))
			{
				if (!(entity.values.TryGetValue(part, out var value) && value is ConfigEntity child))
				{
					child = new ConfigEntity(part, entity.ChildPath(part));
					entity.values[part] = child;
				}
				entity = child;
			}
			return entity;
		}

		/// <summary>
		/// Sets a plain value at path, replacing what was there.
		/// </summary>
		public void SetValue(string path, object value)
		{
			var last = path.LastIndexOf('.');
			var parent = last < 0 ? this : GetOrAddChild(path.Substring(0, last));
			parent.values[path.Substring(last + 1)] = value;
		}

		public string ChildPath(string key)
		{
			return ConfigPath.Length == 0 ? key : ConfigPath + "." + key;
		}

		/// <summary>
		/// Every plain value below this entity, keyed by its dotted path relative to it.
		/// </summary>
		public IEnumerator<KeyValuePair<string, object>> GetEnumeratorRecursive()
		{
			foreach (var pair in values)
			{
				if (pair.Value is ConfigEntity child)
				{
					var sub = child.GetEnumeratorRecursive();
					while (sub.MoveNext())
					{
						yield return new KeyValuePair<string, object>(pair.Key + "." + sub.Current.Key, sub.Current.Value);
					}
				}
				else
				{
					yield return pair;
				}
			}
		}

		public override string ToString()
		{
			return "ConfigEntity " + ConfigPath;
		}
	}
}
