using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Values defined from a level on: the config's child names are numbers ("0", "5", "12.5") and a
	/// level takes the value of the highest entry at or below it (the first entry below that).
	/// </summary>
	public class RangeDefintions<T>
	{
		public class Node
		{
			public float key;
			public T val;
		}

		private readonly List<Node> nodes = new List<Node>();

		/// <summary>
		/// parser gets each raw config value and its child name; without one the value is read as a
		/// T (a dictionary from an object). A null config gives no entries.
		/// </summary>
		public RangeDefintions(ConfigEntity config, Func<object, string, T> parser = null)
		{
			foreach (var name in config?.ChildNames ?? new string[0])
			{
				config.TryGetRaw(name, out var value);
				nodes.Add(new Node { key = float.Parse(name, NumberStyles.Float, CultureInfo.InvariantCulture), val = parser != null ? parser(value, name) : Parse(value) });
			}
			nodes.Sort((a, b) => a.key.CompareTo(b.key));
		}

		private static T Parse(object value)
		{
			var type = typeof(T);
			if (value is ConfigEntity entity && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var method = typeof(ConfigUtils).GetMethods().First(x => x.Name == nameof(ConfigUtils.ParseDictionarySpecificKey) && x.GetGenericArguments().Length == 2);
				return (T)method.MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new object[] { entity, null });
			}
			return (T)ConfigUtils.ParseConfigValue(value, type);
		}

		public IEnumerable<Node> GetAllNodes()
		{
			return nodes;
		}

		public T GetValue(float level)
		{
			return GetValue(level, out _);
		}

		/// <summary>
		/// lastWithValue is the level of the entry used.
		/// </summary>
		public T GetValue(float level, out float lastWithValue)
		{
			var index = GetIndex(level);
			lastWithValue = index < 0 ? 0 : nodes[index].key;
			return index < 0 ? default(T) : nodes[index].val;
		}

		/// <summary>
		/// For number values: the level at which value would be reached, going linearly between the
		/// entries and held at the first and last one.
		/// </summary>
		public float GetInbetweenFloat(float value)
		{
			if (nodes.Count == 0)
			{
				return 0;
			}
			for (var i = 0; i < nodes.Count - 1; i++)
			{
				float from = Convert.ToSingle(nodes[i].val), to = Convert.ToSingle(nodes[i + 1].val);
				if (value < to)
				{
					return value <= from ? nodes[i].key : Mathf.Lerp(nodes[i].key, nodes[i + 1].key, (value - from) / (to - from));
				}
			}
			return nodes[nodes.Count - 1].key;
		}

		/// <summary>
		/// For RangeValue values: a level between two entries gives the range that far between theirs.
		/// </summary>
		public RangeValue GetInbetweenRange(float level)
		{
			var index = GetIndex(level);
			if (index < 0)
			{
				return null;
			}
			var range = (RangeValue)(object)nodes[index].val;
			if (index == nodes.Count - 1 || level <= nodes[index].key)
			{
				return new RangeValue(range.min, range.max);
			}
			var next = (RangeValue)(object)nodes[index + 1].val;
			var t = (level - nodes[index].key) / (nodes[index + 1].key - nodes[index].key);
			return new RangeValue(Mathf.Lerp(range.min, next.min, t), Mathf.Lerp(range.max, next.max, t));
		}

		/// <summary>
		/// The part of min..max that each entry covers, with its value, in level order.
		/// </summary>
		public IEnumerable<(RangeValue, T)> GetAllRanges(float min, float max)
		{
			for (var i = 0; i < nodes.Count; i++)
			{
				var from = i == 0 ? min : Mathf.Max(min, nodes[i].key);
				var to = i == nodes.Count - 1 ? max : Mathf.Min(max, nodes[i + 1].key);
				if (from < to || (from == to && i == GetIndex(from)))
				{
					yield return (new RangeValue(from, to), nodes[i].val);
				}
			}
		}

		private int GetIndex(float level)
		{
			var index = nodes.Count > 0 ? 0 : -1;
			for (var i = 1; i < nodes.Count && nodes[i].key <= level; i++)
			{
				index = i;
			}
			return index;
		}
	}
}
