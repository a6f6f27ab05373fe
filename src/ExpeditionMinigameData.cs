/*
 * Wraps a serializable State object with properties that read and write its fields directly, so
 * the wrapper keeps no copy and every change lands in the State instance passed to the
 * constructor. CombatStrength is not stored but computed on each read.
 */
using System;

namespace RalsaNo {
    public class ExpeditionMinigameData {
        protected State state;
        
        public float Food {
            get { return state.food; }
            set { state.food = value; }
        }
        public int Workers {
            get { return state.workers; }
            set { state.workers = value; }
        }
        public int Morale {
            get { return state.morale; }
            set { state.morale = value; }
        }
        
        public int Weapons {
            get { return state.weapons; }
            set { state.weapons = value; }
        }
        
        public int Engineering {
            get { return state.engineering; }
            set { state.engineering = value; }
        }
        public int Tech {
            get { return state.tech; }
            set { state.tech = value; }
        }

        /// <summary>
        /// Recomputed from the current worker count on each read; with the test values extra 15,
        /// per worker 5 and 10 workers it gives 15 + 5 * 10 = 65.
        /// </summary>
        public int CombatStrength {
            get { return state.combatStrengthExtra + state.combatStrengthPerWorker * Workers; }
        }

        public ExpeditionMinigameData(State state) {
            this.state = state;
        }

        [Serializable]
        public class State {
            public float food;
            public int workers;
            public int morale;
            
            public int combatStrengthExtra;
            public int combatStrengthPerWorker;
            
            public int weapons;
            public int engineering;
            public int tech;
        }
    }
}
