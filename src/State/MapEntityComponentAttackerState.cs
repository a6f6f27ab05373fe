/*
 * Serializable attacker state that adds a nextAttack value, starting at 0, to the base
 * InstanceComponentData; CreateComponent builds a MapEntityComponentAttacker for a MapEntity owner
 * and otherwise logs an exception and returns null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentAttackerState : TypedMapEntityComponentState
    {
        public float nextAttack;

        public MapEntityComponentAttackerState(InstanceComponentData data) : base(data)
        {
            nextAttack = 0;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapEntity)
            {
                Debug.LogException(new LoggedException($"Creating MapEntityComponent without a MapEntity but a {obj.GetType().Name}"));
                return null;
            }

            return new MapEntityComponentAttacker(this, (MapEntity)obj);
        }
    }
}
