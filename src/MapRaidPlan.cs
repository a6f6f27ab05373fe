/*
 * Schedules the raids of one map against a running plan time. The constructor wraps each saved
 * raid in a PlannedRaid, sorts them by start time, and derives from the last threat timing when
 * extreme risk begins. Callers then poll by time for raids that need a warning, for active raids
 * and for the threat level. RemoveRaid drops a raid from both the wrapper list and the saved
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapRaidPlan
    {
        [Serializable]
        public class State
        {
            public List<PlannedRaid.State> raids = new List<PlannedRaid.State>();
            /// <summary>
            /// This list runs parallel to threatLevels: entry i holds the time range for threat
            /// level i, and both lists must be non-empty for the constructor.
            /// </summary>
            public List<RangeValue> threatLevelTiming = new List<RangeValue>();
            public List<int> threatLevels = new List<int>();
        }

        private State state;
        private List<PlannedRaid> raids;
        private float extremeRiskStartTime;

        public IEnumerable<PlannedRaid> Raids { get { return raids; } }
        public List<GridPosition> PlannedPositions { get => raids.Where(x => x.SpawnPos != null).Select(x => x.SpawnPos).ToList(); }
        public float EndTime { get => extremeRiskStartTime; }

        public MapRaidPlan(State state)
        {
            this.state = state;
            RangeValue worstThreatTiming = state.threatLevelTiming[state.threatLevelTiming.Count - 1];
            bool hasExtremeThreatInConfig = state.threatLevels[state.threatLevels.Count - 1] == NumericConstants.ExtremeThreatLevel;
            // If the last configured level is extreme, extreme risk starts when its range opens;
            // otherwise it starts after the last range ends.
            extremeRiskStartTime = hasExtremeThreatInConfig ? worstThreatTiming.min : worstThreatTiming.max;
            raids = state.raids.Select(x => new PlannedRaid(x)).OrderBy(x => x.TimeInRaidPlan).ToList();
        }

        public PlannedRaid GetNextWarningRaid(float timeInRaidPlan)
        {
            // Raids that already have a spawn position are skipped, so after SetSpawnPos the next
            // unplaced raid is considered. That raid is returned only once plan time strictly
            // exceeds its start.
            PlannedRaid nextRaid = raids.FirstOrDefault(x => x.SpawnPos == null); // Prepare sorted by RaidTime
            if(nextRaid == null)
            {
                return null;
            }

            float raidSpawnTime = nextRaid.TimeInRaidPlan;
            if (timeInRaidPlan > raidSpawnTime)
            {
                return nextRaid;
            }

            return null;
        }

        public IEnumerable<PlannedRaid> GetActiveRaids(float timeInRaidPlan)
        {
            // The query is deferred and includes the start time itself; the filter runs on
            // enumeration, so it sees any raids removed before then.
            return raids.Where(x => x.TimeInRaidPlan <= timeInRaidPlan);
        }

        public void RemoveRaid(PlannedRaid raid)
        {
            raids.Remove(raid);
            // Removing the raid from state as well keeps a later save from restoring it; GetState
            // returns the same object that state.raids holds.
            state.raids.Remove(raid.GetState());
        }

        public bool IsExtremeThreat(float timeInRaidPlan)
        {
            return extremeRiskStartTime <= timeInRaidPlan;
        }

        public string GetDebugString()
        {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextLine("Total Time: " + extremeRiskStartTime);
            for (int i = 0; i < state.threatLevels.Count; i++)
            {
                sb.AddTextNextLine(string.Format("Threat level {0} - {1}", state.threatLevels[i], state.threatLevelTiming[i]));
            }
            sb.AddTextNextParagraph("");

            foreach (PlannedRaid raid in raids)
            {
                sb.AddTextNextLine(string.Format("Raid {0}: {1}", raid.RaidNum, raid.TimeInRaidPlan));
            }

            return sb.ToString();
        }

        public int GetThreatLevel(float timeInRaidPlan)
        {
            int foundThreatLevelNum = state.threatLevelTiming.FindIndex(x => x.IsInRange(timeInRaidPlan));

            if(foundThreatLevelNum < 0)
            {
                // Times outside every range fall back to the last threat level.
                return state.threatLevels[state.threatLevels.Count - 1];
            }

            return state.threatLevels[foundThreatLevelNum];
        }

        public int GetThreatLevel(PlannedRaid raid)
        {
            return GetThreatLevel(raid.TimeInRaidPlan);
        }
    }
}
