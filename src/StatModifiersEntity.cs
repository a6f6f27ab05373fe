/*
 * Stores one holder's stat modifiers keyed by stat, each stat's modifiers kept in a
 * StatModifiersSpecificStat grouped by specifier and identifier. Setting a modifier creates the
 * stat bucket on demand. Removing drops the bucket once its last specifier is gone, so StatCount
 * counts only stats that still have modifiers. GetModifiers returns null, not an empty sequence,
 * for an unknown stat or specifier.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class StatModifiersEntity
    {
        protected Dictionary<StatModifierType, StatModifiersSpecificStat> statModifiers = new Dictionary<StatModifierType, StatModifiersSpecificStat>();

        public int StatCount
        {
            get { return statModifiers.Count; }
        }

        public StatModifiersEntity()
        {
        }

        public void SetModifier(StatModifierInstance instance)
        {
            var specStat = statModifiers.GetOrAddNew(instance.stat);
            specStat.SetModifier(instance);
        }

        public void RemoveModifier(StatModifierType stat, string specifier, string identifier)
        {
            var specStat = statModifiers.GetOrDefault(stat);
            if (specStat == null)
                return;

            specStat.RemoveModifier(specifier, identifier);
            if (specStat.SpecifiersCount == 0)
                statModifiers.Remove(stat);
        }

        public IEnumerable<StatModifierInstance> GetModifiers(StatModifierType stat, string specifier)
        {
            return statModifiers.GetOrDefault(stat)?.GetModifiers(specifier);
        }

        public IEnumerable<StatModifierInstance> GetAllModifiers()
        {
            return statModifiers.Values.SelectMany(x => x.GetAllModifiers());
        }
    }
}
