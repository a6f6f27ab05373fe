/*
 * Tracks one planned raid and its waves, whose times are offsets from the raid's start. Waves are
 * sorted at construction and consumed from the front. GetNextWaveIfTime offers the earliest wave
 * once it is due, and RemoveNextWave discards it from both the wrapper list and the saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class PlannedRaid
    {
        [Serializable]
        public class State
        {
            public float timeInRaidPlan;
            public int raidNum;
            public List<PlannedWave.State> waves;
            public GridPosition spawnPos;

            public State(int raidNum, float timeInRaidPlan, List<PlannedWave.State> waves, GridPosition spawnPos)
            {
                this.raidNum = raidNum;
                this.timeInRaidPlan = timeInRaidPlan;
                this.waves = waves;
                this.spawnPos = spawnPos;
            }
        }

        private State state;
        private List<PlannedWave> waves;

        public float TimeInRaidPlan { get { return state.timeInRaidPlan; } }
        public int RaidNum { get { return state.raidNum; } }
        public GridPosition SpawnPos { get { return state.spawnPos; } }
        public int RemainingWaves { get => waves.Count; }

        public PlannedRaid(State state)
        {
            this.state = state;
            waves = state.waves.Select(x => new PlannedWave(x)).OrderBy(x => x.TimeInRaid).ToList();
        }

        public PlannedWave GetNextWaveIfTime(float timeInRaidPlan)
        {
            if (waves.Count == 0)
            {
                return null;
            }

            // For example, a raid at 120 and a wave offset of 15 make the wave due once plan time
            // passes 135.
            float waveSpawnTime = waves.First().TimeInRaid + state.timeInRaidPlan;
            if (timeInRaidPlan > waveSpawnTime)
            {
                return waves.First();
            }

            return null;
        }

        public void RemoveNextWave()
        {
            // RemoveAt throws on an empty list, so call this only after a wave was returned. Index
            // 0 of state.waves matches the sorted first wave only if the waves are saved in time
            // order.
            waves.RemoveAt(0);
            state.waves.RemoveAt(0);
        }

        public void SetSpawnPos(GridPosition spawnPos)
        {
            state.spawnPos = spawnPos;
        }

        public State GetState()
        {
            return state;
        }
    }
}
