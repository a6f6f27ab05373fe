// Stand-in only (no engine counterpart): fills the serialized fields that a scene or prefab would have set, since no scenes or prefabs ship here: each unset reference of a scene's own objects links to a component of the asked type on a root object already in the scene (on the root named after the field where there is one; an object reference, to the root of that name), else (and always in a prefab) gets a blank child object holding it, or a blank prefab outside the scene where the field's name ends in Prefab; an abstract component reference gets its one nearest concrete subclass; an asset reference (material, mixer, sprite...) gets a blank asset; the empty slots of a sized array are filled alike; a reference to any script (MonoBehaviour) links to the script that holds it; a text input field gets its placeholder and text children; then the designer's values that the host names for a script are set (and the slots of the arrays they size filled); leaves out every other designer-set value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class SerializedReferences
	{
		const int MaxDepth = 8;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>The designer's values of a script type, set once its references are filled; the player (host) fills this, as it builds the scenes.</summary>
		public static readonly Dictionary<Type, Action<Component>> DesignerValues = new Dictionary<Type, Action<Component>>();

		/// <summary>Makes a game object holding the components, with their references filled before they wake: how the player builds a scene's objects and Resources a prefab.</summary>
		public static GameObject Build(string name, bool ui, bool asset, params Type[] components) => Build(name, ui, asset, null, components);

		/// <summary>As above; setup then sets the designer's values on the object before it wakes.</summary>
		public static GameObject Build(string name, bool ui, bool asset, Action<GameObject> setup, params Type[] components)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			if (asset)
			{
				EngineLoop.MakeAsset(go);
			}
			if (ui)
			{
				go.AddComponent<RectTransform>();
			}
			foreach (var type in components)
			{
				go.AddComponent(type);
			}
			foreach (var component in go.GetComponents<Component>())
			{
				Fill(component, new HashSet<Type>(), asset ? 1 : 0);
			}
			setup?.Invoke(go);
			go.SetActive(true);
			return go;
		}

		/// <summary>A child object that the designer placed under parent, holding the components, their references filled as in a prefab.</summary>
		public static GameObject AddChild(Transform parent, string name, params Type[] components) => Child(parent, false, name, new HashSet<Type>(), 1, components, out _);

		/// <summary>A new object holding the components, their references filled at that depth: a child of parent, or an asset outside the scene (a prefab); last is the component added last.</summary>
		static GameObject Child(Transform parent, bool asset, string name, HashSet<Type> ancestors, int depth, Type[] components, out Component last)
		{
			var child = new GameObject(name);
			child.SetActive(false);
			if (parent is RectTransform || components.Any(IsUi))
			{
				child.AddComponent<RectTransform>();
			}
			if (asset)
			{
				EngineLoop.MakeAsset(child);
			}
			else
			{
				child.transform.SetParent(parent, false);
			}
			last = null;
			foreach (var type in components)
			{
				last = child.AddComponent(type);
				Fill(last, ancestors, depth);
			}
			child.SetActive(true);
			return child;
		}

		/// <summary>True for an object in the running scenes, not in a loaded prefab.</summary>
		public static bool InScene(GameObject go) => !go.transform.root.gameObject.isAsset;

		/// <summary>True for a component type that lives on a user interface, so its object gets a RectTransform: a UI control, or a script that refers to UI controls.</summary>
		public static bool IsUi(Type type) => typeof(UIBehaviour).IsAssignableFrom(type)
			|| type.Assembly != typeof(Object).Assembly && type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => typeof(UIBehaviour).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(RectTransform));

		static void Fill(Component component, HashSet<Type> ancestors, int depth)
		{
			ancestors.Add(component.GetType());
			FillFields(component, component.gameObject, ancestors, depth);
			if (component is TMP_InputField input && input.placeholder == null)
			{
				input.placeholder = AddChild(input.transform, "Placeholder", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				input.textComponent = AddChild(input.transform, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			}
			if (DesignerValues.TryGetValue(component.GetType(), out var designer))
			{
				designer(component);
				FillFields(component, component.gameObject, ancestors, depth);
			}
			ancestors.Remove(component.GetType());
		}

		static void FillFields(object target, GameObject host, HashSet<Type> ancestors, int depth)
		{
			for (var type = target.GetType(); type is not null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
			{
				foreach (var field in type.GetFields(Fields))
				{
					if ((field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute))) && !field.IsNotSerialized && !field.IsInitOnly && !field.IsLiteral)
					{
						var value = field.GetValue(target);
						if (value is Array array && array.Length > 0 && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
						{
							for (int i = 0; i < array.Length; i++)
							{
								if (array.GetValue(i) is not Object element || element == null)
								{
									array.SetValue(Make(field.FieldType.GetElementType(), field.Name + i, host, ancestors, depth), i);
								}
							}
						}
						else if (field.FieldType == typeof(MonoBehaviour) && target is MonoBehaviour self && (value is null || value is Object unset && unset == null))
						{
							field.SetValue(target, self);
						}
						else if (value is null || value is Object unityObject && unityObject == null)
						{
							value = Make(field.FieldType, field.Name, host, ancestors, depth);
							if (value is not null)
							{
								field.SetValue(target, value);
							}
						}
					}
				}
			}
		}

		static object Make(Type type, string name, GameObject host, HashSet<Type> ancestors, int depth)
		{
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (depth == 0 && type == typeof(GameObject))
			{
				foreach (var go in EngineLoop.AllObjects())
				{
					if (go.transform.parent is null && InScene(go) && go.name == name)
					{
						return go;
					}
				}
			}
			if (depth == 0 && typeof(Component).IsAssignableFrom(type))
			{
				Component found = null;
				foreach (var go in EngineLoop.AllObjects())
				{
					if (go.transform.parent is null && InScene(go) && go.GetComponent(type) is Component inScene && (found is null || go.name == name))
					{
						found = inScene;
					}
				}
				if (found is not null)
				{
					return found;
				}
			}
			if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
			{
				type = Concrete(type);
			}
			if (depth >= MaxDepth || type.IsAbstract || ancestors.Contains(type))
			{
				return null;
			}
			if (typeof(Object).IsAssignableFrom(type) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
				{
					return null;
				}
				var asset = Resources.Placeholder(type);
				asset.name = name;
				return asset;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// A prefab reference points at an asset, not at an object of the scene.
				var child = Child(host.transform, name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase), name, ancestors, depth + 1, type == typeof(GameObject) ? Type.EmptyTypes : new[] { type }, out var component);
				return type == typeof(GameObject) ? child : component;
			}
			if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) is not null)
			{
				var data = Activator.CreateInstance(type);
				FillFields(data, host, ancestors, depth + 1);
				return data;
			}
			return null;
		}

		/// <summary>The one concrete subclass nearest to an abstract component type (what a designer's prefab would be), or the type itself when there is none or several.</summary>
		static Type Concrete(Type type)
		{
			static int Depth(Type t) => t.BaseType is null ? 0 : Depth(t.BaseType) + 1;
			var nearest = type.Assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(type)).GroupBy(Depth).OrderBy(g => g.Key).FirstOrDefault();
			return nearest?.Count() == 1 ? nearest.First() : type;
		}
	}
}
