/*
 * Drives two audio mixer parameters, "CityAmbiance" and "EnvAmbiance", so that city ambiance rises
 * and environment ambiance falls as the audio listener gets closer to the nearest owned quad
 * center. The constructor reads the volume ranges from game config, silences both parameters, and
 * binds to the current map or to any map announced later through cityMapSet. Simulate is meant to
 * run every frame: it finds the nearest owned quad distance, turns it into a city fraction through
 * a configured range, and passes that fraction and its complement to SetMixer. Binding a map also
 * restarts the environment source with the biome's ambiance clip.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Audio;

namespace RalsaNo
{
    public class AmbianceManager
    {
        private AudioSource ambianceAudioSourcePrefab;
        private AudioMixer audioMixer;

        private RangeValue minMaxMixerSettings;
        private RangeValue extraMinVolume;
        private float extraMinThreshold;
        private RangeValue cityDistanceAmbLerpRange;
        
        private MapInstance map;

        public AmbianceManager(AudioManager audioManager, AudioMixer audioMixer)
        {
            this.audioMixer = audioMixer;

            minMaxMixerSettings = GameConfig.Config.GetValue<RangeValue>("audio.settings.mixer-amb-vol-range");
            extraMinVolume = GameConfig.Config.GetValue<RangeValue>("audio.settings.mixer-amb-extra-min-vol");
            extraMinThreshold = GameConfig.Config.GetValue<float>("audio.settings.mixer-amb-extra-min-threshold");
            cityDistanceAmbLerpRange = GameConfig.Config.GetValue<RangeValue>("audio.settings.city-amb-change-range");
            // Silence both parameters first so nothing is heard until Simulate has a map and a
            // listener position.
            TurnOff();

            if (MapInstance.CurrentMap != null)
            {
                CityMapSet(MapInstance.CurrentMap);
            }
            // Subscribe after the initial binding so that both an already loaded map and later
            // maps reach CityMapSet.
            PubsubManager.Instance.cityMapSet += CityMapSet;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // With no map bound, both parameters are pushed back to the silent value on every
            // frame.
            if (map == null)
            {
                TurnOff();
                return;
            }

            if (AudioManager.Instance == null)
            {
                return;
            }
            WorldPosition audioPosition = AudioManager.Instance.Position;

            // Only squared distances are compared, and the square root is taken once at the end.
            // With no owned quads the value stays at float.MaxValue, so the distance lies far
            // beyond any configured range.
            float closestCQDistanceSquared = float.MaxValue;
            foreach (WorldPosition owned in map.QuadManager.OwnedQuadCenters)
            {
                float sqDist = MapUtils.GetDistanceSquared(audioPosition, owned);
                if (sqDist < closestCQDistanceSquared)
                {
                    closestCQDistanceSquared = sqDist;
                }
            }
            float closestCQDistance = Mathf.Sqrt(closestCQDistanceSquared);

            // The fraction is inverted so that small distances give values near 1 (mostly city)
            // and large distances give values near 0 (mostly environment).
            float cityPercent = 1f - cityDistanceAmbLerpRange.InverseLerp(closestCQDistance);

            SetCityVolume(cityPercent);
        }

        public void SetCityVolume(float cityPercent)
        {
            minMaxMixerSettings.Lerp(cityPercent);
            
            minMaxMixerSettings.Lerp(1f - cityPercent);

            SetMixer("CityAmbiance", cityPercent);
            SetMixer("EnvAmbiance", 1f - cityPercent);
        }

        public void TurnOff()
        {
            // -99 goes through the same SetMixer path as a normal fraction, including the
            // extra-minimum adjustment.
            SetMixer("CityAmbiance", -99);
            SetMixer("EnvAmbiance", -99);
        }

        /// <summary>
        /// Maps a 0..1 fraction onto the mixer range. Below extraMinThreshold it adds a second
        /// offset, with the fraction rescaled to 0..1 over that low band. For example, with
        /// threshold 0.2 and val 0.1, normal is 0.5, so extraMinVolume is sampled at its midpoint
        /// and added to the base value.
        /// </summary>
        private void SetMixer(string mixerVar, float val)
        {
            float result = minMaxMixerSettings.Lerp(val);
            if (val < extraMinThreshold)
            {
                float normal = val / extraMinThreshold;
                result += extraMinVolume.Lerp(normal);
            }

            audioMixer.SetFloat(mixerVar, result);
        }

        /// <summary>
        /// GetSetupAudioSource is given a factory that returns the shared "amb-src-env" source, so
        /// that source receives the clip, volume and pitch. Stop followed by Play restarts it from
        /// the beginning. If the biome's sound name resolves to no clip, the source is left
        /// unchanged and restarts whatever clip it already had.
        /// </summary>
        private void CityMapSet(MapInstance map)
        {
            this.map = map;
            
            AudioSource envSrc = GameObjRefManager.Instance.GetRef<AudioSource>("amb-src-env");
            AudioManager.Instance.GetSetupAudioSource(map.GenParams.biome.AmbianceSound, () => envSrc);
            envSrc.Stop();
            envSrc.Play();
        }

        /// <summary>
        /// Pairs an ambiance id with a set of clip id strings.
        /// </summary>
        public class AmbianceDef
        {
            public string ambianceId;
            public HashSet<string> clipIds;
        }
    }
}
