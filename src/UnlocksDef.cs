/*
 * Describes what a modifiers config unlocks and builds display text for it. Under the unlocks
 * child, each child name is a type class and its set values are keys. Each key is resolved through
 * TypesManager into the Unlocks set, which drops duplicates. Desc is built once at construction,
 * with one unlock text per line.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class UnlocksDef
    {
        public HashSet<UnlockRequiringType> Unlocks { get; protected set; }
        public string Desc { get; protected set; }

        public static UnlocksDef CreateFromModifiersConfig(ConfigEntity modifiersConfig)
        {
            // Null when the config has no unlocks child, so callers must handle a missing
            // definition.
            if (!modifiersConfig.HasChild("unlocks"))
                return null;

            return new UnlocksDef(modifiersConfig.GetChild("unlocks", false));
        }



        protected UnlocksDef(ConfigEntity config)
        {
            Unlocks = new HashSet<UnlockRequiringType>();
            foreach (var childName in config.ChildNames)
            {
                foreach (var item in config.ParseSet(childName))
                {
                    var unlock = TypesManager.GetByClassAndKey<UnlockRequiringType>(childName, item);
                    Unlocks.Add(unlock);
                }
            }

            Desc = GetDesc();
        }

        protected string GetDesc() 
        {
            var result = new MyStringBuilder();
            foreach (var item in Unlocks)
                result.AddTextNextLine(item.UnlockText);

            return result.ToString();
        }
    }
}
