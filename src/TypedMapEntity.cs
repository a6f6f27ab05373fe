/*
 * Base class for map entities whose data comes from a type looked up by id. The type is resolved
 * lazily from State.typeId through the subclass's GetType and then cached. Name, prefab, tags and
 * display all forward to that type. Two other lookups are also cached and rebuilt lazily: the
 * health component, whose search is re-armed in InitAfterCaching, and a dictionary from key to
 * component, marked dirty whenever a typed component state is cached.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public abstract class TypedMapEntity : MapEntity, IHasType
    {
        private MapEntityComponentHealth _healthComponent;
        private bool _healthSearchDone;

        protected MapEntityType _type;

        /// <summary>
        /// Subclasses map the saved type id to their concrete type, usually through their type
        /// manager.
        /// </summary>
        protected abstract MapEntityType GetType(int typeId);

        public override string Name => MapEntityType.Name;

        public override string DebugName => $"{MapEntityType.Key}-{EntityId}";

        public override string PrefabName => MapEntityType.PrefabName;

        public override Vector3 PrefabPosition => MapEntityType.PrefabPosition;

        /// <summary>
        /// The first access calls GetType and stores the result. If GetType returns null, the
        /// lookup is tried again on each access.
        /// </summary>
        public MapEntityType MapEntityType => _type ?? (_type = GetType(State.typeId));

        // for implementation in IHasType (abstract getter)
        public Infrastructure.TypeBase TypeBase => MapEntityType;

        public override HashSet<string> Tags => TypeBase.Tags;

        public override IEntityDisplayDefinition Display => MapEntityType.Display;

        /// <summary>
        /// A separate done flag means a missing health component is searched for once, not on every
        /// access.
        /// </summary>
        public MapEntityComponentHealth HealthComponent {
            get {
                if (!_healthSearchDone)
                {
                    _healthSearchDone = true;
                    _healthComponent = GetComponentOfType<MapEntityComponentHealth>();
                }
                return _healthComponent;
            }
        }

        protected TypedMapEntityState State
        {
            get { return (TypedMapEntityState)state; }
        }

        protected Dictionary<string, TypedMapEntityComponent> instanceComponents = new Dictionary<string, TypedMapEntityComponent> ();
        protected bool instanceComponentsDirty = true;

        protected TypedMapEntity(TypedMapEntityState state, MapInstance map) : base (state, map)
        {
        }

        public T GetComponentByKey<T> (string key) where T : TypedMapEntityComponent
        {
            // The dictionary is rebuilt only when a typed component was cached since the last
            // build.
            if (instanceComponentsDirty)
            {
                CacheKeyToCompDict();
            }

            // A key with no entry gives the default value. A key whose component is of a different
            // type makes the cast throw.
            return (T)instanceComponents.GetOrDefault(key);
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();

            // Components are re-cached at this point, so the next HealthComponent access searches
            // again.
            this._healthSearchDone = false;
        }

        protected override GameComponent CacheComponent(GameComponentState componentState)
        {
            if (componentState is TypedMapEntityComponentState)
            {
                // Only typed component states mark the key dictionary dirty. Other components do
                // not carry keys.
                this.instanceComponentsDirty = true;
            }
            return base.CacheComponent(componentState);
        }

        protected void CacheKeyToCompDict()
        {
            foreach (TypedMapEntityComponent instanceComponent in GetComponentsOfType<TypedMapEntityComponent>())
            {
                // Components with a null or empty key are skipped. When two components share a
                // key, the later one overwrites the earlier.
                if (!string.IsNullOrEmpty(instanceComponent.Key))
                {
                    instanceComponents[instanceComponent.Key] = instanceComponent;
                }
            }
            instanceComponentsDirty = false;
        }
    }
}
