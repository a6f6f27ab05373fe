/*
 * Builds and holds the city's sub-managers over a shared map and one serialized State. It creates
 * the quad layout from config when the save has none, and steps the area and takeoff managers each
 * frame.
 */
using System;
using Infrastructure;

namespace RalsaNo {
    public class CityManager {
        /// <summary>
        /// quadManager starts null so that CityManager can generate it from the map size; the
        /// lights and takeoff states start empty.
        /// </summary>
        [Serializable] public class State {
            public CityQuadManager.State quadManager;
            public CityLightsManager.State lightsManager;
            public TakeoffManager.State takeoffManager;
            
            public State() {
                quadManager = null;
                lightsManager = new CityLightsManager.State();
                takeoffManager = new TakeoffManager.State();
            }
        }

        public CityQuadManager CityQuadManager { get; protected set; }
        public CityAreaManager CityAreaManager { get; protected set; }
        public CityLightsManager CityLightsManager { get; protected set; }
        public TakeoffManager TakeoffManager { get; protected set; }

        protected State state;
        protected MapInstance map;

        
        public CityManager(State state, MapInstance map) {
            this.state = state;
            this.map = map;
            if (state.quadManager == null) {
                var quadSize = GameConfig.Config.GetValue<GridPosition>("config.city-quad-size");
                var quadCount = GameConfig.Config.GetValue<GridPosition>("config.city-quad-count");
                // The quads are generated around the map centre, for example (64,64) on a 128x128
                // map, with size and count taken from config.
                state.quadManager = CityQuadManager.GenerateState(this.map.Size / 2, quadSize, quadCount);
            }
            this.CityQuadManager = new CityQuadManager(state.quadManager, this.map);
            // The area manager is created before the lights manager, which subscribes to its floor
            // changes and reads its floors.
            this.CityAreaManager = new CityAreaManager(this.map);
            this.CityLightsManager = new CityLightsManager(state.lightsManager, this.map, this.CityAreaManager);
            this.TakeoffManager = new TakeoffManager(state.takeoffManager, this.map);
        }

        /// <summary>
        /// Only these two managers get a per-frame step; the lights manager acts only on events.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime) {
            this.CityAreaManager.Simulate(deltaTime, unscaledTime);
            this.TakeoffManager.Simulate(deltaTime, unscaledTime);
        }
    }
}
