/*
 * Power distribution component holding a range, a start-point flag and an electric position, all
 * read from config at construction. Only ElectricPosition has a setter, and it is protected.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentPowerDist : MapObjectComponent
    {
        protected ComponentConfigData config;

        public float Range => config.range;
        public bool IsStartPoint => config.isStartPoint;
        public Vector3 ElectricPosition { get; protected set; }

        private State.MapObjectComponentPowerDistState State => (State.MapObjectComponentPowerDistState) state;

        public MapObjectComponentPowerDist(State.MapObjectComponentPowerDistState state, MapObject obj) : base(state,obj)
        {
            this.config = new ComponentConfigData(this.ComponentConfig);
            // The position is read directly from the raw component config rather than through
            // ComponentConfigData.
            this.ElectricPosition = this.ComponentConfig.GetValue<Vector3>("electric-position");
        }

        public class ComponentConfigData : ComponentConfigDataBase, IHasRangeDisplay
        {
            public float range;
            public bool isStartPoint;

            /// <summary>
            /// Gives the generic range display the same distance that Range reports.
            /// </summary>
            public float RangeDisplay => range;

            public ComponentConfigData(ConfigEntity config)
            {
                range = config.GetValue<float>(ConfigConstants.PropertyRange);
                // Start point is optional and defaults to false, while range is read without a
                // default.
                isStartPoint = config.GetValueOrDefault(ConfigConstants.PropertyIsStartPoint, false);
            }
        }
        
    }
}
