/*
 * Base for managers that turn a map's saved entity states into live entities keyed by id.
 * state.objectStates is the persisted record and objects is the runtime cache. AddObject and
 * RemoveObject update both, while CacheObjects builds the cache from existing states at load.
 * Subclasses supply CreateNewEntity and may extend CacheObjInternal, UncacheObjInternal and
 * InitializeSelfHandlers. Every cached or uncached entity is passed to the handlers registered
 * with componentHandlerManager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RalsaNo.State;
using Infrastructure;

namespace RalsaNo
{
    public abstract class MapEntityManager<TEntity> : IMapEntityManager where TEntity : MapEntity, IHasType
    {
        protected MapEntityManagerState state;
        protected MapInstance map;
        protected bool initializedSelfHandlers = false;

        protected abstract TEntity CreateNewEntity(GameEntityState objState);

        public virtual IEnumerable<TEntity> Objects
        {
            get { return objects.Values; }
        }

        protected Dictionary<uint, TEntity> objects = new Dictionary<uint, TEntity>();
        protected ComponentHandlerManager<TEntity> componentHandlerManager = new ComponentHandlerManager<TEntity>();

        /// <summary>
        /// These forwarders are subscribed first, so each typed add or remove also raises the
        /// untyped MapEntity event before any later subscriber of the typed event runs.
        /// </summary>
        public MapEntityManager(MapEntityManagerState state, MapInstance map)
        {
            this.state = state;
            this.map = map;

            onObjectAdded += (x) =>
            {
                if (onEntityAdded != null)
                    onEntityAdded(x);
            };
            onObjectRemoved += (x) =>
            {
                if (onEntityRemoved != null)
                    onEntityRemoved(x);
            };
        }

        public event Action<MapEntity> onEntityAdded;
        public event Action<MapEntity> onEntityRemoved;

        public event Action<TEntity> onObjectAdded;
        public event Action<TEntity> onObjectRemoved;

        /// <summary>
        /// Failed ids are collected and removed after the loop because removing from a dictionary
        /// while enumerating it throws. Example: if states 1, 2 and 3 exist and 2 fails to build,
        /// both objects and objectStates end up holding 1 and 3.
        /// </summary>
        public void CacheObjects()
        {
            var idsToRemove = new List<uint>();
            foreach (var pair in state.objectStates)
            {
                var obj = CacheObj(pair.Value);
                if (obj == null)
                    idsToRemove.Add(pair.Key);
            }

            foreach (var id in idsToRemove)
                state.objectStates.Remove(id);
        }

        public void InitAfterCaching()
        {
            foreach (var obj in objects.Values)
                obj.InitAfterCaching();
        }

        public TEntity AddObject(GameEntityState objState)
        {
            state.objectStates[objState.id] = objState;
            return CacheObj(objState);
        }

        /// <summary>
        /// The state goes first so the entity is no longer persisted. Then cache indexes and remove
        /// handlers run, and only after that is the entity told it was destroyed.
        /// </summary>
        public void RemoveObject(TEntity obj)
        {
            state.objectStates.Remove(obj.EntityId);
            UncacheObj(obj);
            obj.ObjectDestroyed();
        }

        public IEnumerable<TEntity> GetObjectsOfType(TypeBase type)
        {
            return objects.Values.Where(x => x.TypeBase == type);
        }

        public TEntity GetObjectById(uint id)
        {
            return (objects.ContainsKey(id)) ? objects[id] : default(TEntity);
        }

        public T GetComponentFromRef<T>(MapObjectComponentRefState reference) where T : class
        {
            GameEntity obj = GetObjectById(reference.objectId);
            if (obj == null)
                return null;
            return obj.GetComponentById<T>(reference.componentId);
        }

        public void RegisterComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc = null)
        {
            componentHandlerManager.RegisterComponentHandler<T>(addFunc, removeFunc);
        }
        public void RegisterTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
        {
            componentHandlerManager.RegisterTypeComponentHandler<T>(addFunc, removeFunc);
        }
        public void RemoveComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc)
        {
            componentHandlerManager.RemoveComponentHandler<T>(addFunc, removeFunc);
        }
        public void RemoveTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc)
        {
            componentHandlerManager.RemoveTypeComponentHandler<T>(addFunc, removeFunc);
        }

        /// <summary>
        /// Called lazily on the first cache or uncache, so subclass registrations exist before the
        /// first handlers fire. Overrides must call this base so the flag gets set and registration
        /// happens only once.
        /// </summary>
        protected virtual void InitializeSelfHandlers()
        {
            initializedSelfHandlers = true;
        }

        /// <summary>
        /// Returns null without touching objects when creation fails. Entities cached while
        /// map.IsFinishedCaching is false are left for the separate InitAfterCaching pass; entities
        /// added after that are initialized right away.
        /// </summary>
        protected virtual TEntity CacheObj(GameEntityState objState)
        {
            TEntity obj = CreateNewEntity(objState);

            if (obj == null)
                return default(TEntity);

            objects[objState.id] = obj;

            CacheObjInternal(obj);
            if (onObjectAdded != null)
                onObjectAdded(obj);

            if (!initializedSelfHandlers)
                InitializeSelfHandlers();
            componentHandlerManager.CallEntityAddHandlers(obj);

            if (map.IsFinishedCaching)
                obj.InitAfterCaching();
            
            return obj;
        }

        protected virtual void CacheObjInternal(TEntity obj)
        {
        }

        protected void UncacheObj(TEntity obj)
        {
            objects.Remove(obj.EntityId);

            UncacheObjInternal(obj);

            if (onObjectRemoved != null)
                onObjectRemoved(obj);

            if (!initializedSelfHandlers)
                InitializeSelfHandlers();
            componentHandlerManager.CallEntityRemoveHandlers(obj);
        }

        protected virtual void UncacheObjInternal(TEntity obj)
        {
        }
    }

}
