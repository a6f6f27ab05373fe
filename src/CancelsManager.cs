namespace RalsaNo
{
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;

    // It's an eternal problem to figure out if two entities cancel each other in an effective manner
    // Ex: statuses that cancel each other like Burning/Freezing
    // This class loads this data from the config and answers the question "Does A cancel B?"
    public class CancelsManager<T>
    {
        protected Dictionary<T, HashSet<T>> cancels = new Dictionary<T, HashSet<T>>();

        private CancelsManager()
        {
        }

        /// <summary>
        /// Each config entry is a comma list where every member cancels every other; e.g. "a,b,c"
        /// gives pairs a-b, a-c, b-c.
        /// </summary>
        public static CancelsManager<T> FromConfig(ConfigEntity config)
        {
            var parameters = new CancelsManager<T>();

            foreach (var str in ConfigUtils.ParseSet(config))
            {
                var split = str.Split(',');
                for (var i = 0; i < split.Length; i++)
                {
                    var t0 = ConfigUtils.ParseConfigValue<T>(split[i]);
                    for (var j = i + 1; j < split.Length; j++)
                    {
                        var t1 = ConfigUtils.ParseConfigValue<T>(split[j]);
                        parameters.AddPair(t0, t1);
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Stored both ways so DoesCancel is symmetric.
        /// </summary>
        public void AddPair(T t1, T t2)
        {
            this.cancels.GetOrAddNew(t1).Add(t2);
            this.cancels.GetOrAddNew(t2).Add(t1);
        }

        public HashSet<T> GetCancels(T t)
        {
            // Unknown keys get a new empty set that is not stored, so adding to it has no effect.
            return this.cancels.GetOrDefault(t, new HashSet<T>());
        }

        public bool DoesCancel(T t1, T t2)
        {
            return this.cancels.GetOrDefault(t1)?.Contains(t2) ?? false;
        }
    }
}
