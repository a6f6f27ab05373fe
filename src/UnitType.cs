/*
 * Loads a unit's icon, movement speed, blocking tags, size randomisation, value and enemy flag.
 * CreateUnitState builds fresh runtime state for a new unit of this type.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitType : MapEntityType
    {
        public Sprite Icon { get; private set; }
        public float Speed { get; private set; }
        public HashSet<string> BlockedByTags { get; private set; }

        public Vector2 SizeRandom { get; private set; }

        public float Value { get; private set; }

        public bool IsEnemy { get; protected set; }

        protected override string TypeConfigKey => "units";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Icon = Utils.GetSprite("Sprites/Units", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "unit_" + Key), true);
            Speed = configEntity.GetValue<float>(ConfigConstants.PropertySpeed);
            BlockedByTags = configEntity.ParseSet(ConfigConstants.PropertyBlockedBy);
            // The default Vector3.one is cast to Vector2, giving (1, 1) with the z part dropped.
            SizeRandom = (Vector2) configEntity.GetValueOrDefault("sizerandom", Vector3.one);
            // NaN marks a missing "value"; NaN compares unequal to every number, itself included.
            Value = configEntity.ParseMultiNumber("value", float.NaN);
            IsEnemy = configEntity.GetValueOrDefault("is-enemy", false);
        }

        public virtual UnitState CreateUnitState(WorldPosition position)
        {
            // Each call takes a new id from GameUtils.GetNewUnitId and ties the state to this
            // type's Id and its component states.
            return new UnitState(GameUtils.GetNewUnitId(), Id, position, GetInstanceComponentStates());
        }
    }
}
