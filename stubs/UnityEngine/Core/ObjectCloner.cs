// Stand-in only: the copying behind Object.Instantiate (object tree, components, their fields with references into the tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Copies an object; for a GameObject or component, the whole GameObject with its children and components, which then wake as a new object would. Under a parent without a position the original's local placement is kept; otherwise it is placed in the world (at the original's place by default), keeping its local scale.</summary>
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				var copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			var root = CopyTree(source, map, pairs);
			root.name = source.name + "(Clone)";
			foreach (var (from, to) in pairs)
			{
				object fresh = null;
				CopyFields(from, to, map, f =>
				{
					fresh ??= Activator.CreateInstance(to.GetType(), true);
					return f.GetValue(fresh);
				});
			}
			var t = root.transformComp;
			t.SetParentCore(parent, false);
			if (position.HasValue || parent is null)
			{
				t.position = position ?? source.transformComp.position;
				t.rotation = rotation ?? source.transformComp.rotation;
			}
			EngineLoop.Refresh(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			copy.activeSelfFlag = source.activeSelfFlag;
			map[source] = copy;
			var t = (Transform)source.transformComp.CloneObject();
			t.owner = copy;
			t.parentTransform = null;
			t.children = new List<Transform>();
			copy.components[0] = copy.transformComp = t;
			foreach (var c in source.components)
			{
				var cc = c == source.transformComp ? t : (Component)c.CloneObject();
				if (cc != t)
				{
					cc.owner = copy;
					copy.components.Add(cc);
				}
				map[c] = cc;
				pairs.Add((c, cc));
			}
			foreach (var child in source.transformComp.children)
			{
				var ct = CopyTree(child.owner, map, pairs).transformComp;
				ct.parentTransform = t;
				t.children.Add(ct);
			}
			return copy;
		}

		/// <summary>Gives the copy its own arrays, lists and engine or [Serializable] data objects, with references into the copied tree remapped. Fields that a game script does not serialize (private without [SerializeField], delegates, other objects) take the value a new instance has; the engine stand-ins' own fields are all kept.</summary>
		static void CopyFields(object from, object to, Dictionary<object, object> map, Func<FieldInfo, object> fresh)
		{
			foreach (var f in Fields(to.GetType()))
			{
				var value = f.GetValue(from);
				bool kept = fresh is null || f.DeclaringType.Assembly == typeof(Object).Assembly;
				var copy = kept || IsSerialized(f) ? CopyValue(value, map, kept ? null : () => fresh(f)) : fresh(f);
				if (!ReferenceEquals(copy, value))
				{
					f.SetValue(to, copy);
				}
			}
		}

		static bool IsSerialized(FieldInfo f) => f.IsDefined(typeof(SerializeFieldAttribute), false) || f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false);

		static object CopyValue(object value, Dictionary<object, object> map, Func<object> fresh)
		{
			if (value is null || value is string || value is Type || value.GetType().IsValueType)
			{
				return value;
			}
			if (map.TryGetValue(value, out var mapped))
			{
				return mapped;
			}
			var type = value.GetType();
			if (value is Object)
			{
				return value;
			}
			if (value is Array array && type.GetArrayRank() == 1)
			{
				var copy = (Array)array.Clone();
				map[value] = copy;
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, null), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				map[value] = list;
				foreach (var item in (IList)value)
				{
					list.Add(CopyValue(item, map, null));
				}
				return list;
			}
			if (value is not Delegate && (type.Assembly == typeof(Object).Assembly || type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly))
			{
				var copy = memberwiseClone.Invoke(value, null);
				map[value] = copy;
				CopyFields(value, copy, map, null);
				return copy;
			}
			return fresh is null ? value : fresh();
		}

		/// <summary>The instance fields of a type below Component, leaving out Transform's own hierarchy fields.</summary>
		static FieldInfo[] Fields(Type type)
		{
			if (!fieldCache.TryGetValue(type, out var fields))
			{
				var list = new List<FieldInfo>();
				for (var t = type; t is not null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					if (t != typeof(Transform))
					{
						list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
					}
				}
				fieldCache[type] = fields = list.ToArray();
			}
			return fields;
		}
	}
}
