/*
 * Presents a container of ORIG items as a container of the base type T. The constructor subscribes
 * to the source's add and remove events, and the handlers re-raise them with the item cast to T.
 * Destroy must be called to unsubscribe from the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class ContainerAdapter<ORIG, T> : IEnumerable<T>, IContainer<T> where ORIG : T where T : IIdentifiable
	{
		public IContainer<ORIG> Container { get; protected set; }
		public ContainerAdapter(IContainer<ORIG> container)
		{
			Container = container;
			Container.onItemAdded += ItemAdded;
			Container.onItemRemoved += ItemRemoved;
		}

		public event Action<string, T> onItemAdded;
		public event Action<string, T> onItemRemoved;

		public IEnumerator<T> GetEnumerator()
		{
			// Casting the enumerator through object relies on IEnumerator<T> covariance, which
			// holds only when ORIG and T are reference types.
			return (IEnumerator<T>)(object)Container.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Container.GetEnumerator();
		}

		public void Destroy()
		{
			Container.onItemAdded -= ItemAdded;
			Container.onItemRemoved -= ItemRemoved;
		}

		protected void ItemAdded(string key, ORIG o)
		{
			onItemAdded?.Invoke(key, (T) o);
		}

		protected void ItemRemoved(string key, ORIG o)
		{
			onItemRemoved?.Invoke(key, (T) o);
		}
	}
}
