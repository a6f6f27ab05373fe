/*
 * Holds the settings for the charge-up phase that comes before an ability, read once from a config
 * entry. PlayerCharacter.StartAbilityCharging reads them to spawn effects, play a sound and slow
 * the player, and EndAbilityCharging later performs the stored Ability.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
    public class AbilityChargeEffect {
        public string ChargeSound { get; protected set; }
        public string EffectPrefab { get; protected set; }
        public string TargetEffectPrefab { get; protected set; }
        public float ChargeTime { get; protected set; }
        public bool IsLockCharacter { get; protected set; }
        public bool IsSlowCharacter { get; protected set; }
        public ActiveAbilityType Ability { get; protected set; }

        protected Infrastructure.ConfigEntity config;
        public AbilityChargeEffect(Infrastructure.ConfigEntity config, ActiveAbilityType ability) {
            this.config = config;
            Ability = ability;
            // Only "time" is read with GetValue; every other key goes through GetValueOrDefault,
            // so the sound, both prefabs and both flags are optional in config.
            ChargeTime = config.GetValue<float>("time");
            ChargeSound = config.GetValueOrDefault<string>("charging-sound");
            EffectPrefab = config.GetValueOrDefault<string>("effect-prefab");
            TargetEffectPrefab = config.GetValueOrDefault<string>("target-effect-prefab");
            IsLockCharacter = config.GetValueOrDefault<bool>("lock");
            IsSlowCharacter = config.GetValueOrDefault<bool>("slow");
        }
    }
}
