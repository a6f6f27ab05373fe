/*
 * A map object component that gives items from an output inventory, with an output priority, a
 * storage flag and a send call that returns an int.
 */
namespace RalsaNo
{
    public interface IOutputInventory:IMapObjectComponent
    {
        IReadOnlyInventory OutputInventory { get; }
        int OutputPriority { get; }
        bool IsStorage { get; }
        int SendFromOutput(ItemType item, int amount);
    }
}
