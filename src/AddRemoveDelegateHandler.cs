/*
 * Keeps the subscribers of an added event and a removed event in two hash sets. CallAdd and
 * CallRemove invoke every handler in the matching set with a key and an item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class AddRemoveDelegateHandler<T>
	{
		public event Action<string, T> onItemAdded
		{
			add
			{
				addSubs.Add(value);
			}
			remove
			{
				addSubs.Remove(value);
			}
		}
		
		public event Action<string, T> onItemRemoved
		{
			add
			{
				removeSubs.Add(value);
			}
			remove
			{
				removeSubs.Remove(value);
			}
		}

		/// <summary>
		/// A hash set ignores a second subscription of an equal delegate, so such a handler runs
		/// once per call. The handlers run in set order, not subscription order.
		/// </summary>
		protected HashSet<Action<string, T>> addSubs = new HashSet<Action<string, T>>();
		protected HashSet<Action<string, T>> removeSubs = new HashSet<Action<string, T>>();
		
		public void CallAdd(string key, T obj)
		{
			foreach (var sub in addSubs)
			{
				sub.Invoke(key, obj);
			}
		}

		public void CallRemove(string key, T obj)
		{
			foreach (var sub in removeSubs)
			{
				sub.Invoke(key, obj);
			}
		}
	}
}
