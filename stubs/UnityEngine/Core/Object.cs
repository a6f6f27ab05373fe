// Stands in for UnityEngine.Object: names, ids, null-on-destroy, Instantiate, Destroy, DontDestroyOnLoad; leaves out hide flags and the other Find methods.

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int instanceId = ++nextId;
		internal bool destroyed;
		internal bool destroyQueued;
		internal bool dying;
		string objName = "";

		public string name
		{
			get => this is Component c && c.gameObject is not null ? c.gameObject.name : objName;
			set
			{
				if (this is Component c && c.gameObject is not null)
				{
					c.gameObject.name = value;
				}
				else
				{
					objName = value ?? "";
				}
			}
		}

		public int GetInstanceID() => instanceId;

		/// <summary>A field-for-field copy with a new id, alive and, for a component, not yet awoken.</summary>
		internal Object CloneObject()
		{
			var copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextId;
			copy.destroyed = copy.destroyQueued = copy.dying = false;
			if (copy is Component c)
			{
				c.awoken = c.started = c.onEnableDone = false;
			}
			return copy;
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

		public override int GetHashCode() => instanceId;

		public static implicit operator bool(Object o) => o is not null && !o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static T Instantiate<T>(T original) where T : Object => (T)ObjectCloner.Clone(original, null, null, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)ObjectCloner.Clone(original, parent, null, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)ObjectCloner.Clone(original, null, position, rotation);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)ObjectCloner.Clone(original, parent, position, rotation);

		/// <summary>Destroys the object at the end of the current frame.</summary>
		public static void Destroy(Object obj) => EngineLoop.QueueDestroy(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		/// <summary>The components (or GameObjects) of type T on active objects in the scene.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindObjects<T>();
	}
}
