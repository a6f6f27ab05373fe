/*
 * A prefab display instance with a grid cell and a connected display definition, able to turn a
 * set of connection directions into a prefab name and Euler rotation.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IConnectedDisplayInstance:IPrefabDisplayInstance
    {
        GridPosition GridPosition { get; }
        IConnectedObjectDisplayDefinition DisplayDefinition { get; }
        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler);
    }
}
