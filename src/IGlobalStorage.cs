/*
 * Exposes the global storage as a read-only inventory.
 */
namespace RalsaNo
{
    public interface IGlobalStorage
    {
        IReadOnlyInventory GlobalStorage { get; }
    }
}
