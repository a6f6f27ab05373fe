/*
 * A game component that reports its construction info as a map object component state.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public interface IConstructionInfo : IGameComponent
    {
        MapObjectComponentState GetInfoState();
    }
}
