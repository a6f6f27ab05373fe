/*
 * Holds the player's experience points in a serializable State; they can be added without limit,
 * and a spend either succeeds in full or leaves the total unchanged.
 */
using Infrastructure;

namespace RalsaNo
{
    public class PlayerExperience
    {
        [System.Serializable]
        public class State
        {
            public int exp;
        }

        private State state;

        public int ExperiencePoints { get { return state.exp; } }

        public PlayerExperience(State state)
        {
            this.state = state;
        }

        public void AddExperience(int amount)
        {
            state.exp += amount;
        }

        /// <summary>
        /// Returns false and leaves the total as it is when there is too little: with 50 points,
        /// reducing by 60 fails, while reducing by 50 leaves 0 and returns true.
        /// </summary>
        public bool ReduceExperience(int amount)
        {
            if (state.exp < amount) 
                return false;

            state.exp -= amount;
            return true;
        }

    }
}
