/*
 * Serializable state wrapping one MapObjectComponentState; CreateComponent builds a
 * ConstructionInfoComponent for any owner with no type check, and the base constructor receives
 * null.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [System.Serializable]
    public class ConstructionInfoComponentState : GameComponentState
    {
        public MapObjectComponentState infoComponentState;

        public ConstructionInfoComponentState(MapObjectComponentState infoComponentState) : base(null)
        {
            this.infoComponentState = infoComponentState;
        }
        public override GameComponent CreateComponent(GameEntity obj)
        {
            return new ConstructionInfoComponent(this, obj);
        }
    }
}
