/*
 * Base for strategic-view slab layers: it stores the parent slab, lets subclasses report whether
 * they have anything to show, and requires a Refresh.
 */
using UnityEngine;

namespace RalsaNo
{
    public abstract class StrategicLayerSlabBase : MonoBehaviour
    {
        public bool DoesHaveDisplay { get; protected set; }

        protected StrategicModeSlabScript slabParent;

        public virtual void Initialize(StrategicModeSlabScript slabParent)
        {
            this.slabParent = slabParent;
        }

        public abstract void Refresh();

        public virtual void SetActive(bool active)
        {
            // Skips the call when the object is already in the requested state.
            if (gameObject.activeSelf == active)
            {
                return;
            }

            gameObject.SetActive(active);
        }
    }
}
