/*
 * Runs a biome's weather effect as a timed on/off cycle: a countdown in the serializable State
 * switches a visual effect and a looping sound on and off, using random durations and cooldowns
 * from the biome's config. Simulate initializes lazily for the current map, keeps the effect on
 * the player and advances the countdown. NewMapGenerated clears the flags, so the next Simulate
 * rolls the start chance again. On a loaded map with an active effect, the visuals are recreated
 * without resetting the timer.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class WeatherEffectsManager {
		[System.Serializable]
		public class State {
			public bool effectActive;
			public float timeToEffectStartOrEnd;
			public bool isSet;
		}
		State state;
		Dictionary<string, WeatherEffectData> effectTypes;
		WeatherEffectData biomeEffect;
		WeatherEffectScript activeEffectObj;
		string activeSound;
		bool initialized;
		bool debugOn;

		public WeatherEffectsManager(State state) {
			this.state = state;
			this.effectTypes = ConfigUtils.ParseDictionary<WeatherEffectData>(GameConfig.Config.GetChild("display", false), "weather-effects");
		}

		/// <summary>
		/// The next Simulate toggles the effect, if the biome has one and weather is enabled.
		/// </summary>
		public void ToggleEffectNow() {
			state.timeToEffectStartOrEnd = 0;
		}

		public void Simulate(float deltaTime, float unscaledTime) {
			Initialize();
			// With weather turned off in settings, an active effect is ended, which also starts a
			// cooldown, and nothing else runs.
			if (!SettingsWindowScript.IsWeatherEffects) {
				if (state.effectActive) {
					EndBiomeEffect();
				}

				return;
			}

			Reposition();
			if (biomeEffect == null) {
				return;
			}
			// The countdown uses deltaTime.
			state.timeToEffectStartOrEnd -= deltaTime;
			if (state.timeToEffectStartOrEnd <= 0) {
				DebugIfOn("Weather toggle");
				if (state.effectActive) {
					EndBiomeEffect();
					DebugIfOn("Toggle off. Time to next: " + state.timeToEffectStartOrEnd);
				} else {
					StartBiomeEffect(false);
					DebugIfOn("Toggle on. Time to off: " + state.timeToEffectStartOrEnd);
				}
			}
		}

		public void NewMapGenerated() {
			DebugIfOn("New map. Resetting weather data");
			state.isSet = false;
			initialized = false;
		}

		void Initialize() {
			if (initialized) {
				return;
			}
			// Any leftover effect is removed at once, not gradually, before the new map's biome is
			// read.
			DestroyEffectIfExists(false);
			CalcBiomeEffect();
			initialized = true;
			if (biomeEffect == null) {
				return;
			}
			DebugIfOn("Initializing weather manager");
			if (!state.isSet) {
				DebugIfOn("New map. Chance for start weather: biomeEffect.startChance");
				// Random.value lies in [0,1]; e.g. startChance 0.3 starts prewarmed weather on
				// roughly 30% of new maps, and 0 never does.
				if (biomeEffect.startChance > 0 && Random.value <= biomeEffect.startChance) {
					StartBiomeEffect(true);
					DebugIfOn("Start on. Time to off: " + state.timeToEffectStartOrEnd);
				} else {
					state.timeToEffectStartOrEnd = biomeEffect.startCooldown.GetRandomFloat();
					state.effectActive = false;
					DebugIfOn("Start weather is false. Effect will start in: " + state.timeToEffectStartOrEnd);
				}
				state.isSet = true;
			} else {
				DebugIfOn("Existing map. Weather effect on: " + state.effectActive + ". Time to toggle: " + state.timeToEffectStartOrEnd);
				if (state.effectActive) {
					InstantiateEffect(true);
				}
			}
		}

		void CalcBiomeEffect() {
			var biome = MapInstance.CurrentMap.GenParams.biome;
			// Biomes without a weather key get no effect; otherwise the key must exist in the
			// weather-effects config, or the dictionary lookup throws.
			if (string.IsNullOrEmpty(biome.WeatherEffect)) {
				biomeEffect = null;
				return;
			}
			biomeEffect = effectTypes[biome.WeatherEffect];
		}

		void StartBiomeEffect(bool preWarm) {
			InstantiateEffect(preWarm);
			// Marked active even when the prefab failed to load, so the timer still runs.
			state.effectActive = true;
			state.timeToEffectStartOrEnd = biomeEffect.duration.GetRandomFloat();
		}

		void InstantiateEffect(bool preWarm) {
			// One prefab is picked at random from the effect's list.
			var prefab = Infrastructure.ResourceLoader<WeatherEffectScript>.GetResource("Prefabs/Effects", Utils.GetRandomElement(biomeEffect.prefabs));
			if (prefab == null) {
				Utils.LogException("Can't find prefab for weather effect " + biomeEffect.key);
				return;
			}
			activeEffectObj = GameObject.Instantiate(prefab);
			activeEffectObj.StartEffect(preWarm);
			Reposition();
			if (!string.IsNullOrEmpty(biomeEffect.soundEffect)) {
				activeSound = biomeEffect.soundEffect;
				AudioManager.Instance.PlayClipLoop(activeSound);
			}
		}

		void Reposition() {
			if (activeEffectObj != null & PlayerCharacterScript.Instance != null) {
				activeEffectObj.transform.position = PlayerCharacterScript.Instance.transform.position;
			}
		}

		void EndBiomeEffect() {
			DestroyEffectIfExists(true);
			state.effectActive = false;
			// With no biome effect, the timer is left unchanged.
			if (biomeEffect != null) {
				state.timeToEffectStartOrEnd = biomeEffect.coolDown.GetRandomFloat();
			}
		}

		/// <summary>
		/// gradual lets the effect stop before it is destroyed; the sound is stopped either way.
		/// </summary>
		void DestroyEffectIfExists(bool gradual) {
			if (activeEffectObj != null) {
				activeEffectObj.StopEffectAndDestroy(gradual);
				activeEffectObj = null;
			}
			if (!string.IsNullOrEmpty(activeSound)) {
				AudioManager.Instance.StopAudioSource(activeSound);
				activeSound = null;
			}
		}

		void DebugIfOn(string str) {
			if (debugOn) {
				Utils.DebugTime(str);
			}
		}
	}
}
