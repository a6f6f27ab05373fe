/*
 * Shows an encyclopedia window with tabs for construction, resources, production and crafting
 * entries. A first tab gathers the entries the player has not opened yet. Each tab action builds
 * slabs under optionsList and records them in slabs. Selecting a slab shows its details through
 * infoDisplayBuilder and marks the entry seen in two places: the runtime type-keyed sets and the
 * serializable, name-keyed SeenState. A text filter hides slabs whose names lack any of the typed
 * words. Completed research rebuilds the current list, because unlocks change which entries pass
 * ShouldShow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Infrastructure;
using UnityEngine.Events;

namespace RalsaNo
{
    public class GamepediaWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected TabsManagerScript tabs;
        [SerializeField] protected Transform optionsList;
        [SerializeField] protected GameObject infoObj;
        [SerializeField] protected DisplayBuilderScript infoDisplayBuilder;
        [SerializeField] protected GamepediaSlabScript slabPrefab;
        [SerializeField] protected IconTextSlabScript categorySlabPrefab;
        [SerializeField] protected TMP_InputField filterInput;
        [SerializeField] protected Button filterCancel;

        protected IGamepediaEntry selectedOption = null;
        protected System.Action selectedTabAction = null;
        /// <summary>
        /// When true, the next ShowElements starts a fresh slabs dictionary. The unseen tab clears
        /// it once so that its four categories accumulate in one dictionary.
        /// </summary>
        protected bool resetSlabs = true;
        protected SeenState state;
        protected Dictionary<IGamepediaEntry, GamepediaSlabScript> slabs;
        protected Dictionary<Type, HashSet<int>> seenPerType;
        /// <summary>
        /// The text last applied by ApplyFilter, which returns early when the input still equals
        /// it. ShowElements sets it to null to force the filter to be applied again.
        /// </summary>
        private string lastFilter = "~~~~~~~";

        protected override void OnEnable()
        {
            base.OnEnable();
            PubsubManager.Instance.onResearchComplete += ResearchComplete;
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            // Unsubscribes only when a pubsub instance exists.
            if (PubsubManager.InstanceWithoutCreate != null)
            {
                PubsubManager.InstanceWithoutCreate.onResearchComplete -= ResearchComplete;
            }
        }

        public void Initialize(SeenState state)
        {
            base.Initialize(TextUtils.GetText("windows.gamepedia.title"));
            this.state = state;

            // Builds the runtime lookup from the stored type names. MarkSeen keeps this lookup and
            // state in step afterwards.
            seenPerType = state.seenPerType.ToDictionary(x => Type.GetType(x.Key), x => x.Value);

            // The tab array order sets the tab indices, so the 0 below selects the unseen tab.
            // Each onSelect goes through ActivateTabAction.
            tabs.Initialize(new TabsManagerScript.TabData[]
            {
                new TabsManagerScript.TabData()
                {
                    title = TextUtils.GetText("windows.gamepedia.unseen-tab"),
                    onSelect = () =>
                    {
                        this.ActivateTabAction(ShowUnseenEntries);
                    },
                },
                new TabsManagerScript.TabData()
                {
                    title = TextUtils.GetText("windows.gamepedia.construction-tab"),
                    onSelect = () =>
                    {
                        this.ActivateTabAction(ShowAvailableConstruction);
                    },
                },
                new TabsManagerScript.TabData()
                {
                    title = TextUtils.GetText("windows.gamepedia.resources-tab"),
                    onSelect = () =>
                    {
                        this.ActivateTabAction(ShowAvailableResources);
                    },
                },
                new TabsManagerScript.TabData()
                {
                    title = TextUtils.GetText("windows.gamepedia.production-tab"),
                    onSelect = () =>
                    {
                        this.ActivateTabAction(ShowAvailableProduction);
                    },
                },
                new TabsManagerScript.TabData()
                {
                    title = TextUtils.GetText("windows.gamepedia.crafting-tab"),
                    onSelect = () =>
                    {
                        this.ActivateTabAction(ShowAvailableCrafting);
                    },
                },

            }, 0);

            filterCancel.SetOnClick(ClearFilter);
            filterInput.SetOnValueChanged(FilterChanged);

            // Builds the first list directly, matching the tab selected above.
            ActivateTabAction(ShowUnseenEntries);
        }

        /// <summary>
        /// Hides the list while the old slabs are destroyed and the tab action builds new ones,
        /// then shows it again. With no tab action, the list stays hidden and the selection is
        /// cleared.
        /// </summary>
        protected void RefreshOptions()
        {
            optionsList.gameObject.SetActive(false);
            optionsList.DestroyChildren();

            if (selectedTabAction == null)
            {
                selectedOption = null;
                RefreshSelected();
                return;
            }

            selectedTabAction();

            optionsList.gameObject.SetActive(true);
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            RefreshOptions();
            RefreshSelected();
        }

        protected UnityActions GetItemActions(IGamepediaEntry option)
        {
            return new UnityActions
            {
                onClick = () =>
                {
                    this.SelectEntry(option);
                },
            };
        }

        /// <summary>
        /// A selection survives only if its entry still has a slab in the current list. This drops
        /// it after a tab switch, or when the entry no longer passes the tab's checks. Slabs hidden
        /// by the filter stay in slabs, so their selection is kept.
        /// </summary>
        protected void RefreshSelected()
        {
            //not available?
            if(selectedOption != null)
            {
                if (slabs == null || !slabs.ContainsKey(selectedOption))
                {
                    selectedOption = null;
                }

            }

            infoObj.SetActive(selectedOption != null);
            if (selectedOption != null)
            {
                selectedOption.DoDisplay(infoDisplayBuilder);
                // Resets the info panel's local position to zero each time an entry is displayed.
                infoObj.transform.localPosition = Vector3.zero;

                if (slabs != null)
                {
                    slabs[selectedOption].SetSelected(true);
                }
            }
        }

        /// <summary>
        /// The old slab is unhighlighted before selectedOption changes, because ClearSelected finds
        /// that slab through the current selection.
        /// </summary>
        protected void SelectEntry(IGamepediaEntry option)
        {
            ClearSelected();
            selectedOption = option;
            RefreshSelected();
            MarkSeen(option);
        }

        protected void ClearSelected()
        {
            if (selectedOption != null && slabs != null && slabs.ContainsKey(selectedOption))
            {
                slabs[selectedOption].SetSelected(false);
            }
        }

        /// <summary>
        /// The selection is cleared before RefreshDisplay, so RefreshSelected shows nothing until
        /// the user picks an entry in the new list. The filter text is emptied afterwards.
        /// </summary>
        protected void ActivateTabAction(System.Action action)
        {
            selectedTabAction = action;
            selectedOption = null;
            RefreshDisplay();

            ClearFilter();
        }

        protected void ShowAvailableConstruction()
        {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<ConstructionType>()
                .Where(x => ShouldShow(x)).OrderBy(x => x.Name));
        }

        /// <summary>
        /// Lists only upgrades with at least one containing building whose construction is absent
        /// or unlocked.
        /// </summary>
        protected void ShowAvailableUpgrades()
        {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<BuildingUpgradeType>()
                .Where(x => !x.ContainingBuildings.Where(y => y.GetConstruction() == null || y.GetConstruction().IsUnlocked).IsEmpty() && ShouldShow(x)).OrderBy(x => x.Name));

        }

        protected void ShowAvailableResources()
        {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<ItemType>()
                .Where(x => ShouldShow(x) && ShouldShowItem(x)).OrderBy(x => x.Name));
        }

        protected void ShowAvailableProduction()
        {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<ProductionType>()
                .Where(x => ShouldShow(x)).OrderBy(x => x.Name));
        }

        protected void ShowAvailableCrafting()
        {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<CraftingType>()
                .Where(x => ShouldShow(x)).OrderBy(x => x.Name));
        }

        /// <summary>
        /// ResetSlabs runs here once and leaves resetSlabs false. The four ShowElements calls
        /// therefore add to one dictionary, each after a category header. Header slabs are never
        /// put in slabs, so the filter never hides them.
        /// </summary>
        protected void ShowUnseenEntries()
        {
            resetSlabs = true;

            ResetSlabs();

            var entries = GetUnseenEntries(TypesManager.Instance.GetAllEntities<ConstructionType>());
            if (!entries.IsEmpty())
            {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.construction-tab"));
                ShowElements(entries);
            }

            // Items also need ShouldShowItem, as in the resources tab. The other categories are
            // checked only by ShouldShow inside GetUnseenEntries.
            entries = GetUnseenEntries(TypesManager.Instance.GetAllEntities<ItemType>().Where(x => ShouldShow(x) && ShouldShowItem(x)));
            if (!entries.IsEmpty())
            {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.resources-tab"));
                ShowElements(entries);
            }

            entries = GetUnseenEntries(TypesManager.Instance.GetAllEntities<ProductionType>());
            if (!entries.IsEmpty())
            {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.production-tab"));
                ShowElements(entries);
            }

            entries = GetUnseenEntries(TypesManager.Instance.GetAllEntities<CraftingType>());
            if (!entries.IsEmpty())
            {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.crafting-tab"));
                ShowElements(entries);
            }
        }

        protected void AddCategorySlab(string name)
        {
            var slab = optionsList.InstantiateChild(categorySlabPrefab);
            var data = new IconTextSlabData(null, name, name);
            slab.Initialize(data, null);
        }

        /// <summary>
        /// Collects the entries that are unseen and shown, then returns them sorted by name.
        /// </summary>
        protected IEnumerable<IGamepediaEntry> GetUnseenEntries(IEnumerable<IGamepediaEntry> entries)
        {
            List<IGamepediaEntry> res = new List<IGamepediaEntry>();
            foreach (var item in entries)
            {
                if (!IsSeen(item) && ShouldShow(item))
                {
                    res.Add(item);
                }
            }

            return res.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Excludes entries that are locked and entries flagged as not shown.
        /// </summary>
        protected bool ShouldShow(IGamepediaEntry element)
        {
            if (element is UnlockRequiringType unlock && !unlock.IsUnlocked)
            {
                return false;
            }

            if (!element.ShowInGamepedia)
            {
                return false;
            }

            return true;
        }

        protected void ResetSlabs()
        {
            slabs = new Dictionary<IGamepediaEntry, GamepediaSlabScript>();
            resetSlabs = false;
        }

        /// <summary>
        /// Slabs are keyed by entry, so a repeated entry keeps only its latest slab in the
        /// dictionary. Every slab for an unseen entry gets the unseen mark.
        /// </summary>
        protected void ShowElements(IEnumerable<IGamepediaEntry> entries)
        {
            if (resetSlabs)
            {
                ResetSlabs();
            }

            foreach (var option in entries)
            {
                var slab = optionsList.InstantiateChild(slabPrefab);
                slab.Initialize(option, GetItemActions(option), null);
                slabs[option] = slab;
                if (!IsSeen(option))
                {
                    slab.SetUnseen(true);
                }
            }

            // The filter is re-applied after slabs are built, so the new slabs are filtered too.
            lastFilter = null;
            ApplyFilter();
        }

        /// <summary>
        /// Entries that do not use the new-entry flag always count as seen, so they never get the
        /// unseen mark and never appear in the unseen tab. A type with no set yet counts as unseen.
        /// </summary>
        protected bool IsSeen(IGamepediaEntry entry)
        {
            if (entry.ShowAsNewInGamepedia)
            {
                return seenPerType.GetOrDefault(entry.GetType())?.Contains(entry.Id) ?? false;
            }
            return true;
        }

        /// <summary>
        /// The runtime set is keyed by Type and the saved one by the type's FullName. The slab's
        /// unseen mark is cleared if the entry is in the current list.
        /// </summary>
        protected void MarkSeen(IGamepediaEntry entry)
        {
            seenPerType.GetOrAddNew(entry.GetType()).Add(entry.Id);
            state.seenPerType.GetOrAddNew(entry.GetType().FullName).Add(entry.Id);

            slabs.GetOrDefault(entry)?.SetUnseen(false);
        }

        [Serializable]
        public class SeenState
        {
            public Dictionary<string, HashSet<int>> seenPerType = new Dictionary<string, HashSet<int>>();
        }

        /// <summary>
        /// Rebuilds only the option list. The selected entry's details are not redrawn here.
        /// </summary>
        private void ResearchComplete(ResearchType r)
        {
            RefreshOptions();
        }

        /// <summary>
        /// Shows an item only if some unlocked production lists it among its produced items, or
        /// some unlocked crafting makes it. Every production and crafting type is scanned on each
        /// call.
        /// </summary>
        private bool ShouldShowItem(ItemType item)
        {
            //is produced?

            foreach (var production in TypesManager.Instance.GetAllEntities<ProductionType>())
            {
                if (production.IsUnlocked && production.ProducedItems.values.ContainsKey(item))
                {
                    return true;
                }
            }

            foreach (var crafting in TypesManager.Instance.GetAllEntities<CraftingType>())
            {
                if (crafting.IsUnlocked && crafting.CraftedItem.ItemType == item)
                {
                    return true;
                }
            }

            return false;
        }

        protected void ClearFilter()
        {
            filterInput.text = "";
            ApplyFilter();
        }

        /// <summary>
        /// Shows every slab when the filter is empty; otherwise shows only matching slabs. The
        /// cancel button is visible only while the filter holds text.
        /// </summary>
        protected void ApplyFilter()
        {
            //no change? ignore
            if(filterInput.text == lastFilter)
            {
                return;
            }

            var filter = lastFilter = filterInput.text;

            if(slabs != null)
            {
                foreach (var item in slabs)
                {
                    if(string.IsNullOrEmpty(filter) || IsFilterMatch(filter, item.Key))
                    {
                        item.Value.Show();
                    }
                    else
                    {
                        item.Value.Hide();
                    }
                }
            }

            filterCancel.gameObject.SetActive(!string.IsNullOrEmpty(filter));
        }

        /// <summary>
        /// Every space-separated word must appear in the name, ignoring case. "iron pl" matches
        /// "Iron Plate", but "iron gear" does not. A double space yields an empty word, which
        /// IndexOf finds at 0, so it matches any name.
        /// </summary>
        private bool IsFilterMatch(string filter, IGamepediaEntry entry)
        {
            var filters = filter.Split(' ');
            var name = entry.Name;

            foreach (var item in filters)
            {
                if(name.IndexOf(item, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        private void FilterChanged(string val)
        {
            ApplyFilter();
        }
    }
}
