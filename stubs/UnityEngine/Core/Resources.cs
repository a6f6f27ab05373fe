// Stands in for UnityEngine.Resources: text assets read from Resources/ beside the program, else a blank placeholder of the asked type (a prefab holding the scripts that the host names for it, with the designer values that the host sets, its serialized references filled by SerializedReferences); leaves out real asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>The scripts that a prefab holds, by its path under Resources; the player (host) fills this, as it builds the scenes.</summary>
		public static readonly Dictionary<string, Type[]> PrefabScripts = new Dictionary<string, Type[]>();

		/// <summary>The designer's values of an asset (on a prefab, its root object), by its path under Resources, set as it loads; the player (host) fills this.</summary>
		public static readonly Dictionary<string, Action<Object>> AssetSetups = new Dictionary<string, Action<Object>>();

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		/// <summary>Loads Resources/path(.txt|.json|.bytes) for a TextAsset when present; otherwise gives a new blank object of the type named after the path's last part (for a component, on a new GameObject kept out of the scene like a prefab).</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			var name = path.Substring(path.LastIndexOf('/') + 1);
			if (systemTypeInstance == typeof(GameObject) ? IsNumberedVariant(name) : systemTypeInstance.IsAbstract && !PrefabScripts.ContainsKey(path))
			{
				return null;
			}
			if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				var ui = path.Contains("/UI/") || SerializedReferences.IsUi(systemTypeInstance);
				var scripts = PrefabScripts.TryGetValue(path, out var held) ? held : Type.EmptyTypes;
				var go = SerializedReferences.Build(name, ui, true, AssetSetups.GetValueOrDefault(path), systemTypeInstance == typeof(GameObject) || scripts.Any(systemTypeInstance.IsAssignableFrom) ? scripts : scripts.Append(systemTypeInstance).Where(type => !type.IsAbstract).Distinct().ToArray());
				return systemTypeInstance == typeof(GameObject) ? go : go.GetComponent(systemTypeInstance);
			}
			Object result = null;
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (var ext in new[] { ".txt", ".json", ".bytes", "" })
				{
					var file = Path.Combine(Application.dataPath, "Resources", path + ext);
					if (File.Exists(file))
					{
						result = new TextAsset(File.ReadAllText(file));
						break;
					}
				}
			}
			result ??= Placeholder(systemTypeInstance == typeof(Object) ? typeof(TextAsset) : systemTypeInstance);
			result.name = name;
			AssetSetups.GetValueOrDefault(path)?.Invoke(result);
			return result;
		}

		/// <summary>A new object from the type's simplest constructor, with 1 for whole-number arguments (a 1x1 texture) and defaults for the rest.</summary>
		internal static Object Placeholder(Type type)
		{
			var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
			var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
			return (Object)ctor.Invoke(args);
		}

		/// <summary>No blank object can be made of an abstract type unless the host names the prefab's scripts. The stand-in holds one variant of each prefab: "Rock2", "Rock3", ... (a name ending in a number from 2 up) are not there.</summary>
		static bool IsNumberedVariant(string name)
		{
			int digits = name.Length - name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Length;
			return digits > 0 && digits < name.Length && int.TryParse(name.Substring(name.Length - digits), out int number) && number >= 2;
		}

		/// <summary>Nothing is cached, so this completes at once.</summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
	}
}
