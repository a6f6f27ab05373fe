// Stands in for UnityEngine.Transform: hierarchy, sibling order and local/world position, rotation and scale; leaves out matrices, directions and Translate/Rotate/LookAt.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Transform parent
		{
			get => parentTransform;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				var t = this;
				while (t.parentTransform is not null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		/// <summary>Finds a child by name, or a descendant by a slash-separated path.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				t = part.Length == 0 ? t : t.children.Find(c => c.name == part);
				if (t is null)
				{
					return null;
				}
			}
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (!ReferenceEquals(p, parentTransform))
			{
				SetParentCore(p, worldPositionStays);
				EngineLoop.Refresh(owner);
			}
		}

		/// <summary>Moves this transform under p without running lifecycle messages.</summary>
		internal void SetParentCore(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				localRotation = p is null ? rot : Quaternion.Inverse(p.rotation) * rot;
				localPosition = p is null ? pos : p.InverseTransformPoint(pos);
				localScale = p is null ? scale : Divide(scale, p.lossyScale);
			}
		}

		public void SetSiblingIndex(int index)
		{
			// A transform without a parent is left where it is here, unlike Unity, where root
			// objects also have a sibling order within their scene that this call changes.
			if (parentTransform is null)
			{
				return;
			}
			var list = parentTransform.children;
			list.Remove(this);
			list.Insert(System.Math.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public Vector3 localPosition
		{
			get => localPos;
			set => localPos = value;
		}

		public Quaternion localRotation
		{
			get => localRot;
			set => localRot = value;
		}

		public Vector3 localScale
		{
			get => localScl;
			set => localScl = value;
		}

		public Vector3 position
		{
			get => parentTransform is null ? localPos : parentTransform.TransformPoint(localPos);
			set => localPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTransform is null ? localRot : parentTransform.rotation * localRot;
			set => localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 lossyScale => parentTransform is null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 localEulerAngles
		{
			get => localRot.eulerAngles;
			set => localRot = Quaternion.Euler(value);
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public Vector3 right
		{
			get => rotation * Vector3.right;
			set => rotation = Quaternion.FromToRotation(Vector3.right, value);
		}

		public Vector3 up
		{
			get => rotation * Vector3.up;
			set => rotation = Quaternion.FromToRotation(Vector3.up, value);
		}

		/// <summary>Maps a point from this transform's local space to world space.</summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			var inParent = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTransform is null ? inParent : parentTransform.TransformPoint(inParent);
		}

		/// <summary>Maps a point from world space to this transform's local space.</summary>
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var inParent = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(localRot) * (inParent - localPos), localScl);
		}

		static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

		/// <summary>Takes the place of another transform on the same object (AddComponent of a RectTransform).</summary>
		internal void TakeOver(Transform old)
		{
			localPos = old.localPos;
			localRot = old.localRot;
			localScl = old.localScl;
			parentTransform = old.parentTransform;
			if (parentTransform is not null)
			{
				parentTransform.children[parentTransform.children.IndexOf(old)] = this;
			}
			children.AddRange(old.children);
			foreach (var c in children)
			{
				c.parentTransform = this;
			}
			old.children.Clear();
		}
	}
}
