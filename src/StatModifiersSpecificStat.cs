/*
 * Holds one stat's modifiers in two levels: specifier, then identifier. Setting an instance whose
 * specifier and identifier are already present replaces the old one, so each identifier counts
 * once per specifier. Removing the last instance of a specifier deletes that specifier's entry,
 * which keeps SpecifiersCount at zero exactly when no modifiers remain.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class StatModifiersSpecificStat
    {
        public int SpecifiersCount
        {
            get { return specifierToModifiers.Count; }
        }

        protected Dictionary<string, Dictionary<string, StatModifierInstance>> specifierToModifiers = 
            new Dictionary<string, Dictionary<string, StatModifierInstance>>();

        public StatModifiersSpecificStat()
        {
        }

        public void SetModifier(StatModifierInstance instance)
        {
            var modifs = specifierToModifiers.GetOrAddNew(instance.specifier);
            modifs[instance.identifier] = instance;
        }

        /// <summary>
        /// Returns the removed instance, or null when the specifier or identifier is absent.
        /// </summary>
        public StatModifierInstance RemoveModifier(string specifier, string identifier)
        {
            var modifs = specifierToModifiers.GetOrDefault(specifier);
            if (modifs == null)
                return null;

            var result = modifs.GetOrDefault(identifier);
            modifs.Remove(identifier);
            if (modifs.Count == 0)
                specifierToModifiers.Remove(specifier);

            return result;
        }

        public IEnumerable<StatModifierInstance> GetModifiers(string specifier)
        {
            // Null for an unknown specifier; otherwise a live view of that specifier's values.
            return specifierToModifiers.GetOrDefault(specifier)?.Values;
        }

        public IEnumerable<StatModifierInstance> GetAllModifiers()
        {
            return specifierToModifiers.Values.SelectMany(x => x.Values);
        }
    }
}
