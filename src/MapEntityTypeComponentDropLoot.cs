/*
 * Type-level component that picks a loot set for a map entity type and spawns that loot when
 * GiveLoot is called for an entity of the type. The loot set is chosen once in the constructor
 * from config. The amount is scaled by the player's lootdrop modifier, and the result goes to the
 * map's loot pickup system at the entity's center.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class MapEntityTypeComponentDropLoot : TypeComponent, ILootGiver
    {
        public LootSetBase LootSet { get; protected set; }
        public LootSetType LootSetType { get; protected set; }
        public float DropChance { get; protected set; }
        public HashSet<string> ModifierSpecifiers { get; protected set; }
        
        public object DropChanceEntity => this;

        protected MapEntityType MapEntityType => (MapEntityType)TypeEntity.Type;

        public MapEntityTypeComponentDropLoot(Infrastructure.GameComponentState state, TypeEntity entity, Infrastructure.ConfigEntity componentConfig) : base(state, entity, componentConfig)
        {
            // A wrong type is only logged, and construction continues.
            if (!(entity.Type is MapEntityType))
            {
                Debug.LogException(new Infrastructure.LoggedException("MapEntityTypeComponentDropLoot did not receive a MapEntityType but " +
                                     entity.Type.GetType().Name));
            }
            // The loot-set key defaults to the type's own key. The special value selects relic
            // loot, and a known loot set type supplies its set. Any other value only logs a
            // warning and leaves LootSet null.
            string lootSetId = componentConfig.GetValueOrDefault("loot-set", entity.Type.Key);
            if (lootSetId == "~relics~")
            {
                LootSet = new LootSetRelics();
            }
            else if (TypesManager.Instance.HasEntity<LootSetType>(lootSetId))
            {
                LootSetType = TypesManager.Instance.GetByKey<LootSetType>(lootSetId);
                LootSet = LootSetType?.LootSet;
            }
            else
            {
                Debug.LogWarning("No lootset found " + lootSetId + " for obj " + entity.Type.Config.ConfigPath);
            }
            ModifierSpecifiers = ConfigUtils.ParseSet(componentConfig, "modifier-specifiers");
            // Adds a specifier tied to this type's key, so lootdrop modifiers can target this
            // type's loot.
            ModifierSpecifiers.Add("lootset-" + entity.Type.Key);
            // drop-chance defaults to 1; GiveLoot itself does not read it.
            DropChance = componentConfig.GetValueOrDefault<float>("drop-chance", 1);
        }

        public void GiveLoot(MapEntity mapEntity)
        {
            if (LootSet == null)
            {
                Debug.LogWarning("No loot set for " + ((mapEntity as TypedMapEntity)?.TypeBase?.Key ?? mapEntity.GetType().ToString()));
                return;
            }
            Inventory loot = LootSet.GenerateLoot();
            float lootMul = StatModifiersManager.Instance.ApplyModifiers(1, PlayerCharacter.Instance.PlayerUnit, "lootdrop", ModifierSpecifiers);
            // Multiplying is skipped when the multiplier is within 0.0001 of 1; otherwise item
            // counts are scaled, with Utils.RoundToRandomInt as the rounding.
            if (!Utils.FloatEqual(lootMul, 1, 0.0001f))
            {
                loot.Multiply(lootMul, Utils.RoundToRandomInt);
            }
            mapEntity.MapInstance.LootPickupSystem.AddLoot(loot, mapEntity.CenterPosition);
        }
    }
}
