/*
 * Keeps float stats that depend on stat modifiers precomputed, so readers use ModifiedValue
 * instead of applying modifiers each time. Values are indexed by entity and then by stat type.
 * When the modifiers manager reports a change for a stat and an entity, only that bucket is
 * recalculated; a change with no entity recalculates that stat for every entity. An entity's
 * entries are dropped when the city map reports it removed from its objects or units. The static
 * helpers go through Instance, so the manager must be constructed before any value is added.
 */
using System.Collections.Generic;
using Infrastructure;


namespace RalsaNo
{
    /// <summary>
    /// One cached stat: the unmodified base, plus the entity, stat and specifiers passed to the
    /// modifiers manager each time it is recalculated.
    /// </summary>
    public class CachedModifiableValue
    {
        public float ModifiedValue { get; protected set; }

        public StatModifierType stat;
        public MapEntity entity;

        private float baseValue;

        private IEnumerable<string> specifiers;

        public CachedModifiableValue(float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers)
        {
            this.baseValue = baseValue;
            this.entity = entity;
            this.stat = stat;
            this.specifiers = specifiers;
            // Until CalculateModifiedValue runs, the value equals the base.
            this.ModifiedValue = baseValue;
        }

        public void CalculateModifiedValue(StatModifiersManager manager) { ModifiedValue = manager.ApplyModifiers(baseValue, entity, stat, specifiers); }
    }

    public class CahcedModifiableValuesManager
    {
        /// <summary>
        /// Set by the most recent constructor call; the static AddCachedValue and
        /// ReplaceCachedValue depend on it.
        /// </summary>
        public static CahcedModifiableValuesManager Instance { get; protected set; }

        Dictionary<MapEntity, Dictionary<StatModifierType, HashSet<CachedModifiableValue>>> cachedValues =
            new Dictionary<MapEntity, Dictionary<StatModifierType, HashSet<CachedModifiableValue>>>();

        StatModifiersManager manager;
        MapInstance map;

        public CahcedModifiableValuesManager(StatModifiersManager manager)
        {
            Instance = this;
            this.manager = manager;

            PubsubManager.Instance.cityMapSet += OnCityMapSet;
            manager.onModifierChanged += RecalculateModifier;

            CalculateAll();
        }

        public static CachedModifiableValue ReplaceCachedValue(CachedModifiableValue old, float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers)
        {
            // The old value is removed from the bucket of its own entity and stat, which may
            // differ from the new ones. A null old value, or a bucket that is already gone, is
            // skipped.
            if (old != null && Instance.cachedValues.TryGetValue(old.entity, out var entityDict) && entityDict.TryGetValue(old.stat, out var cachedValuesOfStat))
                cachedValuesOfStat.Remove(old);

            return AddCachedValue(baseValue, entity, stat, specifiers);
        }
        public static CachedModifiableValue AddCachedValue(float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers)
        {
            if (entity == null) Utils.LogException("Null entity not supported for cached modifiable values. Need to implement if want to use it.");
            // Buckets are created on first use. Values are stored by reference in a HashSet, so
            // the caller must keep the returned object to read it and later replace it.
            var cachedValuesOfStat = Instance.cachedValues.GetOrAddNew(entity).GetOrAddNew(stat);
            // The new value is calculated at once so it reflects the modifiers already active.
            CachedModifiableValue ret = new CachedModifiableValue(baseValue, entity, stat, specifiers);
            ret.CalculateModifiedValue(Instance.manager);
            cachedValuesOfStat.Add(ret);

            return ret;
        }

        private void OnCityMapSet(MapInstance citMap)
        {
            map = citMap;
            map.ObjectsManager.onEntityRemoved += EntityRemoved;
            map.UnitsManager.onEntityRemoved += EntityRemoved;
        }

        private void CalculateAll()
        {
            foreach (var kv in (cachedValues))
                foreach (var innerKv in kv.Value)
                    foreach (var cachedValue in innerKv.Value) cachedValue.CalculateModifiedValue(manager);
        }

        private void RecalculateModifier(StatModifierType stat, MapEntity entity)
        {
            // Changes with no entity refresh the values of that stat for every entity.
            if (entity == null)
            {
                foreach (var kv in cachedValues)
                    if (kv.Value.TryGetValue(stat, out var globalValuesOfStat))
                        foreach (var value in globalValuesOfStat) value.CalculateModifiedValue(manager);
                return;
            }
            // An entity or stat with no cached values is ignored.
            if (cachedValues.TryGetValue(entity, out var entityDict) && entityDict.TryGetValue(stat, out var cachedValuesOfStat))
                foreach (var cachedValue in cachedValuesOfStat) cachedValue.CalculateModifiedValue(manager);
        }

        private void EntityRemoved(MapEntity entity)
        {
            if (entity == null) return;
            // Drops every cached value of the entity at once, so later modifier changes no longer
            // recalculate them.
            cachedValues.Remove(entity);
        }
    }
}
