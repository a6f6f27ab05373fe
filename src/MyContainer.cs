using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	[System.Serializable]
	public class MyContainer<T> : ContainerBase<T>
		where T: IIdentifiable
	{
		/// <summary>
		/// Do not add or remove to this collection directly. Use the container methods instead so event handlers can be called!
		/// </summary>
		public IEnumerable<T> Contents { get { return contents; } }
		public int Count { get { return contents.Count; } }
		protected List<T> contents = new List<T>();

		public MyContainer()
		{
		}

		public MyContainer(IEnumerable<T> items)
		{
			// Goes through Add so the add handlers fire for the starting items too.
			Add(items);
		}

		public void Add(T obj)
		{
			contents.Add(obj);
			// Every change to contents is paired with a handler call; changing the list directly
			// would skip it.
			delegateHandler.CallAdd(obj.Key, obj);
		}
		
		public void Add(IEnumerable<T> items)
		{
            foreach (var item in items)
			{
				contents.Add(item);
				delegateHandler.CallAdd(item.Key, item);
			}
		}

		public void Insert(T obj, int position)
		{
			contents.Insert(position, obj);
			delegateHandler.CallAdd(obj.Key, obj);
		}

		public void Remove(T obj)
		{
			// The remove handlers fire even when the object was not in the list.
			contents.Remove(obj);
			delegateHandler.CallRemove(obj.Key, obj);
		}

		/// <remarks>
		/// Warning: I copy the list first, then clear it. Actions may now see an invalid state, particularly 
		/// Count is 0 when it's not really. This could one day cause a problem...
		/// </remarks>
		public void Clear()
		{
			// Handlers run after the list is already empty, so they see a Count of 0.
			List<T> copy = new List<T>(contents);
			contents.Clear();
			foreach (T item in copy)
				delegateHandler.CallRemove(item.Key, item);
		}

		/// <returns>null if not found</returns>
		public T GetById(string id)
		{
			// Returns the first match when several items share a key.
			return contents.Find(obj => obj.Key == id);
		}

        /// <returns>false if not found</returns>
        public bool ContainsKey(string id)
        {
            return contents.Find(obj => obj.Key == id) != null;
        }

        public override IEnumerator<T> GetEnumerator()
		{
			return Contents.GetEnumerator();
		}
	}
}
