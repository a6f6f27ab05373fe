/*
 * A game component tied to a map entity, exposing itself as a MapEntityComponent, the entity and
 * its uint id, and a reference state for the component.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public interface IMapEntityComponent:IGameComponent
    {
        MapEntityComponent ThisMapEntity { get; }
        uint EntityId { get; }
        MapEntity MapEntity { get;  }
        MapEntityComponentRefState GetEntityRef();
    }
}
