/*
 * Keeps a count for each permanent modifier key in the saved State and mirrors each count onto the
 * player unit as one modifier set whose stats are multiplied by that count. Each change removes
 * the set previously applied for that modifier, then applies a fresh one if the count is above
 * zero. cachedRecurringPerKey remembers what was applied so that it can be removed.
 * ApplyActiveModifiers re-applies every saved count, skipping keys with no matching type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class PermanentModifiersManager
    {
        [Serializable]
        public class State
        {
            public HashSet<string> activeModifiers;
            public Dictionary<string, int> recurringModifiers = new Dictionary<string, int>();

            public State()
            {
            }
        }

        protected State state;
        protected ModifiersManager modifiersManager;

        /// <summary>
        /// The set currently applied to the player for each modifier type. It is needed to remove
        /// exactly that set before reapplying.
        /// </summary>
        protected Dictionary<PermanentModifierType, ModifierSet> cachedRecurringPerKey =
            new Dictionary<PermanentModifierType, ModifierSet>();

        public PermanentModifiersManager(State state, ModifiersManager modifiersManager)
        {
            this.state = state;
            //Backward compatibility check
            if (state.recurringModifiers == null)
            {
                if (state.activeModifiers != null)
                {
                    // Each key in the set becomes a count of 1, and the set is cleared so this
                    // conversion runs only once.
                    state.recurringModifiers = state.activeModifiers.ToDictionary(x => x, x => 1);
                    state.activeModifiers = null;
                }
                else
                {
                    state.recurringModifiers = new Dictionary<string, int>();
                }
            }
            this.modifiersManager = modifiersManager;
        }

        public void ApplyActiveModifiers()
        {
            foreach (PermanentModifierType mod in state.recurringModifiers
                .Select(x => TypesManager.GetByKeyWithNull<PermanentModifierType>(x.Key)))
            {
                if (mod != null)
                {
                    ApplyRecurringModifier(mod);
                }
            }
        }

        /// <summary>
        /// Adding the same modifier twice gives a count of 2, and a set with stats multiplied by 2
        /// replaces the previous set.
        /// </summary>
        public void AddPermanentModifier(PermanentModifierType mod)
        {
            state.recurringModifiers.AddToKey(mod.Key, 1);
            ApplyRecurringModifier(mod);
        }

        public void RemoveModifier(PermanentModifierType mod)
        {
            // When the count reaches zero the key is deleted, so the following call only removes
            // the applied set.
            state.recurringModifiers.ReduceAndDeleteIfZero(mod.Key, 1);
            ApplyRecurringModifier(mod);
        }

        private void ApplyRecurringModifier(PermanentModifierType mod)
        {
            if (cachedRecurringPerKey.ContainsKey(mod))
            {
                modifiersManager.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, cachedRecurringPerKey[mod], true,
                    true);
                cachedRecurringPerKey.Remove(mod);
            }

            int amount = state.recurringModifiers.GetOrDefault(mod.Key, 0);
            if (amount > 0)
            {
                // The copy gets the "recur-" prefix and has its stats multiplied by the count.
                ModifierSet set = ModifierSet.CopyWithStatMultiplier(
                    ModifierSet.CopyWithAddedPrefix(mod.Modifiers, "recur-"), amount);
                modifiersManager.SetModifiers(PlayerCharacter.Instance.PlayerUnit, set, true, true);
                cachedRecurringPerKey[mod] = set;
            }
        }
    }
}
