// Stands in for UnityEngine.GameObject: components, active state, tag, layer, FindGameObjectWithTag; leaves out the other Find methods and primitives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a component list headed by the transform, registers itself with EngineLoop when
	/// constructed, and calls EngineLoop.Refresh whenever activation or components change.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad, isAsset;
		internal Transform transformComp;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, Type.EmptyTypes)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			transformComp = (Transform)Activator.CreateInstance(transformType, true);
			transformComp.owner = this;
			this.components.Add(transformComp);
			EngineLoop.Register(this);
			foreach (var type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type))
				{
					AddComponent(type);
				}
			}
		}

		public Transform transform => transformComp;

		public GameObject gameObject => this;

		public int layer { get; set; }

		public string tag
		{
			get => tagName;
			// Any string is stored here, and null or empty becomes Untagged, whereas Unity throws
			// for a tag that is not defined in the project.
			set => tagName = string.IsNullOrEmpty(value) ? "Untagged" : value;
		}

		public bool activeSelf => activeSelfFlag;

		public bool activeInHierarchy
		{
			get
			{
				for (var t = transformComp; t is not null; t = t.parentTransform)
				{
					if (!t.owner.activeSelfFlag)
					{
						return false;
					}
				}
				return !destroyed;
			}
		}

		public bool CompareTag(string tag) => tagName == tag;

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value)
			{
				return;
			}
			activeSelfFlag = value;
			EngineLoop.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(transformComp))
				{
					return transformComp;
				}
				var replacement = (Transform)Activator.CreateInstance(componentType, true);
				replacement.owner = this;
				replacement.TakeOver(transformComp);
				components[components.IndexOf(transformComp)] = replacement;
				transformComp.destroyed = true;
				transformComp = replacement;
				return replacement;
			}
			var component = (Component)Activator.CreateInstance(componentType, true);
			component.owner = this;
			components.Add(component);
			EngineLoop.Refresh(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			return default;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var results = new List<T>();
			GetComponentsInChildren(includeInactive, results);
			return results.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(this, includeInactive, results);
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			results.AddRange(go.GetComponents<T>());
			foreach (var child in go.transformComp.children.ToArray())
			{
				CollectInChildren(child.owner, includeInactive, results);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transformComp; t is not null; t = t.parentTransform)
			{
				var found = t.owner.activeInHierarchy ? t.owner.GetComponent<T>() : default;
				if (found is not null)
				{
					return found;
				}
			}
			return default;
		}

		/// <summary>
		/// An undefined tag gives null in this stub, whereas Unity throws for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.AllObjects().FirstOrDefault(g => g.tagName == tag && g.activeInHierarchy);
	}
}
