/*
 * A map object component that gives a prefab position and grid cell and turns a set of connection
 * directions into a prefab name and Euler rotation; ConnectedTypeEnum lists the connection shapes,
 * with Straight as its default value.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IConnectionDisplayDefinition: IMapObjectComponent
    {
        Vector3 PrefabPosition { get; }
        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler);
        GridPosition GridPosition { get; }
    }
    public enum ConnectedTypeEnum
    {
        Straight, //  -
        T, //      /-
        L, //      |_
        Plus, //   +
        OneWay,// =>  - Only for when input/output
        NoConnections, // only for debugging
    }
}
