/*
 * What a display instance exposes: its object name, prefab position, Euler angles and a dispatcher
 * for position changes.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IDisplayInstance
    {
        string ObjectName { get; }
        Vector3 PrefabPosition { get; }
        Vector3 EulerAngles { get; }
        IPositionChangeDispatcher PositionChangeDispatcher { get; }
    }
}
