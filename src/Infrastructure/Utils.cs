using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Infrastructure
{
	/// <summary>
	/// General helpers: logging, loading and instantiating, random choices (all drawn from
	/// RandomGenerator.Instance, which SetRandomSeed reseeds), collections and small UI helpers.
	/// </summary>
	public static class Utils
	{
		private const float FloatEpsilon = 0.0001f;
		private static readonly Dictionary<string, Stopwatch> profilers = new Dictionary<string, Stopwatch>();

		/// <summary>Logs message as an exception with the current stack, without throwing.</summary>
		public static void LogException(string message)
		{
			Debug.LogException(new LoggedException(message));
		}

		public static void LogException(string format, params object[] args)
		{
			Debug.LogException(new LoggedException(format, args));
		}

		public static void LogException(Exception exception)
		{
			Debug.LogException(exception);
		}

		/// <summary>Makes the run repeatable: reseeds the shared generator and the engine's.</summary>
		public static void SetRandomSeed(int seed)
		{
			RandomGenerator.SetSeed(seed);
			UnityEngine.Random.InitState(seed);
		}

		public static T InstantiateChild<T>(this T prefab, Transform parent = null) where T : Object
		{
			return parent == null ? Object.Instantiate(prefab) : Object.Instantiate(prefab, parent);
		}

		/// <summary>Creates an object of the class named className (short or full name), which must derive from baseType.</summary>
		public static T InstantiateByClass<T>(string className, Type baseType, object[] args)
		{
			return InstantiateByClass<T>(className, baseType, args, null);
		}

		/// <summary>As above, but where no such class exists the fallback makes the object, without an error.</summary>
		public static T InstantiateByClass<T>(string className, Type baseType, object[] args, Func<T> fallback)
		{
			Type type = Type.GetType(className) ?? baseType.Assembly.GetTypes().FirstOrDefault(t => t.Name == className || t.FullName == className);
			if (type == null || !baseType.IsAssignableFrom(type))
			{
				if (fallback != null)
				{
					return fallback();
				}
				LogException("No class " + className + " deriving from " + baseType.Name);
				return default;
			}
			return (T)Activator.CreateInstance(type, args);
		}

		/// <summary>The sprite, or null when missing, which is logged when loggingEnabled.</summary>
		public static Sprite GetSprite(string folder, string name, bool loggingEnabled = true)
		{
			return GetSprite(folder + "/" + name, loggingEnabled);
		}

		public static Sprite GetSprite(string path, bool loggingEnabled = true)
		{
			return ResourceLoader<Sprite>.GetResource(path, loggingEnabled);
		}

		/// <summary>
		/// The sprite, else fallbackName from fallbackFolder (default: the same folder), else null.
		/// The missing sprite is logged unless hideOnFallback.
		/// </summary>
		public static Sprite GetSpriteWithFallback(string folder, string name, string fallbackName = null, string fallbackFolder = null, bool hideOnFallback = false)
		{
			Sprite sprite = string.IsNullOrEmpty(name) ? null : GetSprite(folder, name, false);
			if (sprite != null)
			{
				return sprite;
			}
			if (!hideOnFallback)
			{
				Debug.LogWarning("Missing sprite " + folder + "/" + name + (fallbackName == null ? "" : ", using " + fallbackName));
			}
			return fallbackName == null ? null : GetSprite(fallbackFolder ?? folder, fallbackName);
		}

		public static Texture2D GetTexture(string folder, string name, bool loggingEnabled = true)
		{
			return GetTexture(folder + "/" + name, loggingEnabled);
		}

		public static Texture2D GetTexture(string path, bool loggingEnabled = true)
		{
			return ResourceLoader<Texture2D>.GetResource(path, loggingEnabled);
		}

		/// <summary>A new sprite of bottom with top drawn over it (alpha blended, stretched to bottom's size).</summary>
		public static Sprite CombineSprites(Sprite bottom, Sprite top)
		{
			if (bottom == null || top == null)
			{
				return bottom ?? top;
			}
			int width = (int)bottom.rect.width, height = (int)bottom.rect.height;
			var texture = new Texture2D(width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color under = bottom.texture.GetPixel((int)bottom.rect.x + x, (int)bottom.rect.y + y);
					Color over = top.texture.GetPixel((int)top.rect.x + x * (int)top.rect.width / width, (int)top.rect.y + y * (int)top.rect.height / height);
					Color mixed = Color.Lerp(under, over, over.a);
					mixed.a = Mathf.Max(under.a, over.a);
					texture.SetPixel(x, y, mixed);
				}
			}
			texture.Apply();
			return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		}

		/// <summary>An image covering parent, drawn over its other children.</summary>
		public static Image CreateOntopImage(Transform parent, Sprite sprite, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			var rect = (RectTransform)go.transform;
			rect.SetParent(parent, false);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = Vector2.zero;
			rect.offsetMax = Vector2.zero;
			var image = go.AddComponent<Image>();
			image.sprite = sprite;
			return image;
		}

		/// <summary>As CreateOntopImage, for a nine-sliced frame sprite (the stand-in draws no slices).</summary>
		public static Image CreateOntopImageSliced(Transform parent, Sprite sprite, string name)
		{
			return CreateOntopImage(parent, sprite, name);
		}

		/// <summary>Shows text as a small label in the top-left corner of parent, reusing existing when given.</summary>
		public static TextMeshProUGUI CreateShortcutText(Transform parent, string text, TextMeshProUGUI existing)
		{
			if (existing == null)
			{
				var go = new GameObject("ShortcutText", typeof(RectTransform));
				var rect = (RectTransform)go.transform;
				rect.SetParent(parent, false);
				rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
				rect.anchoredPosition = Vector2.zero;
				rect.sizeDelta = new Vector2(40f, 20f);
				existing = go.AddComponent<TextMeshProUGUI>();
				existing.fontSize = 14f;
			}
			existing.text = text;
			existing.gameObject.SetActive(true);
			return existing;
		}

		/// <summary>Puts a hover panel at the mouse, opening toward the screen's centre so it stays on screen.</summary>
		public static void SetHoverPosition(RectTransform rect)
		{
			if (rect == null)
			{
				return;
			}
			Vector3 mouse = Input.mousePosition;
			rect.pivot = new Vector2(mouse.x > Screen.width / 2f ? 1f : 0f, mouse.y > Screen.height / 2f ? 1f : 0f);
			rect.position = mouse;
		}

		/// <summary>Copies the prefab's anchors, pivot, size and position onto target.</summary>
		public static void SetRectTransformToPrefab(RectTransform target, RectTransform prefab)
		{
			target.anchorMin = prefab.anchorMin;
			target.anchorMax = prefab.anchorMax;
			target.pivot = prefab.pivot;
			target.sizeDelta = prefab.sizeDelta;
			target.anchoredPosition = prefab.anchoredPosition;
		}

		public static void SetRectTransformToPrefab(GameObject target, GameObject prefab)
		{
			SetRectTransformToPrefab((RectTransform)target.transform, (RectTransform)prefab.transform);
		}

		/// <summary>Logs the UI objects under the mouse, front-most first.</summary>
		public static void DebugUiUnderMouse()
		{
			if (EventSystem.current == null)
			{
				return;
			}
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, results);
			Debug.Log("UI under mouse: " + string.Join(", ", results.Select(x => x.gameObject.name)));
		}

		/// <summary>Wraps action so that it does nothing while Control is held.</summary>
		public static Action GetActionIfNotControl(Action action)
		{
			return () =>
			{
				if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
				{
					action();
				}
			};
		}

		/// <summary>Runs action on the next frame of the engine loop.</summary>
		public static void RunNextFrame(Action action)
		{
			RalsaNo.CoroutineRunner.Instance.StartCoroutine(RunNextFrameRoutine(action));
		}

		private static IEnumerator RunNextFrameRoutine(Action action)
		{
			yield return null;
			action();
		}

		public static void DebugTime(string message)
		{
			Debug.Log("[" + Time.realtimeSinceStartup.ToString("0.000", CultureInfo.InvariantCulture) + "] " + message);
		}

		public static void StartProfiler(string name)
		{
			profilers[name] = Stopwatch.StartNew();
		}

		/// <summary>Logs the time since StartProfiler(name).</summary>
		public static void EndProfiler(string name)
		{
			if (profilers.Remove(name, out Stopwatch watch))
			{
				Debug.Log(name + ": " + watch.ElapsedMilliseconds + " ms");
			}
		}

		public static float ParseFloat(string text) => float.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

		public static int ParseInt(string text) => int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

		/// <summary>name with every character that a file name may not hold replaced by '_'.</summary>
		public static string MakeValidFilename(string name)
		{
			var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToHashSet();
			return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
		}

		/// <summary>A one-element array of item.</summary>
		public static T[] MakeArray<T>(this T item) => new[] { item };

		/// <summary>An array is kept as it is.</summary>
		public static T[] MakeArray<T>(this T[] items) => items;

		public static HashSet<T> MakeHashset<T>(params T[] items) => new HashSet<T>(items);

		public static bool FloatEqual(this float a, float b, float epsilon = FloatEpsilon) => Math.Abs(a - b) < epsilon;

		public static bool Vectors2Equal(Vector2 a, Vector2 b) => FloatEqual(a.x, b.x) && FloatEqual(a.y, b.y);

		public static bool Vectors3Equal(Vector3 a, Vector3 b) => FloatEqual(a.x, b.x) && FloatEqual(a.y, b.y) && FloatEqual(a.z, b.z);

		/// <summary>Lerps each Euler angle along the shorter way round.</summary>
		public static Vector3 LerpEuler(Vector3 from, Vector3 to, float t)
		{
			return new Vector3(LerpAngle(from.x, to.x, t), LerpAngle(from.y, to.y, t), LerpAngle(from.z, to.z, t));
		}

		private static float LerpAngle(float from, float to, float t)
		{
			float delta = ((to - from) % 360f + 540f) % 360f - 180f;
			return from + delta * Mathf.Clamp01(t);
		}

		/// <summary>The heading of direction on the ground in degrees, clockwise from the engine's forward (+z).</summary>
		public static float AngleFromVector(Vector3 direction) => Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

		/// <summary>Keeps candidate as best when value is below bestValue.</summary>
		public static void UpdateMin<T>(T candidate, float value, ref T best, ref float bestValue)
		{
			if (value < bestValue)
			{
				best = candidate;
				bestValue = value;
			}
		}

		public static bool AreListsEqualUnordered<T>(List<T> a, List<T> b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			return a.Count == b.Count && a.GroupBy(x => x).All(g => b.Count(y => EqualityComparer<T>.Default.Equals(y, g.Key)) == g.Count());
		}

		public static bool AreDictEqual<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			return a.Count == b.Count && a.All(x => b.TryGetValue(x.Key, out TValue v) && EqualityComparer<TValue>.Default.Equals(x.Value, v));
		}

		/// <summary>Rounds down or up at random, up with the chance of the fraction: 2.3 gives 3 three times in ten.</summary>
		public static int RoundToRandomInt(this float value)
		{
			int floor = Mathf.FloorToInt(value);
			return floor + (RandomGenerator.StaticRandomValue() < value - floor ? 1 : 0);
		}

		public static WorldPosition GetRandomPositionInTile(GridPosition pos) => pos.ToWorldRandom();

		/// <summary>A random element, or defaultValue when there is none.</summary>
		public static T GetRandomElement<T>(this IEnumerable<T> items, T defaultValue = default)
		{
			IList<T> list = items as IList<T> ?? items.ToList();
			return list.Count == 0 ? defaultValue : list[RandomGenerator.StaticInt(0, list.Count)];
		}

		/// <summary>Up to count different elements in random order.</summary>
		public static List<T> GetMultiNonRecurringRandom<T>(IEnumerable<T> items, int count)
		{
			var pool = items.ToList();
			var result = new List<T>();
			while (result.Count < count && pool.Count > 0)
			{
				int index = RandomGenerator.StaticInt(0, pool.Count);
				result.Add(pool[index]);
				pool.RemoveAt(index);
			}
			return result;
		}

		/// <summary>A random element that exclude does not hold, or default when there is none.</summary>
		public static T GetNonRecurringRandom<T>(IEnumerable<T> items, IEnumerable<T> exclude)
		{
			return items.Except(exclude).GetRandomElement<T>();
		}

		/// <summary>A key picked with probability proportional to its chance; default when no chance is positive.</summary>
		public static T GetRandomByChances<T>(this IEnumerable<KeyValuePair<T, float>> chances)
		{
			var list = chances.Where(x => x.Value > 0).ToList();
			float roll = RandomGenerator.StaticRandomValue() * list.Sum(x => x.Value);
			foreach (var pair in list)
			{
				roll -= pair.Value;
				if (roll < 0)
				{
					return pair.Key;
				}
			}
			return list.Count > 0 ? list[list.Count - 1].Key : default;
		}

		public static T GetRandomByChances<T>(this IEnumerable<T> items, Func<T, float> chance)
		{
			return items.Select(x => new KeyValuePair<T, float>(x, chance(x))).ToList().GetRandomByChances();
		}

		/// <summary>count picks by chance, the same key possibly more than once.</summary>
		public static List<T> GetMultiByChancesRecurring<T>(IDictionary<T, float> chances, int count)
		{
			var result = new List<T>();
			for (int i = 0; i < count && chances.Any(x => x.Value > 0); i++)
			{
				result.Add(chances.GetRandomByChances());
			}
			return result;
		}

		/// <summary>
		/// Up to count different keys picked by chance; after each pick the keys that cancels gives
		/// for it are taken out of the pool too.
		/// </summary>
		public static List<T> GetMultiNonRecurringByChances<T>(IDictionary<T, float> chances, int count, Func<T, IEnumerable<T>> cancels = null)
		{
			var pool = chances.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);
			var result = new List<T>();
			while (result.Count < count && pool.Count > 0)
			{
				T key = pool.GetRandomByChances();
				result.Add(key);
				pool.Remove(key);
				foreach (T cancelled in cancels?.Invoke(key) ?? Enumerable.Empty<T>())
				{
					pool.Remove(cancelled);
				}
			}
			return result;
		}

		/// <summary>Direction index (0-3, clockwise from up) of the side from leads to to, or -1 when they are not direct neighbours.</summary>
		public static int GetConnectedDirectionFromPositions(this GridPosition from, GridPosition to)
		{
			return Array.IndexOf(MapSearcher.directNeighbors, to - from);
		}

		/// <summary>The neighbour of pos in direction (0-3 direct sides, 4-7 diagonals).</summary>
		public static GridPosition GetPositionFromDirectionIndex(this GridPosition pos, int direction)
		{
			return pos + MapSearcher.allNeighbors[direction];
		}
	}
}
