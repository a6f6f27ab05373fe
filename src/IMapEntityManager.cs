/*
 * Raises events when a map entity is added or removed.
 */
using System;

namespace RalsaNo
{
    public interface IMapEntityManager
    {
        event Action<MapEntity> onEntityAdded;
        event Action<MapEntity> onEntityRemoved;
    }
}
