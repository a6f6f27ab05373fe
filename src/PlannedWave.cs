/*
 * Holds one wave's serializable settings behind read-only properties. Nothing changes them after
 * construction, and timeInRaid is an offset from the owning raid's start, as PlannedRaid uses it.
 */
using System;

namespace RalsaNo
{
    public class PlannedWave
    {
        [Serializable]
        public class State
        {
            public int waveNum;
            public float timeInRaid;
            public float enemyStrength;
            public int extraMapDifficulty;

            /// <summary>
            /// Waves built without the optional arguments get strength 1 and no extra map
            /// difficulty.
            /// </summary>
            public State(int waveNum, float timeInRaid, float enemyStrength = 1f, int extraMapDifficulty = 0)
            {
                this.waveNum = waveNum;
                this.timeInRaid = timeInRaid;
                this.enemyStrength = enemyStrength;
                this.extraMapDifficulty = extraMapDifficulty;
            }
        }

        private State state;

        public int WaveNum { get { return state.waveNum; } }
        public float TimeInRaid { get { return state.timeInRaid; } }
        public float EnemyStrength { get { return state.enemyStrength; } }
        public int ExtraDifficultyLevel { get => state.extraMapDifficulty; }

        public PlannedWave(State state)
        {
            this.state = state;
        }
    }
}
