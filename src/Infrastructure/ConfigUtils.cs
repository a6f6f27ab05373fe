using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Conversions of config values. A set is a list ([a, b]), a comma string ("a,b") or an
	/// object whose values are the members; a vector, colour or grid position is a list of
	/// numbers or a comma string; a type is its key.
	/// </summary>
	public static class ConfigUtils
	{
		private static System.Reflection.MethodInfo typeLookup;

		public static T ParseConfigValue<T>(this object value)
		{
			return (T)ParseConfigValue(value, typeof(T));
		}

		public static T ParseConfigValue<T>(this ConfigEntity config, string key)
		{
			return config.GetValue<T>(key);
		}

		public static T ParseConfigValue<T>(this ConfigEntity config, string key, T defaultValue)
		{
			return config.GetValueOrDefault(key, defaultValue);
		}

		/// <summary>
		/// Converts a raw config value (string, double, bool, list, entity) to type.
		/// </summary>
		public static object ParseConfigValue(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
			}
			var text = value as string;
			var list = value as List<object>;
			if (type == typeof(string))
			{
				return value is bool b ? (b ? "true" : "false") : System.Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (type.IsEnum)
			{
				return text != null ? Enum.Parse(type, text.Trim(), true) : Enum.ToObject(type, System.Convert.ToInt64(value));
			}
			if (type == typeof(bool))
			{
				return text != null ? text.Trim() == "1" || (text.Trim() != "0" && bool.Parse(text.Trim())) : System.Convert.ToDouble(value) != 0;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				var number = text != null ? double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return System.Convert.ChangeType(type == typeof(int) || type == typeof(long) ? Math.Round(number) : number, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Vector3) || type == typeof(Vector2))
			{
				var n = ParseNumbers(value);
				var v = new Vector3(n[0], n.Length > 1 ? n[1] : 0f, n.Length > 2 ? n[2] : 0f);
				return type == typeof(Vector3) ? (object)v : (Vector2)v;
			}
			if (type == typeof(Color))
			{
				return text != null ? ParseColor(text) : ParseColor(ParseNumbers(value));
			}
			if (type == typeof(GridPosition))
			{
				var n = ParseNumbers(value);
				return new GridPosition(Mathf.RoundToInt(n[0]), Mathf.RoundToInt(n.Length > 1 ? n[1] : n[0]));
			}
			if (type == typeof(RangeValue))
			{
				if (list != null)
				{
					var n = ParseNumbers(list);
					return new RangeValue(n[0], n[n.Length - 1]);
				}
				return text != null ? new RangeValue(text) : new RangeValue(System.Convert.ToSingle(value, CultureInfo.InvariantCulture));
			}
			if (typeof(TypeBase).IsAssignableFrom(type))
			{
				var key = ParseConfigValue<string>(value).Trim();
				return GetTypeByKey(type, key);
			}
			// ICreateFromConfig and ICreateFromString types, and others built the same way.
			var constructor = type.GetConstructor(new[] { value.GetType() });
			if (constructor != null && (value is ConfigEntity || text != null))
			{
				return constructor.Invoke(new[] { value });
			}
			if (list != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var result = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
				{
					result.Add(ParseConfigValue(item, type.GetGenericArguments()[0]));
				}
				return result;
			}
			throw new InvalidCastException("Cannot read config value '" + value + "' as " + type.Name);
		}

		/// <summary>
		/// The members of the set at key (empty when key is missing), or the values of config itself
		/// when key is null.
		/// </summary>
		public static HashSet<string> ParseSet(this ConfigEntity config, string key = null)
		{
			return new HashSet<string>(GetSetMembers(config, key, false).Select(x => ParseConfigValue<string>(x).Trim()));
		}

		/// <summary>
		/// The set at key with each member converted to T; a missing key gives an empty set unless required.
		/// </summary>
		public static HashSet<T> ParseSetType<T>(this ConfigEntity config, string key, bool required = false)
		{
			return new HashSet<T>(GetSetMembers(config, key, required).Select(x => ParseConfigValue<T>(x is string s ? s.Trim() : x)));
		}

		private static IEnumerable<object> GetSetMembers(ConfigEntity config, string key, bool required)
		{
			object value = config;
			if (key != null && !config.TryGetRaw(key, out value))
			{
				if (required)
				{
					throw new KeyNotFoundException("No config set at " + config.ChildPath(key));
				}
				return Enumerable.Empty<object>();
			}
			if (value is ConfigEntity entity)
			{
				return entity.ChildNames.Select(x => entity.GetValue<object>(x));
			}
			if (value is List<object> list)
			{
				return list;
			}
			if (value is string text)
			{
				return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
			return value == null ? Enumerable.Empty<object>() : new[] { value };
		}

		/// <summary>
		/// The entries of the object at key (or of config when key is null) with values converted
		/// to T; empty when key is missing.
		/// </summary>
		public static Dictionary<string, T> ParseDictionary<T>(this ConfigEntity config, string key = null)
		{
			return ParseDictionarySpecificKey<string, T>(config, key);
		}

		public static Dictionary<string, T> ParseDictionary<T>(this ConfigEntity config, Func<ConfigEntity, string, T> parser)
		{
			return ParseDictionary(config, null, parser);
		}

		/// <summary>
		/// Builds each value with parser from the child entity and its key.
		/// </summary>
		public static Dictionary<string, T> ParseDictionary<T>(this ConfigEntity config, string key, Func<ConfigEntity, string, T> parser)
		{
			var entity = key == null ? config : config.GetChild(key, false);
			var result = new Dictionary<string, T>();
			foreach (var name in entity?.ChildNames ?? new string[0])
			{
				result[name] = parser(entity.GetValueOrDefault<ConfigEntity>(name), name);
			}
			return result;
		}

		/// <summary>
		/// Like ParseDictionary, with the keys converted to K too.
		/// </summary>
		public static Dictionary<K, V> ParseDictionarySpecificKey<K, V>(this ConfigEntity config, string key = null)
		{
			var entity = key == null ? config : config.GetChild(key, false);
			var result = new Dictionary<K, V>();
			foreach (var name in entity?.ChildNames ?? new string[0])
			{
				result[ParseConfigValue<K>(name)] = entity.GetValue<V>(name);
			}
			return result;
		}

		/// <summary>
		/// A number, or the product of a list or of a string such as "12*1.5".
		/// </summary>
		public static float ParseMultiNumber(this ConfigEntity config, string key, float? defaultValue = null)
		{
			if (!config.TryGetRaw(key, out var value) && defaultValue.HasValue)
			{
				return defaultValue.Value;
			}
			var parts = value is string text ? text.Split('*') : value is List<object> list ? list.ToArray() : new[] { config.GetValue<object>(key) };
			return parts.Aggregate(1f, (product, x) => product * ParseConfigValue<float>(x));
		}

		/// <summary>
		/// An integer is absolute; a fraction ("0.25") or a percentage ("25%") is relative to sizeRef.
		/// </summary>
		public static int GetIntAbsOrRel(this ConfigEntity config, string key, float sizeRef, int defaultValue)
		{
			if (!config.TryGetRaw(key, out var value) || value == null)
			{
				return defaultValue;
			}
			if (value is string text && text.Trim().EndsWith("%"))
			{
				return Mathf.RoundToInt(ParseConfigValue<float>(text.Trim().TrimEnd('%')) / 100f * sizeRef);
			}
			var number = ParseConfigValue<double>(value);
			return number == Math.Floor(number) ? (int)number : Mathf.RoundToInt((float)number * sizeRef);
		}

		/// <summary>
		/// Two numbers (fractions of the map) multiplied by sizeRef.
		/// </summary>
		public static GridPosition GetGridFromFloatAndMul(this ConfigEntity config, string key, float sizeRef)
		{
			var n = ParseNumbers(config.GetValue<object>(key));
			return new GridPosition(Mathf.RoundToInt(n[0] * sizeRef), Mathf.RoundToInt(n[n.Length - 1] * sizeRef));
		}

		/// <summary>
		/// "#RRGGBB", "#RRGGBBAA", "RRGGBB", a colour name or "r,g,b[,a]" (0-1, or 0-255 when any is
		/// above 1).
		/// </summary>
		public static Color ParseColor(string text)
		{
			text = text.Trim();
			if (ColorUtility.TryParseHtmlString(text, out var color) || ColorUtility.TryParseHtmlString("#" + text, out color))
			{
				return color;
			}
			return ParseColor(ParseNumbers(text));
		}

		private static Color ParseColor(float[] n)
		{
			var scale = n.Any(x => x > 1f) ? 255f : 1f;
			return new Color(n[0] / scale, n[1] / scale, n[2] / scale, n.Length > 3 ? n[3] / scale : 1f);
		}

		/// <summary>
		/// The registered type of that key; an empty key gives null and an unknown one throws.
		/// </summary>
		private static object GetTypeByKey(Type type, string key)
		{
			if (key.Length == 0)
			{
				return null;
			}
			typeLookup ??= typeof(TypesManager).GetMethods().First(x => x.Name == nameof(TypesManager.GetByKeyWithNull) && x.IsGenericMethodDefinition && x.GetParameters().Length == 1);
			return typeLookup.MakeGenericMethod(type).Invoke(null, new object[] { key }) ?? throw new KeyNotFoundException("No " + type.Name + " with key " + key);
		}

		private static float[] ParseNumbers(object value)
		{
			IEnumerable<object> parts = value is List<object> list ? list : value is string text ? text.Trim().Trim('(', ')', '[', ']').Split(',') : new[] { value };
			return parts.Select(x => ParseConfigValue<float>(x)).ToArray();
		}
	}
}
