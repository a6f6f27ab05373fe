using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Collects adds and removes as they happen and hands them on when CallHandlers runs: removes
	/// first, then adds. An object added and removed in between is not handed on at all.
	/// </summary>
	public class DelayedAddRegister<T>
	{
		private readonly Action<T> addHandler;
		private readonly Action<T> removeHandler;
		private HashSet<T> added = new HashSet<T>();
		private HashSet<T> removed = new HashSet<T>();

		public DelayedAddRegister(Action<T> addHandler, Action<T> removeHandler)
		{
			this.addHandler = addHandler;
			this.removeHandler = removeHandler;
		}

		public void ObjectAdded(T obj)
		{
			added.Add(obj);
		}

		public void ObjectRemoved(T obj)
		{
			if (!added.Remove(obj))
			{
				removed.Add(obj);
			}
		}

		public void CallHandlers()
		{
			var toRemove = removed;
			var toAdd = added;
			removed = new HashSet<T>();
			added = new HashSet<T>();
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
