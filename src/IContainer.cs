/*
 * A covariant enumerable of items with events that pass a string and the item when one is added or
 * removed.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
    public interface IContainer<out T>:IEnumerable<T>
    {
        event Action<string, T> onItemAdded;
        event Action<string, T> onItemRemoved;
    }
}
