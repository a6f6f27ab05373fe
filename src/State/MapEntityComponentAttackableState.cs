/*
 * Serializable state with no fields of its own beyond the base InstanceComponentData;
 * CreateComponent builds a MapEntityComponentAttackable for a MapEntity owner, and for any other
 * owner logs an exception and returns null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentAttackableState : TypedMapEntityComponentState
    {
        public MapEntityComponentAttackableState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapEntity)
            {
                Debug.LogException(new LoggedException($"Creating MapEntityComponent without a MapEntity but a {obj.GetType().Name}"));
                return null;
            }
            return new MapEntityComponentAttackable(this, (MapEntity)obj);
        }
    }
}
