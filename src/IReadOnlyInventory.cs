/*
 * A read-only item container that answers demand queries, lists its items, counts all items,
 * copies itself into a writable Inventory and raises an event when an item type's count changes.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public interface IReadOnlyInventory:IContainer<IReadOnlyItemInstance>, IDemandInventory
    {
        IEnumerable<IReadOnlyItemInstance> Items { get;}
        Inventory MakeCopy();
        int CountAllItems();
        event System.Action<ItemType, int> onItemCountChanged;
    }
}
