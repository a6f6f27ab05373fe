/*
 * Abstract serializable base that forwards a list of component states unchanged to
 * GameComponentState's constructor.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State
{
    [Serializable]
    public abstract class MapEntityComponentState : GameComponentState
    {
        public MapEntityComponentState(List<GameComponentState> components) : base(components)
        {
        }
    }
}
