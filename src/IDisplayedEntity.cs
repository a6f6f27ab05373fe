/*
 * An entity that can be shown in the world, giving its display definition, string tags, center
 * position, Euler rotation and game object name.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IDisplayedEntity
    {
        IEntityDisplayDefinition Display { get; }
        HashSet<string> Tags { get; }
        WorldPosition CenterPosition { get; }
        Vector3 EulerAngles { get; }
        string GameObjectName { get; }
    }
}
