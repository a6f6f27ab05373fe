/*
 * Ability action that hits every enemy-owned unit within a radius of a target point with damage
 * and, if configured, a status effect. When used by the player the damage passes through the "dmg"
 * stat modifiers and kills are credited to the player. When fired by a trap it is centred on the
 * trap object and applies the unmodified damage with no kill credit.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionAoeDamage : PlayerActionBase
    {
        public float Range { get; protected set; }
        public float Damage { get; protected set; }
        public StatusEffectType StatusEffect { get; protected set; }
        public float StatusDuration { get; protected set; }
        protected StatModifierType damageModifier;

        public PlayerActionAoeDamage(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            this.Range = config.GetValue<float>("range");
            this.Damage = config.GetValue<float>("damage");
            // Status effect and duration are optional; the effect is applied only when both an
            // effect is set and the duration is above 0.
            this.StatusEffect = config.GetValueOrDefault<StatusEffectType>("statuseffect");
            this.StatusDuration = config.GetValueOrDefault<float>("duration");
            this.damageModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            WorldPosition explosionPos = this.GetTargetPosition(player, actionInfo);

            // Modifiers are applied once before the loop, so every unit in range takes the same
            // damage value.
            float damage = StatModifiersManager.Instance.ApplyModifiers(this.Damage, player.PlayerUnit, this.damageModifier, this.ability.ModifierSpecifiers);
            UnitPositionManager.UnitOwner owner = UnitPositionManager.UnitOwner.Enemy;
            float time = SystemsManager.Instance.TimeManager.GameTime;

            // The units in range are copied into an array first, so the loop runs over a fixed set
            // while units take damage.
            foreach(Unit unit in player.PlayerUnit.MapInstance.UnitsManager.UnitPositionManager.GetUnitsInRange(explosionPos, this.Range, owner).ToArray())
            {
                MapEntityComponentAttackable attackable = unit.GetComponentOfType<MapEntityComponentAttackable>();

                // The status effect is applied before the attackable check, so units that cannot
                // take damage still receive it.
                if(this.StatusEffect != null && this.StatusDuration > 0)
                {
                    SystemsManager.Instance.StatusEffectsSystem.AddStatusEffect(unit, time + this.StatusDuration, this.StatusEffect);
                }

                if(attackable == null)
                    continue;

                // A true result from TakeDamage on an entity that is a Unit counts as one enemy
                // killed by the player.
                if(attackable.TakeDamage(damage, explosionPos, 1) && attackable.MapEntity is Unit) // NIE MUSI BYĆ UNITEM!! napalm to rozultuje
                {
                    GameUtils.PlayerKilledEnemy(1);
                }
            }
        }

        public override void PerformActionTrapInternal(MapObjectComponentTrap trap, Unit activatingUnit)
        {
            WorldPosition explosionPos = trap.MapObject.CenterPosition;
            UnitPositionManager.UnitOwner owner = UnitPositionManager.UnitOwner.Enemy;
            float time = SystemsManager.Instance.TimeManager.GameTime;

            foreach(Unit unit in activatingUnit.MapInstance.UnitsManager.UnitPositionManager.GetUnitsInRange(explosionPos, this.Range, owner).ToArray())
            {
                MapEntityComponentAttackable attackable = unit.GetComponentOfType<MapEntityComponentAttackable>();

                if(this.StatusEffect != null && this.StatusDuration > 0)
                {
                    SystemsManager.Instance.StatusEffectsSystem.AddStatusEffect(unit, time + this.StatusDuration, this.StatusEffect);
                }

                if(attackable is null)
                    continue;

                // Unlike the player path, base Damage is used here, with no stat modifiers and no
                // kill credit.
                attackable.TakeDamage(this.Damage, explosionPos, 1);
            }
        }

        public override string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        /// <summary>
        /// The status effect lines are added under the same condition used when the effect is
        /// applied.
        /// </summary>
        protected override string GetFullDescription()
        {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextLine(TextUtils.GetText("stats.damage", this.Damage));
            sb.AddTextNextLine(TextUtils.GetText("stats.aoe", this.Range));

            if(this.StatusEffect != null && this.StatusDuration > 0)
            {
                sb.AddTextNextLine(TextUtils.GetText("statuseffects.title", this.StatusEffect.Name));
                sb.AddTextNextLine(this.StatusEffect.FullDescription);
                sb.AddTextNextLine(TextUtils.GetText("statuseffects.duration", this.StatusDuration));
            }

            return sb.ToString();
        }
    }
}
