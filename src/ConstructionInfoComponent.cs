/*
 * Game component that casts its generic state to ConstructionInfoComponentState and exposes the
 * map object component state stored there through IConstructionInfo.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class ConstructionInfoComponent : GameComponent, IConstructionInfo
    {
        private ConstructionInfoComponentState State => (ConstructionInfoComponentState)state;

        public ConstructionInfoComponent(ConstructionInfoComponentState state, GameEntity obj) : base(state, obj)
        {
        }

        public MapObjectComponentState GetInfoState()
        {
            return State.infoComponentState;
        }
    }
}
