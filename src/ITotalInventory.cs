/*
 * A map entity component that exposes its total inventory as read-only.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface ITotalInventory : IMapEntityComponent
    {
        IReadOnlyInventory TotalInventory { get;}
    }
}
