/*
 * Auto-list whose per-item behaviour comes from assignable delegates instead of subclass
 * overrides. Each hook checks its delegate and falls back to the base default when it is null. The
 * prefab delegate has no fallback in this class, so getPrefabForItem must be set unless a subclass
 * overrides GetPrefabForItem. OverrideHovers pushes a hover override onto every existing slab that
 * derives from SlabBaseScript<T>.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DelegateAutoListScript<T, P> : AutoListComponentScript<T, P>
        where T : IIdentifiable
        where P : MonoBehaviour, ISlab<T>
    {
        /// <summary>
        /// Delegates are read whenever a slab is created. Assigning them after ResetDisplay affects
        /// only slabs made later, and show and enable also apply through RefreshSlab.
        /// </summary>
        public Func<T, UnityActions> getActions = null;
        public Func<T, bool> shouldEnable = null;
        public Func<T, bool> shouldShow = null;
        public Action<P, T, int> slabInitialized = null;
        public Action<T, int> itemReordered = null;
        public Func<T, object[]> getProperties = null;
        public Func<T, P> getPrefabForItem = null;
        public Func<T, bool> getDisableAllHovers = null;

        [HideInInspector] public bool isReorderable = false;

        protected override P GetPrefabForItem(T item)
        {
            // Fails if getPrefabForItem is null.
            return getPrefabForItem(item);
        }

        /// <summary>
        /// Overrides all hover info onto the slabs, use null to remove. Used sparingly for auxiliary widgets that spawnad from clicking on a source widget.
        /// </summary>
        public void OverrideHovers(Func<T, Func<System.Collections.Generic.IEnumerable<DisplayBuilderWidgetData>>> getOverride)
        {
            // Acts only on slabs that already exist, so call it after ResetDisplay. Passing null
            // for getOverride gives every slab a null override through ?.Invoke.
            foreach (var kvp in slabs)
            {
                var item = kvp.Key;
                var slab = kvp.Value;
                
                SlabBaseScript<T> ovrideSlab = slab as SlabBaseScript<T>;
                
                // Slabs that do not derive from SlabBaseScript<T> are skipped.
                if (ovrideSlab == null) continue;
                
                ovrideSlab.SetHoverOverride(getOverride?.Invoke(item));
            }
        }


        protected override UnityActions GetActions(T item)
        {
            if (getActions == null)
                return base.GetActions(item);
            return getActions(item);
        }

        protected override bool ShouldShow(T item)
        {
            if (shouldShow == null)
                return base.ShouldShow(item);
            return shouldShow(item);
        }

        protected override bool ShouldEnable(T item)
        {
            if (shouldEnable == null)
                return base.ShouldEnable(item);
            return shouldEnable(item);
        }

        protected override bool AreChildrenReorderable()
        {
            return isReorderable;
        }

        protected override void ItemReordered(T item, int newIndex)
        {
            if (itemReordered == null)
                base.ItemReordered(item, newIndex);
            else
                itemReordered(item, newIndex);
        }

        protected override object[] GetProperties(T item)
        {
            if (getProperties == null)
                return base.GetProperties(item);
            return getProperties(item);
        }

        protected override void SlabInitialized(P slab, T item, int index)
        {
            // Applied before slabInitialized, so that callback sees the final value. It runs for
            // every slab whether or not slabInitialized is set.
            if (getDisableAllHovers != null)
                slab.DisableAllTooltips = getDisableAllHovers(item);
            
            if (slabInitialized == null)
                base.SlabInitialized(slab, item, index);
            else
                slabInitialized(slab, item, index);
        }




    }
}
