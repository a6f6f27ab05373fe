/*
 * Holds a saved spawn set as a map from unit id to entry state and rebuilds typed entries from it.
 * GenerateSetFromDict turns a UnitType-to-count dictionary into that state. The constructor
 * resolves each id back to a UnitType and pairs it with an EnemySpawnEntryInstance that shares the
 * same entry state object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class EnemySpawnSetInstance
    {
        [Serializable]
        public class State
        {
            public Dictionary<int, EnemySpawnEntryInstance.State> entries = new Dictionary<int, EnemySpawnEntryInstance.State>();

            public void Add(UnitType unitType, int amount)
            {
                // Add accumulates: the first call for a type creates an entry at zero and later
                // calls add to it, so adding 3 and then 2 gives 5.
                if (!entries.ContainsKey(unitType.Id))
                {
                    entries[unitType.Id] = new EnemySpawnEntryInstance.State { unitId = unitType.Id, amount = 0 };
                }

                entries[unitType.Id].amount += amount;
            }
        }

        protected State state;
        public Dictionary<UnitType, EnemySpawnEntryInstance> Entries { get; protected set; }

        public EnemySpawnSetInstance(State state)
        {
            this.state = state;
            // Unit ids that no longer resolve are skipped, since ToDictionary rejects a null key.
            Entries = state.entries.Where(x => TypesManager.GetByIdWithNull<UnitType>(x.Key) != null)
                                   .ToDictionary(x => TypesManager.GetByIdWithNull<UnitType>(x.Key),
                                                 x => new EnemySpawnEntryInstance(x.Value));
        }

        public override string ToString()
        {
            return string.Join("\n", Entries.Values.Select(x => x.ToString()).ToArray());
        }

        public static State GenerateSetFromDict(Dictionary<UnitType, int> spawns)
        {
            State state = new State();
            foreach (KeyValuePair<UnitType, int> kv in spawns)
            {
                // Entries are keyed by Id, so each UnitType yields one entry and its count is
                // stored as given rather than summed.
                state.entries[kv.Key.Id] =
                    new EnemySpawnEntryInstance.State { unitId = kv.Key.Id, amount = kv.Value };
            }

            return state;
        }
    }
}
