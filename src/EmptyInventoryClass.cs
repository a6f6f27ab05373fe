/*
 * An inventory whose AddItem and RemoveItem overrides log an exception and change nothing, so it
 * stays empty through every shown path that adds items.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class EmptyInventoryClass : Inventory
    {
        public EmptyInventoryClass(): base(new InventoryState())
        {}

        public override ItemInstance AddItem(ItemType itemType, int amount)
        {
            Debug.LogException(new LoggedException("Attempting to modify a readonly inventory"));
            // Returns null, the same result the base AddItem gives when it adds nothing.
            return null;
        }

        public override int RemoveItem(ItemType itemType, int amount)
        {
            Debug.LogException(new LoggedException("Attempting to modify a readonly inventory"));
            return 0;
        }
    }
}
