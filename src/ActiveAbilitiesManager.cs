/*
 * Tracks per-ability cooldown timers in a serializable dictionary keyed by each ability's
 * CooldownKey, and the constructor publishes the manager through a static Instance. SetOnCooldown
 * writes the full cooldown time. Simulate counts every entry down by the frame delta and drops it
 * once it falls below zero. The usability and cooldown queries read that same dictionary, so
 * abilities that share a CooldownKey share one timer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class ActiveAbilitiesManager
    {
        public static ActiveAbilitiesManager Instance { get; protected set; }

        public ActiveAbilitiesManager(State state)
        {
            this.state = state;
            Instance = this;
        }

        protected State state;

        public void Simulate(float deltaTime, float unscaledTime) {
            // Iterates a snapshot array because entries are removed or reassigned inside the loop,
            // which would break enumeration of the live dictionary. With the debug flag set, every
            // cooldown is cleared on the first simulated frame.
            foreach (var cd in state.activeCooldowns.ToArray()) {
                if (DebugSettings.Instance.noAbilityCooldown) {
                    state.activeCooldowns.Remove(cd.Key);
                } else {
                    float time = cd.Value - deltaTime;
                    // Example: 0.5 left with deltaTime 0.7 gives -0.2, so the entry is removed; a
                    // result of exactly 0 keeps the entry for one more frame.
                    if (time < 0) {
                        state.activeCooldowns.Remove(cd.Key);
                    } else {
                        state.activeCooldowns[cd.Key] = time;
                    }
                }
            }
        }

        // Usable means selectable and not on cd
        public bool IsAbilityUsable(ActiveAbilityType ability) {
            // Not having a key in the dictionary is what "not on cooldown" means here.
            return IsAbilitySelectable(ability) && !state.activeCooldowns.ContainsKey(ability.CooldownKey) && ability.CanUseNow();
        }
        // unlocked
        public bool IsAbilitySelectable(ActiveAbilityType ability) {
            return ability.IsUnlocked;
        }

        public void SetOnCooldown(ActiveAbilityType ability) {
            // A zero or negative cooldown stores no entry, so cooldown never blocks that ability.
            if (ability.CooldownTime <= 0) {
                return;
            }
            state.activeCooldowns[ability.CooldownKey] = ability.CooldownTime;
        }
        public float GetAbilityCooldown(ActiveAbilityType ability) {
            // Returns 0 when no timer is stored for the key.
            return state.activeCooldowns.GetOrDefault(ability.CooldownKey, 0);
        }
        public void GetAbilityCooldown(ActiveAbilityType ability, out float val, out float normalized) {
            // This guard also prevents the division by CooldownTime below from dividing by zero.
            if (ability == null || ability.CooldownTime <= 0f) {
                val = normalized = 0;
                return;
            }
            val = GetAbilityCooldown(ability);
            // Runs from 1 right after SetOnCooldown down toward 0; for example, 3 of 12 seconds
            // left gives 0.25.
            normalized = val / ability.CooldownTime;
        }

        [Serializable]
        public class State
        {
            public Dictionary<string, float> activeCooldowns;

            public State()
            {
                activeCooldowns = new Dictionary<string, float>();
            }
        }
    }
}
