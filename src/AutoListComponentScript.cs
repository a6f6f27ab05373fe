/*
 * Keeps a UI list of slab components in step with a collection of items. Initialize stores the
 * collection, subscribes to its add and remove events when it is an IContainer<T>, and starts a
 * per-frame update coroutine when it is an IRequiresUpdate. ResetDisplay destroys the existing
 * children of the items layout, optionally sorts the collection by the configured keys, and
 * creates one slab per item at its sorted sibling index. After that, ItemAdded and ItemRemoved
 * insert or destroy single slabs without a rebuild. Subclasses supply the prefab and may override
 * the virtual hooks that decide each item's visibility, enabled state, actions and properties.
 */
using Infrastructure;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace RalsaNo
{

    /// <summary>
    /// Note: any two items of the same type displayed on the same AutoListComponentScript must never
    /// be equal to each other (according to direct reference), as referencing them may sometimes
    /// be done merely via key.
    /// </summary>

    public abstract class AutoListComponentScript<T, P> : MonoBehaviour
        where T : IIdentifiable
        where P : MonoBehaviour, ISlab<T>
    {

        /// <summary>
        /// Replaces the whole sort list. ResetDisplay and ItemAdded apply the first function with
        /// OrderBy and each later one with ThenBy as a tie-breaker.
        /// </summary>
        public List<Func<T, double>> Sorts { set { sorts = value; } }
        /// <summary>
        /// Replaces any earlier sort list with a list holding only this key.
        /// </summary>
        public Func<T, double> Sort { set { sorts = new List<Func<T, double>>(1); sorts.Add(value); } }
        /// <summary>
        /// Counts the slabs created, not the items in the container. Reading it before the first
        /// ResetDisplay fails because slabs is still null.
        /// </summary>
        public int Count { get { return slabs.Count; } }
        public IEnumerable<P> AllSlabs { get { return slabs.Values; } }
        public IEnumerable<T> AllItems { get { return slabs.Keys; } }



        /// <summary>
        /// Parent transform under which slabs are created. If it is left unassigned, Awake falls
        /// back to the first LayoutGroup found in the children.
        /// </summary>
        [SerializeField] protected MonoBehaviour items;

        protected IEnumerable<T> container = null;
        /// <summary>
        /// Stays null until ResetDisplay runs, so AddSlab and ItemRemoved do nothing before the
        /// first full display.
        /// </summary>
        protected Dictionary<T, P> slabs = null; // Dictionary is for mapping T -> P to simplify tracking modifications.
        private List<Func<T, double>> sorts;

        protected abstract P GetPrefabForItem(T item);

        protected virtual void Awake()
        {
            if (items == null)
            {
                items = this.GetComponentInChildren<LayoutGroup>();
            }
            if (items == null)
            {
                Debug.LogError("Couldn't find LayoutGroup in " + gameObject.name);
            }
        }

        protected void OnDestroy()
        {
            RemoveListeners();
        }


        /// <summary>
        /// Unity stops a behaviour's coroutines when its GameObject is deactivated, so the update
        /// loop is started again each time the object is enabled.
        /// </summary>
        protected void OnEnable()
        {
            if (container is IRequiresUpdate cont)
                StartCoroutine(UpdateContainerCoroutine(cont));
        }

        /// <summary>
        /// Does not build any slabs; call ResetDisplay afterwards to show the new container.
        /// </summary>
        public virtual void Initialize(IEnumerable<T> container)
        {
            // Detaches from the previous container first, so that its events stop adding or
            // removing slabs in this list.
            RemoveListeners();

            this.container = container;
            if (container is IContainer<T> mutableContainer)
            {
                mutableContainer.onItemAdded += ItemAdded;
                mutableContainer.onItemRemoved += ItemRemoved;
            }

            // While the object is inactive, no coroutine starts here; OnEnable starts it later.
            // StopAllCoroutines also ends any coroutines a subclass started on this behaviour.
            if (gameObject.activeInHierarchy)
            {
                if (container is IRequiresUpdate upd)
                {
                    StopAllCoroutines();
                    StartCoroutine(UpdateContainerCoroutine(upd));
                }
                else StopAllCoroutines();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if the item has no slab, and fails if ResetDisplay has not
        /// run yet.
        /// </summary>
        public P GetSlab(T item)
        {
            return slabs[item];
        }

        /// <summary>
        /// Unlike AllSlabs, this returns null instead of throwing before the first ResetDisplay.
        /// </summary>
        public IEnumerable<P> GetAllSlabs()
        {
            if (slabs == null)
                return null;

            return slabs.Values;
        }


        public virtual void ResetDisplay()
        {
            if (container == null)
            {
                Debug.LogError("Container is null");
                return;
            }
            // Destroys the children of items, where the slabs are created.
            items.transform.DestroyChildren();

            slabs = new Dictionary<T, P>();

            //If needed, do sorting first
            IEnumerable<T> sortedContainer = container;
            // An empty sort list leaves result null, and the container's own order is kept.
            // Example with keys [a, b] and items (a,b) = (3,0), (1,5), (1,2): the order becomes
            // (1,2), (1,5), (3,0).
            if (sorts != null)
            {
                IOrderedEnumerable<T> result = null;
                for (int i = 0; i < sorts.Count; i++)
                    if (result == null)
                        result = sortedContainer.OrderBy(sorts[i]);
                    else
                        result = result.ThenBy(sorts[i]);
                if (result != null)
                    sortedContainer = result;
            }

            //Determine initial order, create the slabs
            int index = 0;
            // The running index becomes the sibling index, so the hierarchy order matches the
            // sorted order. Hidden items still take up an index.
            foreach (T item in sortedContainer)
            {
                //Add the item, indexed by ID, and also set its index.
                AddSlab(item, index);
                index++;
            }
        }

        /// <summary>
        /// Re-evaluates ShouldShow and ShouldEnable for an existing slab, then asks the slab to
        /// redraw. Throws if the item has no slab.
        /// </summary>
        public void RefreshSlab(T item)
        {
            slabs[item].gameObject.SetActive(ShouldShow(item));
            slabs[item].Enabled = ShouldEnable(item);
            slabs[item].Refresh();
        }

        #region Subscribe/Unsubscribe from Container Methods

        /// <summary>
        /// Returns silently before the first ResetDisplay. SlabInitialized runs before Enabled and
        /// SetActive are applied, so the hook sees the slab before its final state is set.
        /// </summary>
        protected virtual void AddSlab(T item, int index)
        {
            if (slabs == null)
                return;
            slabs[item] = CreateSlab(item, index);
            SlabInitialized(slabs[item], item, index);
            slabs[item].Enabled = ShouldEnable(item);
            slabs[item].gameObject.SetActive(ShouldShow(item));

        }

        //Override this method in child class if the slab actions depend on the item
        protected virtual UnityAction GetOnClick(T item)
        {
            return null;
        }

        //Override this method in child class if the slab actions depend on the item
        protected virtual UnityAction GetOnHover(T item)
        {
            return null;
        }

        //Override this method in child class if the slab actions depend on the item
        protected virtual UnityAction GetOnUnhover(T item)
        {
            return null;
        }

        //Override this method in child class if the slab actions depend on the item
        protected virtual string GetClickSound(T item)
        {
            return "click";
        }

        /// <summary>
        /// The click sound is wrapped in a lambda, so GetClickSound is evaluated each time the
        /// sound is requested, not when the slab is created.
        /// </summary>
        protected virtual UnityActions GetActions(T item)
        {
            return new UnityActions()
            {
                onClick = GetOnClick(item),
                onHover = GetOnHover(item),
                onUnhover = GetOnUnhover(item),
                getClickSound = () => GetClickSound(item)
            };
        }

        /// <summary>
        /// GetPrefabForItem is called twice: once to instantiate and once for the name. The name
        /// joins the prefab name and the item Key, for example "Slab (abc)".
        /// </summary>
        protected P CreateSlab(T item, int index)
        {
            //create new slab
            P slabObj = Utils.InstantiateChild(GetPrefabForItem(item), items.transform);
            slabObj.transform.SetSiblingIndex(index);
            slabObj.name = string.Format("{0} ({1})", GetPrefabForItem(item).name, item.Key);
            slabObj.Initialize(item, GetActions(item), GetProperties(item));

            return slabObj;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect in C#, so repeated calls leave no
        /// subscriptions behind.
        /// </summary>
        protected void RemoveListeners()
        {
            if (container != null)
                if (container is IContainer<T> mutableContainer)
                {
                    mutableContainer.onItemAdded -= ItemAdded;
                    mutableContainer.onItemRemoved -= ItemRemoved;
                }
        }

        protected virtual bool ShouldShow(T item)
        {
            return true;
        }

        protected virtual bool ShouldEnable(T item)
        {
            return true;
        }

        /// <summary>
        /// Defaults for reordering. Subclasses can turn it on and receive the new index through
        /// ItemReordered.
        /// </summary>
        protected virtual bool AreChildrenReorderable()
        {
            return false;
        }

        protected virtual void ItemReordered(T item, int newIndex)
        {

        }

        protected virtual void SlabInitialized(P slab, T item, int index)
        {

        }

        protected virtual object[] GetProperties(T item)
        {
            return new object[0];
        }

        #endregion

        #region ItemListeners

        /// <summary>
        /// Sorts the whole container again to find where the new item falls, so its index matches
        /// what ResetDisplay would produce. Example: if the sorted order is [A, new, B], the slab
        /// becomes the second sibling. If the container does not yet hold the item, no slab is
        /// made.
        /// </summary>
        protected virtual void ItemAdded(string id, T item)
        {
            IEnumerable<T> sortedContainer = container;
            if (sorts != null && sorts.Count > 0)
            {
                if (sorts != null)
                {
                    IOrderedEnumerable<T> result = null;
                    for (int i = 0; i < sorts.Count; i++)
                        if (result == null)
                            result = sortedContainer.OrderBy(sorts[i]);
                        else
                            result = result.ThenBy(sorts[i]);
                    if (result != null)
                        sortedContainer = result;
                }
            }
            var index = 0;
            foreach (T it in sortedContainer)
            {
                if (EqualityComparer<T>.Default.Equals(it, item)) // Prefer Default to == as protection against custom == overrides not handling null properly
                {
                    AddSlab(item, index);
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Ignores items that have no slab, such as before ResetDisplay or on a second removal.
        /// </summary>
        protected virtual void ItemRemoved(string id, T item)
        {
            if (slabs == null)
                return;

            if (!slabs.ContainsKey(item))
                return;

            Destroy(slabs[item].gameObject);
            slabs.Remove(item);
        }


        /// <summary>
        /// Calls DoUpdate once per frame with no end condition. It stops only through
        /// StopAllCoroutines or when the object is disabled or destroyed.
        /// </summary>
        protected virtual IEnumerator UpdateContainerCoroutine(IRequiresUpdate cont)
        {
            while (true)
            {
                cont.DoUpdate();
                yield return null;
            }
        }

        #endregion
    }
}
