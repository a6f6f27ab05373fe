// Stands in for UnityEngine.Component: its GameObject, transform, tag and GetComponent forwarding; leaves out messages sent by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken, started, onEnableDone;

		public GameObject gameObject => owner;

		public Transform transform => owner?.transform;

		public string tag
		{
			get => owner.tag;
			set => owner.tag = value;
		}

		public bool CompareTag(string tag) => owner.CompareTag(tag);

		public T GetComponent<T>() => owner.GetComponent<T>();

		public Component GetComponent(Type type) => owner.GetComponent(type);

		public T[] GetComponents<T>() => owner.GetComponents<T>();

		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

		public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

		public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);

		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
	}
}
