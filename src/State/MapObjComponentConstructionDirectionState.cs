/*
 * Serializable state storing one GridPosition, nextGrid, with base data left at default;
 * CreateComponent builds a MapObjectComponentConstructionDirection for a MapObject owner and logs
 * an exception and returns null for any other, so callers must handle null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapObjComponentConstructionDirectionState : MapObjectComponentState
    {
        public GridPosition nextGrid;

        public MapObjComponentConstructionDirectionState(GridPosition nextGrid) : base(default)
        {
            this.nextGrid = nextGrid;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            // Passes only for an owner that is a MapObject, which the cast below requires.
            if (obj is not MapObject)
            {
                Debug.LogException(new LoggedException($"Creating MapObjectComponent without a map object but a {obj.GetType().Name}"));
                return null;
            }

            return new MapObjectComponentConstructionDirection(this, (MapObject)obj);
        }
    }
}
