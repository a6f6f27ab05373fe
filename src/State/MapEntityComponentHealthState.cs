/*
 * Serializable health state whose healthPercent starts at 1 on construction; CreateComponent
 * builds a MapEntityComponentHealth for a MapEntity owner, while any other owner is logged as an
 * exception and gets null back.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentHealthState : TypedMapEntityComponentState
    {
        public float healthPercent;

        public MapEntityComponentHealthState(InstanceComponentData data) : base(data)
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

            return new MapEntityComponentHealth(this, (MapEntity)obj);
        }
    }
}
