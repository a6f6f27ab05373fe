/*
 * Serializable edge-display state holding a shape index, prefab size, connection directions and a
 * prefab variant number; CreateComponent builds a MapObjectComponentEdgeDisplay for a MapObject
 * owner and otherwise logs an exception and returns null.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public class MapObjectComponentEdgeDisplayState : MapObjectComponentState
    {
        public byte shapeIndex;
        public byte prefabSize;
        public ConnectionDirections directions;
        public byte prefabVariantNum;

        /// <summary>
        /// Takes prefabSize before shapeIndex, the reverse of the field order, and leaves
        /// prefabVariantNum at 0, so callers must set it afterwards.
        /// </summary>
        public MapObjectComponentEdgeDisplayState(byte prefabSize, byte shapeIndex, ConnectionDirections directions) : base(default)
        {
            this.shapeIndex = shapeIndex;
            this.prefabSize = prefabSize;
            this.directions = directions;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (obj is not MapObject)
            {
                Debug.LogException(new LoggedException($"Creating MapObjectComponent without a map object but a {obj.GetType().Name}"));
                return null;
            }

            return new MapObjectComponentEdgeDisplay(this, (MapObject)obj);
        }
    }
}
