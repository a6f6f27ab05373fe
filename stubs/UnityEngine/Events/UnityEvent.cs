// Stands in for UnityEngine.Events.UnityEvent: keeps runtime listeners and runs them on Invoke; leaves out persistent (inspector) listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);

		public void RemoveListener(UnityAction call) => listeners.Remove(call);

		public void RemoveAllListeners() => listeners.Clear();

		/// <summary>Runs the listeners in the order they were added; a listener added or removed meanwhile takes effect on the next call.</summary>
		public void Invoke()
		{
			foreach (var call in listeners.ToArray())
			{
				call();
			}
		}
	}
}
