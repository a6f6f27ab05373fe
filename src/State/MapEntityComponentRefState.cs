/*
 * Serializable component reference that adds the entity's MapEntityClassEnum to the component and
 * object ids kept by MapObjectComponentRefState.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityComponentRefState : MapObjectComponentRefState
    {
        public MapEntityClassEnum entityType;

        public MapEntityComponentRefState(uint componentId, uint objectId, MapEntityClassEnum entityType) : base(componentId, objectId)
        {
            this.entityType = entityType;
        }
    }
}
