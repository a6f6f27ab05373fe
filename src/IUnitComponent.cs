/*
 * A map entity component owned by a unit, exposing itself as a UnitComponent, the unit and a map
 * object reference state.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public interface IUnitComponent:IMapEntityComponent
    {
        UnitComponent ThisUnit { get; }
        Unit Unit { get; }
        new MapObjectComponentRefState GetObjectRef();
    }
}
