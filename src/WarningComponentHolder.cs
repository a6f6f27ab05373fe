/*
 * Holds warnings per map object under keys of type T, each shown only after a delay. AddWarning
 * queues a pending entry, and Simulate counts it down, attaches a MapObjectComponentWarning to the
 * object and records it as active. Removing a key cancels a pending entry and detaches an active
 * component. A key cannot be queued while it is pending or active.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class WarningComponentHolder<T>
    {
        protected float delayTime;
        
        private Dictionary<MapObject, ObjectEntry> warningEntries = new Dictionary<MapObject, ObjectEntry>();

        public WarningComponentHolder(float delayTime = float.NaN)
        {
            // NaN selects the configured display delay; an explicit 0 shows warnings at once.
            if (float.IsNaN(delayTime))
                delayTime = GameConfig.Config.GetValue<float>("display.warnings.building-warning-display-delay");

            this.delayTime = delayTime;
        }
        
        public void Simulate(float deltaTime, float unscaledTime)
        {
            foreach (var entry in warningEntries.Values)
            {
                foreach (var delayed in entry.AdvanceDelayed(deltaTime))
                {
                    var comp = new MapObjectComponentWarning(delayed.obj, delayed.data);
                    delayed.obj.AddStatelessComponent(comp);
                    entry.AddWarning(delayed.key, comp);
                }
            }
        }

        public void AddWarning(MapObject obj, T key, MapObjectWarningData warningData)
        {
            var entry = warningEntries.GetOrAddNew(obj);
            if (entry.HasActiveOrDelayed(key))
                return;

            entry.AddDelayed(key, obj, warningData, delayTime);

            // With no delay, a zero-time Simulate attaches the warning within this call. It also
            // fires any other entries whose delay has already run out.
            if (delayTime <= 0)
                Simulate(0, 0);
        }

        public void RemoveWarning(MapObject obj, T key)
        {
            var entry = warningEntries.GetOrDefault(obj);
            if (entry == null)
                return;

            var warn = entry.Remove(key);
            if (warn == null)
                return;

            obj.RemoveComponent(warn);
        }

        public void RemoveAllWarnings(MapObject obj)
        {
            var entry = warningEntries.GetOrDefault(obj);
            if (entry == null)
                return;

            foreach (var warning in entry.RemoveAll())
                obj.RemoveComponent(warning);
        }

        public IEnumerable<T> GetWarningKeys(MapObject obj)
        {
            // Returns null rather than an empty sequence for an object with no entry.
            return warningEntries.GetOrDefault(obj)?.GetAllKeys();
        }

        public bool HasWarning(MapObject obj, T key)
        {
            return warningEntries.GetOrDefault(obj)?.HasKey(key) ?? false;
        }

        public class ObjectEntry
        {
            private Dictionary<T, MapObjectComponentWarning> activeWarnings = new Dictionary<T, MapObjectComponentWarning>();
            private Dictionary<T, DelayedEntry> delayedWarnings = new Dictionary<T, DelayedEntry>();

            /// <summary>
            /// Subtracts the elapsed time from every pending entry and returns those at or below
            /// zero. Example: a delay of 2 fires on the fourth step of 0.5.
            /// </summary>
            public List<DelayedEntry> AdvanceDelayed(float deltaTime)
            {
                List<DelayedEntry> triggeredEntries = new List<DelayedEntry>();

                foreach (var entry in delayedWarnings)
                {
                    if ((entry.Value.delayRemaining -= deltaTime) <= 0)
                        triggeredEntries.Add(entry.Value);
                }

                // Due entries are removed after the loop because the dictionary cannot change
                // while it is enumerated.
                foreach (var triggered in triggeredEntries)
                    delayedWarnings.Remove(triggered.key);

                return triggeredEntries;
            }

            public bool HasActiveOrDelayed(T key)
            {
                return activeWarnings.ContainsKey(key) || delayedWarnings.ContainsKey(key);
            }

            public void AddDelayed(T key, MapObject obj, MapObjectWarningData data, float delay)
            {
                delayedWarnings[key] = new DelayedEntry(key, obj, data, delay);
            }

            public void AddWarning(T key, MapObjectComponentWarning warning)
            {
                activeWarnings[key] = warning;
            }

            /// <summary>
            /// Returns null when the key was only pending or absent, so callers detach nothing.
            /// </summary>
            public MapObjectComponentWarning Remove(T key)
            {
                delayedWarnings.Remove(key);
                var comp = activeWarnings.GetOrDefault(key);
                if (comp != null)
                    activeWarnings.Remove(key);

                return comp;
            }

            public IEnumerable<MapObjectComponentWarning> RemoveAll()
            {
                // Pending entries are dropped without result; only attached components are
                // returned for detaching.
                var warnings = activeWarnings.Values.ToArray();
                delayedWarnings.Clear();
                activeWarnings.Clear();
                return warnings;
            }

            public IEnumerable<T> GetAllKeys()
            {
                // Pending keys come first, then active ones.
                return delayedWarnings.Keys.Concat(activeWarnings.Keys);
            }

            public bool HasKey(T key)
            {
                return delayedWarnings.ContainsKey(key) || activeWarnings.ContainsKey(key);
            }
        }
        
        public class DelayedEntry
        {
            /// <summary>
            /// The object is carried along so Simulate can attach the component once the delay
            /// expires.
            /// </summary>
            public T key;
            public MapObjectWarningData data;
            public float delayRemaining;
            public MapObject obj;

            public DelayedEntry(T key, MapObject obj, MapObjectWarningData data, float delay)
            {
                this.key = key;
                this.data = data;
                this.delayRemaining = delay;
                this.obj = obj;
            }
        }
    }
}
