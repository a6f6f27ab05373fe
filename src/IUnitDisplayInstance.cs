/*
 * A prefab display instance for a unit with a world position and an on-floor flag.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IUnitDisplayInstance:IPrefabDisplayInstance
    {
        bool IsOnFloor { get; }
        WorldPosition WorldPosition { get; }
    }
}
