/*
 * An entity display definition that finds a map object's grid cell and turns connection directions
 * into a prefab name and Euler rotation.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IConnectedObjectDisplayDefinition:IEntityDisplayDefinition
    {
        GridPosition GetGridPosition(MapObject obj);
        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out UnityEngine.Vector3 euler);
    }
}
