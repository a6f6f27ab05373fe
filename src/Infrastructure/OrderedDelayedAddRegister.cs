/*
 * Collects add and remove notices between calls, then plays them out in CallHandlers. Removals run
 * first, then additions, each in arrival order. A duplicate notice is ignored.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Like DelayedAddRegister, but hands the objects on in the order they came.
	/// </summary>
	public class OrderedDelayedAddRegister<T>
	{
		private readonly Action<T> addHandler;
		private readonly Action<T> removeHandler;
		private List<T> added = new List<T>();
		private List<T> removed = new List<T>();

		public OrderedDelayedAddRegister(Action<T> addHandler, Action<T> removeHandler)
		{
			this.addHandler = addHandler;
			this.removeHandler = removeHandler;
		}

		public void ObjectAdded(T obj)
		{
			if (!added.Contains(obj))
			{
				added.Add(obj);
			}
		}

		public void ObjectRemoved(T obj)
		{
			// Removing an object that is still waiting to be added cancels both notices, so
			// neither handler sees it.
			if (!added.Remove(obj) && !removed.Contains(obj))
			{
				removed.Add(obj);
			}
		}

		public void CallHandlers()
		{
			// The lists are replaced before any handler runs. Objects that handlers add or remove
			// are queued for the next call.
			var toRemove = removed;
			var toAdd = added;
			removed = new List<T>();
			added = new List<T>();
			foreach (var obj in toRemove)
			{
				removeHandler?.Invoke(obj);
			}
			foreach (var obj in toAdd)
			{
				addHandler?.Invoke(obj);
			}
		}
	}
}
