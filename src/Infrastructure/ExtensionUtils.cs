using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Infrastructure
{
	/// <summary>
	/// Extension helpers for collections, numbers, strings and engine objects.
	/// </summary>
	public static class ExtensionUtils
	{
		private const float FloatEpsilon = 0.0001f;

		/// <summary>The text of key formatted with args; see TextUtils.</summary>
		public static string GetText(this string key, params object[] args) => TextUtils.GetText(key, args);

		public static V GetOrDefault<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default)
		{
			return key != null && dict.TryGetValue(key, out V value) ? value : defaultValue;
		}

		/// <summary>The value of key, or a new one from create when key is missing (not stored).</summary>
		public static V GetOrDefaultFunc<K, V>(this IDictionary<K, V> dict, K key, Func<V> create)
		{
			return key != null && dict.TryGetValue(key, out V value) ? value : create();
		}

		/// <summary>The value of key; a missing key is first stored with defaultValue.</summary>
		public static V GetOrAdd<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default)
		{
			if (!dict.TryGetValue(key, out V value))
			{
				dict[key] = value = defaultValue;
			}
			return value;
		}

		public static V GetOrAddFunc<K, V>(this IDictionary<K, V> dict, K key, Func<V> create)
		{
			if (!dict.TryGetValue(key, out V value))
			{
				dict[key] = value = create();
			}
			return value;
		}

		public static V GetOrAddNew<K, V>(this IDictionary<K, V> dict, K key) where V : new()
		{
			return dict.GetOrAddFunc(key, () => new V());
		}

		public static void AddToKey<K>(this IDictionary<K, int> dict, K key, int amount)
		{
			dict[key] = dict.GetOrDefault(key) + amount;
		}

		/// <summary>Lowers the count of key, removing the key when it reaches zero or less.</summary>
		public static void ReduceAndDeleteIfZero<K>(this IDictionary<K, int> dict, K key, int amount)
		{
			int left = dict.GetOrDefault(key) - amount;
			if (left > 0)
			{
				dict[key] = left;
			}
			else
			{
				dict.Remove(key);
			}
		}

		/// <summary>Removes item from the collection of key, and the key with its last item.</summary>
		public static bool RemoveAndDeleteIfLast<K, T>(this IDictionary<K, HashSet<T>> dict, K key, T item)
		{
			if (!dict.TryGetValue(key, out HashSet<T> items))
			{
				return false;
			}
			bool removed = items.Remove(item);
			if (items.Count == 0)
			{
				dict.Remove(key);
			}
			return removed;
		}

		public static void RemoveAll<K, V>(this IDictionary<K, V> dict, IEnumerable<K> keys)
		{
			foreach (K key in keys)
			{
				dict.Remove(key);
			}
		}

		public static Dictionary<K, V> ArraysToDict<K, V>(this K[] keys, V[] values)
		{
			var result = new Dictionary<K, V>();
			for (int i = 0; keys != null && i < keys.Length; i++)
			{
				result[keys[i]] = values[i];
			}
			return result;
		}

		public static void ToArrays<K, V>(this IDictionary<K, V> dict, out K[] keys, out V[] values)
		{
			keys = dict?.Keys.ToArray();
			values = dict?.Values.ToArray();
		}

		public static void Iterate<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
			{
				action(item);
			}
		}

		public static bool IsSingle<T>(this IEnumerable<T> items) => items.Take(2).Count() == 1;

		/// <summary>The position of item, or -1.</summary>
		public static int IndexOf<T>(this IEnumerable<T> items, T item)
		{
			int i = 0;
			foreach (T x in items)
			{
				if (EqualityComparer<T>.Default.Equals(x, item))
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

		/// <summary>Whether no item matches predicate.</summary>
		public static bool IsEmpty<T>(this IEnumerable<T> items, Func<T, bool> predicate) => !items.Any(predicate);

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

		public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> others) => others.Any(items.Contains);

		public static IEnumerable<T> CombineSublists<T>(this IEnumerable<IEnumerable<T>> lists) => lists.SelectMany(x => x);

		public static List<T> MakeList<T>(this IEnumerable<T> items) => new List<T>(items);

		public static List<T> GetCopy<T>(this IEnumerable<T> items) => new List<T>(items);

		public static string JoinString<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

		/// <summary>Shuffles list in place with the shared random generator.</summary>
		public static void RandomizeOrder<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = RandomGenerator.StaticInt(0, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
		}

		public static int SizeX<T>(this T[,] grid) => grid.GetLength(0);

		public static int SizeY<T>(this T[,] grid) => grid.GetLength(1);

		public static GridPosition GetSize<T>(this T[,] grid) => new GridPosition(grid.GetLength(0), grid.GetLength(1));

		/// <summary>a greater than b by more than float noise.</summary>
		public static bool FloatGreater(this float a, float b) => a > b + FloatEpsilon;

		/// <summary>Rounds down, but a value a hair below a whole number (2.99999) counts as that number.</summary>
		public static int RoundToIntFixInaccuracyDown(this float value) => Mathf.FloorToInt(value + FloatEpsilon);

		/// <summary>Rounds up, but a value a hair above a whole number (3.00001) counts as that number.</summary>
		public static int RoundToIntFixInaccuracyUp(this float value) => Mathf.CeilToInt(value - FloatEpsilon);

		public static bool IsNan(this Vector2 v) => float.IsNaN(v.x) || float.IsNaN(v.y);

		public static bool IsNan(this Vector3 v) => float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);

		/// <summary>The text as one CSV cell: quoted, with quotes doubled, when it holds a comma, quote or line break.</summary>
		public static string StringToCSVCell(this string text)
		{
			if (text == null || text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0)
			{
				return text ?? "";
			}
			return '"' + text.Replace("\"", "\"\"") + '"';
		}

		/// <summary>The text escaped for use inside a JSON string literal.</summary>
		public static string EscapeStringToJson(this string text)
		{
			var sb = new StringBuilder();
			foreach (char c in text ?? "")
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>Destroys every child object of parent.</summary>
		public static void DestroyChildren(this Transform parent)
		{
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(parent.GetChild(i).gameObject);
			}
		}

		/// <summary>A copy of prefab made a child of parent.</summary>
		public static T InstantiateChild<T>(this Transform parent, T prefab) where T : Object => Utils.InstantiateChild(prefab, parent);

		/// <summary>"Root/Parent/Name": the object's path in the hierarchy, for logs.</summary>
		public static string GetFullObjectPathName(this GameObject obj)
		{
			string path = obj.name;
			for (Transform t = obj.transform.parent; t != null; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}

		/// <summary>The object's CanvasGroup, added when missing.</summary>
		public static CanvasGroup GetCanvasGroup(this Component component) => component.gameObject.GetCanvasGroup();

		public static CanvasGroup GetCanvasGroup(this GameObject obj)
		{
			var cg = obj.GetComponent<CanvasGroup>();
			return cg != null ? cg : obj.AddComponent<CanvasGroup>();
		}

		/// <summary>Sets the alpha of the object's CanvasGroup (cg when given) and returns that group.</summary>
		public static CanvasGroup SetAlpha(this GameObject obj, float alpha, CanvasGroup cg = null)
		{
			cg = cg ?? obj.GetCanvasGroup();
			cg.alpha = alpha;
			return cg;
		}

		public static CanvasGroup SetAlpha(this Component component, float alpha, CanvasGroup cg = null) => component.gameObject.SetAlpha(alpha, cg);

		/// <summary>Lets the object take clicks or not, through its CanvasGroup (cg when given), which it returns.</summary>
		public static CanvasGroup SetCanvasInteractive(this GameObject obj, bool interactive, CanvasGroup cg = null)
		{
			cg = cg ?? obj.GetCanvasGroup();
			cg.interactable = interactive;
			cg.blocksRaycasts = interactive;
			return cg;
		}

		public static CanvasGroup SetCanvasInteractive(this Component component, bool interactive, CanvasGroup cg = null) => component.gameObject.SetCanvasInteractive(interactive, cg);

		/// <summary>Makes action the button's only click listener (none when null).</summary>
		public static void SetOnClick(this Button button, UnityAction action)
		{
			button.onClick.RemoveAllListeners();
			if (action != null)
			{
				button.onClick.AddListener(action);
			}
		}

		public static void SetOnValueChanged(this Slider slider, UnityAction<float> action) => slider.onValueChanged.SetOnly(action);

		public static void SetOnValueChanged(this Toggle toggle, UnityAction<bool> action) => toggle.onValueChanged.SetOnly(action);

		public static void SetOnValueChanged(this TMP_InputField input, UnityAction<string> action) => input.onValueChanged.SetOnly(action);

		private static void SetOnly<T>(this UnityEvent<T> unityEvent, UnityAction<T> action)
		{
			unityEvent.RemoveAllListeners();
			if (action != null)
			{
				unityEvent.AddListener(action);
			}
		}
	}
}
