/*
 * A map object component that exposes the inventory it offers to send and removes amounts of items
 * for transport.
 */
namespace RalsaNo
{
    public interface ITransporterSendComponent:IMapObjectComponent
    {
        IReadOnlyInventory InventoryToSend { get; }
        int RemoveForTransport(ItemType item, int amount);
    }
}
