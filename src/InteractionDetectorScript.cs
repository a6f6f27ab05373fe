/*
 * Tracks interactable map entities whose colliders are inside this object's trigger or collision
 * volume. On enter, it resolves each clickable script on the collider to its map entity and looks
 * for an interactable component, first on the entity type's components and then on the entity
 * itself. Each match is stored both in a flat set and under its collider. On exit, or when the
 * collider's object is disabled (reported through an added notifier component), it removes that
 * collider's entries and destroys the notifier.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class InteractableEntry
    {
        public MapEntity mapEntity;
        public IInteractableComponent interactableComponent;
    }

    public class InteractionDetectorScript : MonoBehaviour
    {
        /// <summary>
        /// Entries are stored per collider so an exit removes exactly what that collider's enter
        /// added.
        /// </summary>
        protected Dictionary<Collider, HashSet<InteractableEntry>> colliderToInteractable;
        protected HashSet<InteractableEntry> interactables;
        private readonly Dictionary<Collider, NotifyMeWhenDisabledScript> notifiers = new Dictionary<Collider, NotifyMeWhenDisabledScript>();

        private void Awake()
        {
            colliderToInteractable = new Dictionary<Collider, HashSet<InteractableEntry>>();
            interactables = new HashSet<InteractableEntry>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Collisions are routed through the trigger handlers, so both kinds of contact are
            // tracked the same way.
            OnTriggerEnter(collision.collider);
        }

        private void OnCollisionExit(Collision collision)
        {
            OnTriggerExit(collision.collider);
        }

        private void OnTriggerEnter(Collider other)
        {
            bool any = false;
            IClickableMapScript[] scripts = other.GetComponents<IClickableMapScript>();
            foreach (var script in scripts) {
                MapEntity entity = script.MapEntity.ThisMapEntity;
                // find interactable components
                IInteractableComponent found = null;
                if (entity is TypedMapEntity typedMapEntity) {
                    // A component on the entity type takes precedence over one on the entity.
                    found = typedMapEntity.TypeBase.TypeComponents.GetComponentOfType<IInteractableComponent>();
                 }
                 if (found == null) {
                     found = entity.GetComponentOfType<IInteractableComponent>();
                 }
                 if (found != null) {
                     // A fresh entry is created on every enter, and InteractableEntry has no
                     // equality override, so the sets compare entries by reference.
                     InteractableEntry entry = new InteractableEntry() {interactableComponent = found, mapEntity = entity};
                     interactables.Add(entry);
                     colliderToInteractable.GetOrAddNew(other).Add(entry);
                     any = true;
                 }
            }
            // A notifier is added only when something interactable was found, and only once per
            // collider; disabling that object then runs the exit handling.
            if (any && !notifiers.ContainsKey(other)) {
                var restore = other.gameObject.AddComponent<NotifyMeWhenDisabledScript>();
                restore.onDisabled += () => OnTriggerExit(other);
                notifiers[other] = restore;
            }
        }
        private void OnTriggerExit(Collider other)
        {
            if (colliderToInteractable.ContainsKey(other)) {
                foreach (var entity in colliderToInteractable[other]) {
                    interactables.Remove(entity);
                }
                colliderToInteractable.Remove(other);
                if (notifiers.TryGetValue(other, out var notifier)) {
                    notifiers.Remove(other);
                    Destroy(notifier);
                }
            }
        }

        public IEnumerable<InteractableEntry> GetInteractables() {
            // Returns the live set rather than a snapshot, so later enters and exits change what
            // callers see.
            return interactables;
        }
    }
}
