/*
 * Serializable state with nothing beyond the base InstanceComponentData; CreateComponent builds a
 * MapObjectComponentArcheologist for a MapObject owner, and for any other owner logs an exception
 * and returns null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapObjectComponentArcheologistState : MapObjectComponentState
    {
        public MapObjectComponentArcheologistState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapObject)
            {
                Debug.LogException(new LoggedException($"Creating MapObjectComponent without a map object but a {obj.GetType().Name}"));
                return null;
            }

            return new MapObjectComponentArcheologist(this, (MapObject)obj);
        }
    }
}
