/*
 * Tracks an entity's health as a fraction of a maximum that is computed on each read from config,
 * stat modifiers and a difficulty multiplier. Because only the fraction is stored, a change in
 * maximum health scales current health with it. Every setter and ReplaceData fires
 * onHealthChanged.
 */
using System;
using UnityEngine;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapEntityComponentHealth : TypedMapEntityComponent
    {
        protected ComponentConfigData config;

        private float difficultyHealthMul = 1;

        public event Action onHealthChanged;

        public float Health => State.healthPercent * MaxHealth;

        public float MaxHealth => StatModifiersManager.Instance.ApplyModifiers(config.maxHealth, MapEntity, "max-health", MapEntity.MapEntityType.ModifierSpecifiers) * difficultyHealthMul;

        public float HealthPercent => State.healthPercent;

        public float HealPerSecond => config.healPerSec;

        public Color HealthBarColor => config.fillColor;

        protected MapEntityComponentHealthState State => (MapEntityComponentHealthState)state;

        public MapEntityComponentHealth(MapEntityComponentHealthState state, MapEntity entity) : base(state, entity)
        {
            config = new ComponentConfigData(ComponentConfig);
            

            // Player-character units and enemy units get their difficulty multiplier from separate
            // modifiers, and other entities keep 1. If both checks matched, the enemy value would
            // be applied last.
            if (entity is Unit {Type: {Key: "player-character"}})
            {
                difficultyHealthMul = StatModifiersManager.Instance.ApplyModifiers(1, null, "df-max-health", null);
            }
            if (entity is Unit {Type: {IsEnemy: true}})
            {
                difficultyHealthMul = StatModifiersManager.Instance.ApplyModifiers(1, null, "df-enemy-health", null);
            }
        }
        
        public void ChangeHealth(float delta)
        {
            SetHealth(Health + delta);
        }

        public void ChangeHealthPercent(float deltaPercent)
        {
            SetHealth(Health + deltaPercent * MaxHealth);
        }

        public void SetHealth(float health)
        {
            // Only the upper bound is clamped: with MaxHealth 200, setting 250 stores 1, while
            // setting -20 stores -0.1, which TakeDamage treats as destroyed.
            State.healthPercent = Mathf.Min(1, health / MaxHealth);
            onHealthChanged?.Invoke();
        }

        public void SetHealthPercent(float healthPercent)
        {
            // The lower bound is one point of health: with MaxHealth 50, any lower value is
            // clamped to 0.02.
            State.healthPercent = Mathf.Clamp(healthPercent, 1 / MaxHealth, 1);
            onHealthChanged?.Invoke();
        }


        public void ReplaceData(ConfigEntity newConfig)
        {
            config = new ComponentConfigData(newConfig);
            State.configPath = newConfig.ConfigPath;
            onHealthChanged?.Invoke();
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public float maxHealth;
            public float healPerSec;
            public Color fillColor;

            public ComponentConfigData(ConfigEntity config)
            {
                maxHealth = ConfigUtils.ParseMultiNumber(config, ConfigConstants.PropertyHealth);
                // healPerSec is one over cycles-to-heal, divided by the cycle length: 4 cycles
                // with a 60 second cycle gives about 0.0042 per second, and the -1 default gives a
                // negative rate.
                float cyclesToHeal = 1f / config.GetValueOrDefault<float>("cycles-to-heal", -1f);
                healPerSec = cyclesToHeal / GameConfig.CycleTimeInSeconds;
                string colorName = config.GetValueOrDefault<string>("color", "player-color");
                fillColor = GameConfig.Config.GetValue<Color>("display.health-bar." + colorName);
            }
        }
    }
}
