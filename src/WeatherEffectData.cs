/*
 * Builds one weather effect definition from a config entity: the entity's key, a set of prefab
 * names, a duration range, a chance on start, start cooldown and cooldown ranges, and a sound
 * name.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class WeatherEffectData : ICreateFromConfig
    {
        public string key;
        public HashSet<string> prefabs;
        public RangeValue duration;
        public float startChance;
        public RangeValue startCooldown;
        public RangeValue coolDown;
        public string soundEffect;

        public WeatherEffectData(ConfigEntity config)
        {
            this.key = config.Key;
            this.prefabs = config.ParseSet("prefabs");
            this.duration = config.GetValue<RangeValue>("duration");
            this.startChance = config.GetValue<float>("chance-on-start");
            this.startCooldown = config.GetValue<RangeValue>("start-cooldown");
            this.coolDown = config.GetValue<RangeValue>("cooldown");
            // Values are read as given in the config; no ranges are checked here.
            this.soundEffect = config.GetValue<string>("sound");
        }
    }
}
