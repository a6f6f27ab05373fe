/*
 * Gives the count held of an item type and checks the inventory against another read-only
 * inventory.
 */
namespace RalsaNo
{
    public interface IDemandInventory
    {
        int GetItemCount(ItemType itemType);
        bool HasInventory(IReadOnlyInventory other);
    }
}
