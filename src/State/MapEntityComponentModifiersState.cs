/*
 * Serializable modifiers state carrying a healthPercent value that starts at 1; CreateComponent
 * builds a MapEntityComponentModifiers for a MapEntity owner, while any other owner is logged as
 * an exception and gets null back.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentModifiersState : TypedMapEntityComponentState
    {
        public float healthPercent;

        public MapEntityComponentModifiersState(InstanceComponentData data) : base(data)
        {
            healthPercent = 1;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapEntity)
            {
                Debug.LogException(new LoggedException($"Creating MapEntityComponent without a MapEntity but a {obj.GetType().Name}"));
                return null;
            }

            return new MapEntityComponentModifiers(this, (MapEntity)obj);
        }
    }
}
