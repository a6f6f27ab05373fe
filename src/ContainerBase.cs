/*
 * Abstract container base that routes both event subscriptions into an AddRemoveDelegateHandler.
 * Subclasses can fire the events through the protected delegateHandler field and only need to
 * implement the typed enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public abstract class ContainerBase<T> : IContainer<T> where T : IIdentifiable
	{
		protected AddRemoveDelegateHandler<T> delegateHandler = new AddRemoveDelegateHandler<T>();

		public event Action<string, T> onItemAdded
		{
			add
			{
				delegateHandler.onItemAdded += value;
			}
			remove
			{
				delegateHandler.onItemAdded -= value;
			}
		}
		
		public event Action<string, T> onItemRemoved
		{
			add
			{
				delegateHandler.onItemRemoved += value;
			}
			remove
			{
				delegateHandler.onItemRemoved -= value;
			}
		}

		public abstract IEnumerator<T> GetEnumerator();

		/// <summary>
		/// The non-generic enumerator forwards to the abstract typed one.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
