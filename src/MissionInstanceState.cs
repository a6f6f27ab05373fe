/*
 * Serializable per-mission state: objective states keyed by string with values of any type, plus
 * the set of completed objective keys, both starting empty.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
    [Serializable]
    public class MissionInstanceState
    {
        public Dictionary<string, object> objectiveStates;
        public HashSet<string> completedObjectives;

        public MissionInstanceState()
        {
            objectiveStates = new Dictionary<string, object>();
            completedObjectives = new HashSet<string>();
        }
    }
}
