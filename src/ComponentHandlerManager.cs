/*
 * Dispatches component add and remove callbacks, which are registered per component type, to the
 * entities it is given. Handlers are stored per type and wrapped so that they take the base
 * component type. Dispatch calls every handler whose registered type matches the component,
 * including base types and interfaces. Instance components are replayed when an entity is added
 * and are then followed through its change events. Type components, which are shared through the
 * entity's type, are replayed only by CallEntityAddHandlers and CallEntityRemoveHandlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo {
    public class ComponentHandlerManager<TEntity> where TEntity : GameEntity, IHasType {
        public delegate void InstanceHandler(GameComponent c);
        public delegate void TypeHandler(TEntity ent, GameComponent c);

        /// <summary>
        /// Handler wrappers for one component type, keyed by the caller's own delegate so that the
        /// same delegate can later remove its wrapper.
        /// </summary>
        public class TypeSubs {
            public Dictionary<object, InstanceHandler> origToAddSub = new Dictionary<object, InstanceHandler>();
            public Dictionary<object, InstanceHandler> origToRemoveSub = new Dictionary<object, InstanceHandler>();

            public Dictionary<object, TypeHandler> origToTypeAdd = new Dictionary<object, TypeHandler>();
            public Dictionary<object, TypeHandler> origToTypeRemove = new Dictionary<object, TypeHandler>();

            public void RegisterHandler<T>(Action<T> addFunc, Action<T> removeFunc) {
                // Registering a delegate that is already present keeps the existing wrapper, so
                // the handler is never called twice per event.
                if (addFunc != null && !this.origToAddSub.ContainsKey(addFunc)) {
                    // The cast through object lets a generic T be cast from GameComponent; it
                    // cannot fail, because dispatch only calls a wrapper after IsInstanceOfType
                    // has matched T.
                    this.origToAddSub[addFunc] = x => addFunc((T)(object)x);
                }
                if (removeFunc != null && !this.origToRemoveSub.ContainsKey(removeFunc)) {
                    this.origToRemoveSub[removeFunc] = x => removeFunc((T)(object)x);
                }
            }

            public void RemoveHandler<T>(Action<T> addFunc, Action<T> removeFunc) {
                if (addFunc != null) {
                    // Removal matches by delegate equality, so the same method on the same target
                    // must be passed in.
                    this.origToAddSub.Remove(addFunc);
                }
                if (removeFunc != null) {
                    this.origToRemoveSub.Remove(removeFunc);
                }
            }

            /// <summary>
            /// Type handlers also receive the entity, since type components are shared by every
            /// entity of a type.
            /// </summary>
            public void RegisterTypeHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc) {
                if (addFunc != null && !this.origToTypeAdd.ContainsKey(addFunc)) {
                    this.origToTypeAdd[addFunc] = (o, x) => addFunc(o, (T)(object)x);
                }
                if (removeFunc != null && !this.origToTypeRemove.ContainsKey(removeFunc)) {
                    this.origToTypeRemove[removeFunc] = (o, x) => removeFunc(o, (T)(object)x);
                }
            }

            public void RemoveTypeHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc) {
                if (addFunc != null) {
                    this.origToTypeAdd.Remove(addFunc);
                }
                if (removeFunc != null) {
                    this.origToTypeRemove.Remove(removeFunc);
                }
            }
        }

        /// <summary>
        /// One entry per component type that any handler has been registered for or removed from.
        /// </summary>
        protected Dictionary<Type, TypeSubs> subsPerType = new Dictionary<Type, TypeSubs>();
        
        public void RegisterComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc) {
            GetTypeSubs<T>().RegisterHandler(addFunc, removeFunc);
        }

        public void RegisterTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc) {
            GetTypeSubs<T>().RegisterTypeHandler(addFunc, removeFunc);
        }
        
        public void RemoveComponentHandler<T>(Action<T> addFunc, Action<T> removeFunc) {
            GetTypeSubs<T>().RemoveHandler(addFunc, removeFunc);
        }

        public void RemoveTypeComponentHandler<T>(Action<TEntity, T> addFunc, Action<TEntity, T> removeFunc) {
            GetTypeSubs<T>().RemoveTypeHandler(addFunc, removeFunc);
        }

        /// <summary>
        /// Subscribes to later changes, then replays add handlers for existing instance components,
        /// then type components. Calling it twice for one entity subscribes twice and doubles every
        /// later callback.
        /// </summary>
        public TEntity CallEntityAddHandlers(TEntity obj) {
            obj.onChildComponentAdded += this.CallComponentAddHandlers;
            obj.onChildComponentRemoved += this.CallComponentRemoveHandlers;
            // Snapshot, because handlers may add or remove components; those are heard through
            // the subscription above.
            foreach (var comp in obj.GetComponents().ToArray()) {
                this.CallComponentAddHandlers(comp);
            }
            foreach (TypeComponent comp in obj.TypeBase.TypeComponents.GetComponents().ToArray()) {
                this.CallComponentTypeAddHandlers(obj, comp);
            }
            
            return obj;
        }

        /// <summary>
        /// Runs the remove handlers for current components before unsubscribing, so handlers see
        /// the same set that CallEntityAddHandlers replayed.
        /// </summary>
        public void CallEntityRemoveHandlers(TEntity obj) {
            foreach (var comp in obj.GetComponents().ToArray()) {
                this.CallComponentRemoveHandlers(comp);
            }
            foreach (TypeComponent comp in obj.TypeBase.TypeComponents.GetComponents().ToArray()) {
                this.CallComponentTypeRemoveHandlers(obj, comp);
            }
            obj.onChildComponentAdded -= this.CallComponentAddHandlers;
            obj.onChildComponentRemoved -= this.CallComponentRemoveHandlers;
        }

        /// <summary>
        /// Creates an empty entry on first use, including on a removal call for a type that was
        /// never registered.
        /// </summary>
        protected TypeSubs GetTypeSubs<T>() {
            var myType = typeof(T);
            if (!this.subsPerType.ContainsKey(myType)) {
                this.subsPerType[myType] = new TypeSubs();
            }
            return this.subsPerType[myType];
        }

        /// <summary>
        /// A component matching several registered types, for example a base class and its
        /// subclass, triggers the handlers of each one; the order follows Dictionary enumeration. A
        /// handler must not register a handler for a new type or change the entry being called,
        /// because that would modify a dictionary that is being enumerated.
        /// </summary>
        protected void CallComponentAddHandlers(GameComponent comp) {
            foreach (var pair in this.subsPerType) {
                if (pair.Key.IsInstanceOfType(comp)) {
                    foreach (var handlerPair in pair.Value.origToAddSub.Values) {
                        handlerPair(comp);
                    }
                }
            }
        }
        
        /// <summary>
        /// TypeComponent is passed as the component, so type handlers match only types that a
        /// TypeComponent can be an instance of.
        /// </summary>
        protected void CallComponentTypeAddHandlers(TEntity obj, TypeComponent comp) {
            foreach (var pair in this.subsPerType) {
                if (pair.Key.IsInstanceOfType(comp)) {
                    foreach (var handlerPair in pair.Value.origToTypeAdd.Values) {
                        handlerPair(obj, comp);
                    }
                }
            }
        }
        
        protected void CallComponentRemoveHandlers(GameComponent comp) {
            foreach (var pair in this.subsPerType) {
                if (pair.Key.IsInstanceOfType(comp)) {
                    foreach (var handlerPair in pair.Value.origToRemoveSub.Values) {
                        handlerPair(comp);
                    }
                }
            }
        }
        
        protected void CallComponentTypeRemoveHandlers(TEntity obj, TypeComponent comp) {
            foreach (var pair in this.subsPerType) {
                if (pair.Key.IsInstanceOfType(comp)) {
                    foreach (var handlerPair in pair.Value.origToTypeRemove.Values) {
                        handlerPair(obj, comp);
                    }
                }
            }
        }
    }
}
