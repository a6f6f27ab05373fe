/*
 * Represents one change to one stat, with a specifier, a global flag and display text made when
 * the instance is built. Instances are read recursively from config, built manually, or copied
 * with a new prefix or a scaled value. Equality and hashing use only the identifier. Two instances
 * with the same identifier therefore count as the same modifier, whatever their values.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class StatModifierInstance : IModifierInstance
    {
        public StatModifierType stat;
        public float value;
        public string identifier;
        public string specifier;
        public bool IsGlobal { get; protected set; }
        public string text;

        public const string SpecifierNone = "";

        /// <summary>
        /// A null specifier and an empty one both count as none.
        /// </summary>
        public static bool IsNone(string specifier)
        {
            return string.IsNullOrEmpty(specifier);
        }

        public static List<StatModifierInstance> CreateStatsSetFromConfig(ConfigEntity config, string idPrefix)
        {
            // Keys starting with "~" set options for this level only. A nested child reads its
            // own, so "~global" and "~spec" are not inherited.
            bool isGlobal = config.GetValueOrDefault<bool>("~global");
            string specifier = config.GetValueOrDefault<string>("~spec", SpecifierNone);
            List<StatModifierInstance> retVal = new List<StatModifierInstance>();
            foreach (var key in config.ChildNames)
            {
                if (key.StartsWith("~")) // skip special params
                    continue;
                if (config.HasConfigEntityChild(key))
                {
                    // Nested children recurse with the child key appended to the prefix.
                    retVal.AddRange(CreateStatsSetFromConfig(config.GetChild(key), $"{idPrefix}-{key}"));
                }
                else
                {
                    float value = config.GetValue<float>(key);
                    // Identifiers join the prefix, the specifier and the stat key. Prefix "skill"
                    // with no specifier and key "speed" gives "skill--speed"; a child "fire" with
                    // specifier "x" gives "skill-fire-x-speed".
                    retVal.Add(new StatModifierInstance(TypesManager.Instance.GetByKey<StatModifierType>(key), value, specifier, $"{idPrefix}-{specifier}-{key}", isGlobal));
                }
            }
            return retVal;
        }

        public static List<StatModifierInstance> CopyWithAddedPrefix(IEnumerable<StatModifierInstance> orig, string prefix)
        {
            // A null source gives null. The prefix goes in front, so the copies no longer equal
            // the originals.
            return orig?.Select(x => new StatModifierInstance(x.stat, x.value, x.specifier, $"{prefix}-{x.identifier}", x.IsGlobal)).ToList();
        }

        public static List<StatModifierInstance> CopyWithMultiplier(IEnumerable<StatModifierInstance> orig, float multiplier)
        {
            // Identifiers are kept, so each scaled copy equals its original.
            return orig?.Select(x => new StatModifierInstance(x.stat, x.value * multiplier, x.specifier, x.identifier, x.IsGlobal)).ToList();
        }

        public static StatModifierInstance CreateManual(string stat, float value, string specifier, string identifier, bool isGlobal)
        {
            return new StatModifierInstance(TypesManager.GetByKeyWithNull<StatModifierType>(stat), value, specifier, identifier, isGlobal);
        }

        protected static List<StatModifierInstance> CreateSpecificFromConfig(ConfigEntity config, string specifier, string idPrefix, bool isGlobal)
        {
            var retVal = new List<StatModifierInstance>();
            var entries = config.ParseDictionary<float>();
            foreach (var entry in entries)
            {
                retVal.Add(new StatModifierInstance(TypesManager.Instance.GetByKey<StatModifierType>(entry.Key), entry.Value,
                    specifier, $"{idPrefix}-{specifier}-{entry.Key}", isGlobal));
            }
            return retVal;
        }

        protected StatModifierInstance(StatModifierType stat, float value, string specifier, string identifier, bool isGlobal)
        {
            this.stat = stat;
            this.value = value;
            this.specifier = specifier;
            this.identifier = identifier;
            IsGlobal = isGlobal;

            // Text is made only here; later changes to the public fields do not update it.
            this.text = stat.GetStatText(this);
        }

        public override bool Equals(object obj)
        {
            if (obj is StatModifierInstance)
                return Equals((StatModifierInstance)obj);
            return false;
        }
        public bool Equals(StatModifierInstance other)
        {
            // Stat, value and specifier play no part in the comparison.
            return identifier.Equals(other.identifier);
        }
        public override int GetHashCode()
        {
            return identifier.GetHashCode();
        }
    }
}
