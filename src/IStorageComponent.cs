/*
 * A map object storage with a key and a total inventory that can send, add and remove items,
 * partly reduce remaining costs and report whether it is a construction storage; as a selected
 * widget it also creates a UI widget.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IStorageComponent:IMapObjectComponent, ISelectedWidget
    {
        IReadOnlyInventory TotalInventory { get; }
        string Key { get; }
        int TrySendItem(ItemType item, int amount);
        void AddItemToStorage(ItemType item, int amount);
        void RemoveItems(Inventory items);
        void ReduceCostsPartial(Inventory remainingCosts);
        bool IsConstructionStorage { get; }
    }
}
