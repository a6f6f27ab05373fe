/*
 * Wraps a serializable room state and exposes its grid position and visibility; SetVisible writes
 * into that same state object, and Key is the position's string form.
 */
using System;
using Infrastructure;

namespace RalsaNo {
    public class ExpeditionMinigameRoom : IIdentifiable {
        [Serializable]
        public class State {
            public GridPosition position;
            public bool isVisible;

            /// <summary>
            /// New rooms start hidden, and the expedition reveals them as the party moves.
            /// </summary>
            public State(GridPosition pos) {
                position = pos;
                isVisible = false;
            }
        }

        public string Key => state.position.ToString();

        protected State state;
        
        public GridPosition Position => state.position;
        public bool IsVisible => state.isVisible;

        public ExpeditionMinigameRoom(State state) {
            this.state = state;
        }

        public void SetVisible(bool val) {
            state.isVisible = val;
        }
    }
}
