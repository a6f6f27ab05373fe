/*
 * Serializable defend-AI state carrying a currentTask component reference that the constructor
 * leaves null; CreateComponent builds a MapEntityComponentDefendAi for a MapEntity owner and
 * otherwise logs an exception and returns null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentDefendAiState : TypedMapEntityComponentState
    {
        public MapEntityComponentRefState currentTask;

        public MapEntityComponentDefendAiState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapEntity)
            {
                Debug.LogException(new LoggedException($"Creating MapEntityComponent without a map entity but a {obj.GetType().Name}"));
                return null;
            }

            return new MapEntityComponentDefendAi(this, (MapEntity)obj);
        }
    }
}
