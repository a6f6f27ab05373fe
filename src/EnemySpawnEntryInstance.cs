/*
 * Wraps a serializable record of a unit id and an amount, and resolves the id to a UnitType once
 * at construction so callers read Enemy directly. The second constructor builds the record from a
 * type, so both paths share that one lookup.
 */
using System;

namespace RalsaNo
{
    public class EnemySpawnEntryInstance
    {
        [Serializable]
        public class State
        {
            public int unitId;
            public int amount;
        }

        protected State state;
        public UnitType Enemy { get; protected set; }
        public int Amount { get { return state.amount; } }

        public EnemySpawnEntryInstance(State state)
        {
            this.state = state;
            Enemy = Infrastructure.TypesManager.Instance.GetById<UnitType>(state.unitId);
        }

        public EnemySpawnEntryInstance(UnitType enemy, int amount) : this(new State { unitId = enemy.Id, amount = amount })
        {
            
        }

        public override string ToString()
        {
            return Enemy.Key + ": " + Amount;
        }
    }
}
