/*
 * A position change dispatcher that also provides a prefab position and Euler angles.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IPositionChangeAndProvider:IPositionChangeDispatcher
    {
        Vector3 PrefabPosition { get; }
        Vector3 EulerAngles { get; }
    }
}
