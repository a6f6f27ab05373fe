using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Hands out small consecutive ids (from 0) for objects, in order of first use, and maps back.
	/// </summary>
	public class IdMapper<T>
	{
		protected Dictionary<T, int> ids = new Dictionary<T, int>();
		protected List<T> objects = new List<T>();

		/// <summary>The object's id, given a new one on first use.</summary>
		public int GetId(T obj)
		{
			if (!ids.TryGetValue(obj, out int id))
			{
				ids[obj] = id = objects.Count;
				objects.Add(obj);
			}
			return id;
		}

		public T GetObjFromId(int id)
		{
			return objects[id];
		}

		/// <summary>Every object with its id.</summary>
		public IEnumerable<KeyValuePair<T, int>> GetAllMappings()
		{
			return ids;
		}
	}
}
