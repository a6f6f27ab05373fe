/*
 * Editable list of selected items and optional extras, ending with an add entry. RefreshList
 * rebuilds the shown container from the active extras, the selected items and that add entry.
 * Clicking a normal entry reports a removal, while clicking the add entry opens a picker of
 * possible extras and items in which each pick reports an addition. Callers pass the selection and
 * callbacks to Initialize and may then set extras, hover text, window placement and a close
 * handler. Changes reach the caller only through the callbacks, and the list reads them back from
 * selectedItems.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class WidgetItemAddRemove : MonoBehaviour
    {
        [SerializeField]
        protected IconTextAutoListScript itemsList = null;
        /// <summary>
        /// When false, the picker stays open and each picked entry is removed from it, so the same
        /// entry cannot be picked twice in that window.
        /// </summary>
        public bool closeAfterSelectingAnItem = true;

        /// <summary>
        /// The caller's enumerable is kept and enumerated again on every RefreshList, so changes
        /// the caller makes to the underlying collection show on the next refresh.
        /// </summary>
        protected IEnumerable<ItemType> selectedItems;
        protected Func<IEnumerable<ItemType>> getPossibleItems;
        protected Func<IEnumerable<IIconTextSlabData>> getPossibleExtras;
        protected Func<IEnumerable<IIconTextSlabData>> getActiveExtras;
        protected Action<ItemType, bool> itemAddedOrRemoved;
        protected Action<string, bool> extraAddedOrRemoved;
        protected Action onAddWindowClosed;

        protected MyContainer<IIconTextSlabData> selectedContainer;

        protected string addHover;
        /// <summary>
        /// Chooses which panel-manager call opens the picker: the on-top variant when true, the
        /// regular mini window otherwise.
        /// </summary>
        protected bool itemListOnTop;

        public void Initialize(
            IEnumerable<ItemType> selectedItems,
            Func<IEnumerable<ItemType>> getPossibleItems,
            Action<ItemType, bool> itemAddedOrRemoved)
        {
            this.selectedItems = selectedItems;
            this.getPossibleItems = getPossibleItems;
            this.itemAddedOrRemoved = itemAddedOrRemoved;

            // The hover is reset to the default on every Initialize, so SetAddButtonHover has to
            // be called afterwards. Because the add entry is already built, the new hover appears
            // only after the next RefreshList.
            addHover = TextUtils.GetText("general.add-item");

            RefreshList();
        }

        public void SetAddButtonHover(string hover)
        {
            addHover = hover;
        }

        public void SetAddItemWindowOnTop(bool val)
        {
            itemListOnTop = val;
        }

        public void SetOnAddWindowClosed(Action act)
        {
            onAddWindowClosed = act;
        }

        public void SetActiveExtras(Func<IEnumerable<IIconTextSlabData>> getActiveExtras)
        {
            this.getActiveExtras = getActiveExtras;
            RefreshList();
        }

        public void RemoveExtra(IIconTextSlabData extra)
        {
            // Removes the extra only from the container currently shown; the next RefreshList
            // rebuilds it from the callbacks and may bring the extra back.
            selectedContainer.Remove(extra);
        }

        public void SetPossibleExtras(
            Func<IEnumerable<IIconTextSlabData>> getPossibleExtras,
            Action<string, bool> extraAddedOrRemoved)
        {
            this.getPossibleExtras = getPossibleExtras;
            this.extraAddedOrRemoved = extraAddedOrRemoved;
            RefreshList();
        }

        protected void RefreshList()
        {
            // A new container is built each time instead of updating the old one, and the list is
            // reinitialised with it below.
            selectedContainer = new MyContainer<IIconTextSlabData>();

            if (getActiveExtras != null)
            {
                foreach (var s in getActiveExtras())
                {
                    selectedContainer.Add(s);
                }
            }
            foreach (var s in selectedItems)
            {
                selectedContainer.Add(GameUtils.CreateIconTextSlabDataFromItem(s));
            }
            // The "~add~" key marks the add entry and is the key ItemClicked tests for, so no item
            // or extra can use that key.
            selectedContainer.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Items", "add-item"), "~add~", "", addHover));

            itemsList.Initialize(selectedContainer);
            // Every entry click, the add entry included, goes to ItemClicked with that entry's
            // key.
            itemsList.getActions = (x) => new UnityActions() { onClick = () => ItemClicked(x.Key) };
            itemsList.ResetDisplay();
        }

        protected void ItemClicked(string key)
        {
            if (key == "~add~")
            {
                // The picker lists extras first, then items.
                var container = new MyContainer<IIconTextSlabData>();
                if (getPossibleExtras != null)
                {
                    foreach (var p in getPossibleExtras())
                    {
                        container.Add(p);
                    }
                }
                // Maps each item type to the exact icon object added to the picker, so that icon
                // can be removed when the picker stays open after a pick.
                var itemToIcon = new Dictionary<ItemType, IIconTextSlabData>();
                foreach (var itemType in getPossibleItems())
                {
                    var icon = GameUtils.CreateIconTextSlabDataFromItem(itemType);
                    itemToIcon[itemType] = icon;
                    container.Add(icon);
                }
                var element = new ItemListWindowScript.ItemsElement() { contents = container };
                // w is assigned from the open call and read inside the click closures, which can
                // only run once the window exists and w is set.
                ItemListWindowScript w = null;
                if (itemListOnTop)
                {
                    w = PanelManagerScript.OpenItemListMiniWindowOnTop(TextUtils.GetText("general.selectitem"), Utils.MakeArray(element), (x) => new UnityActions() { onClick = () => {
                        // A key that resolves to an item type goes to the item callback; any other
                        // key is treated as an extra.
                        if (TypesManager.Instance.HasEntity<ItemType>(x.Key))
                        {
                            var t = TypesManager.GetByKeyWithNull<ItemType>(x.Key);
                            itemAddedOrRemoved?.Invoke(t, true);
                            if (closeAfterSelectingAnItem)
                            {
                                w.Close();
                            }
                            else
                            {
                                container.Remove(itemToIcon[t]);
                            }
                        } else
                        {
                            extraAddedOrRemoved?.Invoke(x.Key, true);
                            if (closeAfterSelectingAnItem)
                            {
                                w.Close();
                            }
                            else
                            {
                                container.Remove(x);
                            }

                        }
                        // The main list is rebuilt after each pick, whether or not the picker
                        // closed, so it reflects the caller's updated selection.
                        RefreshList();
                    }});
                } else
                {
                    w = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow(TextUtils.GetText("general.selectitem"), Utils.MakeArray(element), (x) => new UnityActions() { onClick = () => {
                        if (TypesManager.Instance.HasEntity<ItemType>(x.Key))
                        {
                            var t = TypesManager.GetByKeyWithNull<ItemType>(x.Key);
                            itemAddedOrRemoved?.Invoke(t, true);
                            if (closeAfterSelectingAnItem)
                            {
                                w.Close();
                            }
                            else
                            {
                                container.Remove(itemToIcon[t]);
                            }
                        } else
                        {
                            extraAddedOrRemoved?.Invoke(x.Key, true);
                            if (closeAfterSelectingAnItem)
                            {
                                w.Close();
                            }
                            else
                            {
                                container.Remove(x);
                            }

                        }
                        RefreshList();
                    }});
                }
                // The close handler is attached after the window opens and only if one was set,
                // for either placement.
                if (onAddWindowClosed != null)
                {
                    w.AddSingleOnclose(onAddWindowClosed);
                }
                return;
            }
            else
            {
                // Clicking a shown entry removes it: the item or extra callback is called with
                // false, and the list is then rebuilt from the caller's state.
                if (TypesManager.Instance.HasEntity<ItemType>(key))
                {
                    var t = TypesManager.GetByKeyWithNull<ItemType>(key);
                    itemAddedOrRemoved?.Invoke(t, false);
                }
                else
                {
                    extraAddedOrRemoved?.Invoke(key, false);
                }
            }
            RefreshList();
        }
    }
}
