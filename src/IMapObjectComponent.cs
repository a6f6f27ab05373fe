/*
 * A map entity component on a map object, exposing itself as a MapObjectComponent, the map object,
 * its output grid positions and a map object reference state.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public interface IMapObjectComponent: IMapEntityComponent
    {
        MapObjectComponent ThisMapObject { get; }
        MapObject MapObject { get; }
        
        IEnumerable<GridPosition> GetOutputPositions();
        new MapObjectComponentRefState GetObjectRef();
    }
}
