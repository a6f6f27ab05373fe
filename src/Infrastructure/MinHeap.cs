/*
 * Keeps a binary heap of key-value pairs in a list, next to a dictionary from each key to its
 * slot. Because of that dictionary, Update can find a key and re-sift it without searching. Swap
 * is the only place items move, and it rewrites both keys' slots. Insert and Update fall back to
 * each other, depending on whether the key is already held. Peek and ExtractMin need a non-empty
 * heap.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Binary min-heap of keys ordered by their values; each key is held once, so its value can
	/// be changed with Update.
	/// </summary>
	public class MinHeap<TKey, TValue> where TValue : IComparable<TValue>
	{
		private readonly List<KeyValuePair<TKey, TValue>> items;
		private readonly Dictionary<TKey, int> indexes;

		public MinHeap(int capacity)
		{
			items = new List<KeyValuePair<TKey, TValue>>(capacity);
			indexes = new Dictionary<TKey, int>(capacity);
		}

		public int Count => items.Count;

		public IEnumerable<TKey> Keys => indexes.Keys;

		public void Clear()
		{
			items.Clear();
			indexes.Clear();
		}

		/// <summary>Adds key, or changes its value when it is already held.</summary>
		public void Insert(TKey key, TValue value)
		{
			if (indexes.ContainsKey(key))
			{
				Update(key, value);
				return;
			}
			items.Add(new KeyValuePair<TKey, TValue>(key, value));
			indexes[key] = items.Count - 1;
			SiftUp(items.Count - 1);
		}

		public void Update(TKey key, TValue value)
		{
			if (!indexes.TryGetValue(key, out int i))
			{
				Insert(key, value);
				return;
			}
			items[i] = new KeyValuePair<TKey, TValue>(key, value);
			// SiftUp returns the slot where the item stopped. A lowered value rises, and SiftDown
			// then leaves it in place. A raised value does not move up, so it sinks instead.
			SiftDown(SiftUp(i));
		}

		public KeyValuePair<TKey, TValue> Peek() => items[0];

		public KeyValuePair<TKey, TValue> ExtractMin()
		{
			var min = items[0];
			int last = items.Count - 1;
			// Moving the root to the end lets RemoveAt drop the last slot without shifting the
			// list. With one item, both indexes are 0 and the heap simply empties.
			Swap(0, last);
			items.RemoveAt(last);
			indexes.Remove(min.Key);
			if (items.Count > 0)
			{
				SiftDown(0);
			}
			return min;
		}

		private int SiftUp(int i)
		{
			while (i > 0)
			{
				// Children of slot i sit at 2i+1 and 2i+2, so the parent of slot 5 is slot 2.
				int parent = (i - 1) / 2;
				// Equal values stop the climb, so ties are never swapped.
				if (items[i].Value.CompareTo(items[parent].Value) >= 0)
				{
					break;
				}
				Swap(i, parent);
				i = parent;
			}
			return i;
		}

		private void SiftDown(int i)
		{
			while (true)
			{
				int smallest = i, left = 2 * i + 1, right = left + 1;
				if (left < items.Count && items[left].Value.CompareTo(items[smallest].Value) < 0)
				{
					smallest = left;
				}
				if (right < items.Count && items[right].Value.CompareTo(items[smallest].Value) < 0)
				{
					smallest = right;
				}
				if (smallest == i)
				{
					return;
				}
				Swap(i, smallest);
				i = smallest;
			}
		}

		private void Swap(int a, int b)
		{
			var item = items[a];
			items[a] = items[b];
			items[b] = item;
			indexes[items[a].Key] = a;
			indexes[items[b].Key] = b;
		}
	}
}
