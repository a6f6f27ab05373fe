/*
 * Serializable attack-task state holding attacker and target component references plus a chase
 * flag, with base data left at default. CreateComponent builds a MapEntityComponentAttackTask for
 * a MapEntity owner; for any other owner it logs an exception and returns null, so callers must
 * handle null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentAttackTaskState : TypedMapEntityComponentState
    {
        public MapEntityComponentRefState attackerRef;
        public MapEntityComponentRefState targetRef;
        public bool chase;

        public MapEntityComponentAttackTaskState(MapEntityComponentRefState attackerRef, MapEntityComponentRefState targetRef, bool chase) : base(default)
        {
            this.attackerRef = attackerRef;
            this.targetRef = targetRef;
            this.chase = chase;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapEntity)
            {
                Debug.LogException(new LoggedException($"Creating MapEntityComponent without a MapEntity but a {obj.GetType().Name}"));
                return null;
            }

            return new MapEntityComponentAttackTask(this, (MapEntity)obj);
        }
    }
}
