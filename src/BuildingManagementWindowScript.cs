/*
 * Shows the buildings on a map grouped by type, so the player can inspect each building's
 * production and upkeep. Initialize collects every production and upkeep component into a
 * per-object record and a per-type set, then lists the qualifying types alphabetically. Clicking a
 * type rebuilds one slab per map object of that type. Assignment changes and disable or enable
 * events refresh the existing slabs one frame later while the window is open. The handlers are
 * removed again on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class BuildingManagementWindowScript : WindowPanelBaseScript
    {
        /// <summary>
        /// Holds the components of one map object. Either field stays null when the object lacks
        /// that component.
        /// </summary>
        public class ProdAndUpkeep
        {
            public MapObjectComponentProduction prod;
            public MapObjectComponentUpkeep upkeep;
        }

        [SerializeField]
        protected IconTextAutoListScript buildingTypeList;
        [SerializeField]
        protected GameObject selectedObj;
        [SerializeField]
        protected UnityEngine.UI.LayoutGroup buildingSlabs;
        [SerializeField]
        protected TabsManagerScript tabsManager;

        /// <summary>
        /// Every object in objectsByType also has an entry here, because both are filled in the
        /// same loops. CreateSlab depends on that when it uses the indexer.
        /// </summary>
        protected Dictionary<MapObject, ProdAndUpkeep> objComponents = new Dictionary<MapObject, ProdAndUpkeep>();
        protected Dictionary<MapObjectType, HashSet<MapObject>> objectsByType = new Dictionary<MapObjectType, HashSet<MapObject>>();


        [SerializeField]
        protected BuildingManagementSlabScript slabPrefab;

        protected MapObjectType selected;
        protected Dictionary<MapObject, BuildingManagementSlabScript> slabs = new Dictionary<MapObject, BuildingManagementSlabScript>();
        protected MapInstance map;

        private void OnDestroy()
        {
            Unregister();
        }

        public void Initialize(MapInstance map)
        {
            this.Initialize(TextUtils.GetText("windows.building-management.title"));
            this.map = map;

            this.objComponents.Clear();
            this.objectsByType.Clear();

            // Three tabs: index 1 is this window, and tabs 0 and 2 open the city info and council
            // windows instead.
            TabsManagerScript.TabData[] tabsData = new TabsManagerScript.TabData[3];
            tabsData[0] = new TabsManagerScript.TabData
            {
                title = TextUtils.GetText("windows.city-info.title"),
                onSelect = () => SystemsManager.Instance.PanelManager.OpenCityInfoWindow(true)
            };
            tabsData[1] = new TabsManagerScript.TabData
            {
                title = TextUtils.GetText("windows.building-management.title"),
            };
            tabsData[2] = new TabsManagerScript.TabData
            {
                title = TextUtils.GetText("windows.council-window.title"),
                onSelect = () => SystemsManager.Instance.PanelManager.OpenCouncilWindow(true, false)
            };
            tabsManager.Initialize(tabsData, 1);
            tabsManager.markSelectedWhenClickingTab = false;


            // The two loops fill the record in two passes. An object with both components ends up
            // with a single record that holds both references, and its type set contains it once.
            foreach (var prodComp in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentProduction>())
            {
                var slabData = objComponents.GetOrAddNew(prodComp.MapObject);
                slabData.prod = prodComp;

                var set = objectsByType.GetOrAddNew(prodComp.MapObject.Type);
                set.Add(prodComp.MapObject);
            }

            foreach (var upkeepComp in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentUpkeep>())
            {
                var slabData = objComponents.GetOrAddNew(upkeepComp.MapObject);
                slabData.upkeep = upkeepComp;

                var set = objectsByType.GetOrAddNew(upkeepComp.MapObject.Type);
                set.Add(upkeepComp.MapObject);
            }

            // Only types that have a construction and are not hidden from building management are
            // listed, sorted by name. Each list item's key is the type's Key, which
            // SelectBuildingType uses to look the type up.
            this.buildingTypeList.Initialize(objectsByType.Keys.Where(x => x.GetConstruction() != null && !x.HideFromBuildingManagement).OrderBy(x => x.Name).Select(x => new IconTextSlabData(x.GetSmallIcon(), x.Key, x.Name)));

            this.buildingTypeList.getActions = (x) => new UnityActions { onClick = () => SelectBuildingType(x) };
            this.buildingTypeList.getDisableAllHovers = (x) => true;

            // events
            Unregister();
            PubsubManager.Instance.onAssignedChanged += this.OnAssignedChanged;
            map.DisableSystem.onObjectDisabled += this.OnObjectDisabledOrEnabled;
            map.DisableSystem.onObjectEnabled += this.OnObjectDisabledOrEnabled;
        }

        private void Unregister()
        {
            // Uses the instance accessor that does not create the manager, so teardown does not
            // bring it back into existence.
            if (PubsubManager.InstanceWithoutCreate != null)
                PubsubManager.InstanceWithoutCreate.onAssignedChanged -= this.OnAssignedChanged;

            if (map?.DisableSystem != null)
            {
                map.DisableSystem.onObjectDisabled -= this.OnObjectDisabledOrEnabled;
                map.DisableSystem.onObjectEnabled -= this.OnObjectDisabledOrEnabled;
            }
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();
            this.buildingTypeList.ResetDisplay();
            PopulateSelected();
        }

        protected void PopulateSelected()
        {
            this.selectedObj.SetActive(this.selected != null);
            // The slab lookup is emptied on every populate, so the event handlers only react to
            // objects shown for the current type.
            this.slabs.Clear();

            if (this.selected != null)
            {
                this.buildingSlabs.transform.DestroyChildren();

                // The empty-set default means a type with no recorded objects just yields no
                // slabs.
                foreach (var obj in this.objectsByType.GetOrDefault(this.selected, new HashSet<MapObject>()))
                {
                    CreateSlab(obj);
                }
            }
        }

        protected void CreateSlab(MapObject obj)
        {
            BuildingManagementSlabScript slab = Utils.InstantiateChild(slabPrefab, buildingSlabs.transform);
            slab.Initialize(obj, this.objComponents[obj]);
            this.slabs[obj] = slab;
        }

        protected void SelectBuildingType(IIconTextSlabData selectedSlab)
        {
            MapObjectType type = TypesManager.GetByKeyWithNull<MapObjectType>(selectedSlab.Key);

            // Same single pass as the other list windows: it finds the slab to highlight and the
            // previously highlighted one, then swaps their selected state.
            IconTextSlabBase slabToUnselect = null, slabToSelect = null;
            foreach (IIconTextSlabData slabData in this.buildingTypeList.AllItems)
            {
                if (slabData.Key == type.Key)
                    slabToSelect = this.buildingTypeList.GetSlab(slabData);
                else if (this.selected != null && slabData.Key == this.selected.Key)
                    slabToUnselect = this.buildingTypeList.GetSlab(slabData);
            }

            this.selected = type;
            (slabToUnselect as SelectableIconTextSlabScript)?.SetSelected(false);
            (slabToSelect as SelectableIconTextSlabScript)?.SetSelected(true);

            this.PopulateSelected();
        }

        protected void RefreshSelected()
        {
            foreach (var kvp in this.slabs)
            {
                kvp.Value.Refresh();
            }
        }

        protected void OnAssignedChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            // Only objects that currently have a slab trigger anything. The refresh waits one
            // frame, and it refreshes every visible slab, not just the one that changed.
            if (this.IsOpen && this.slabs.ContainsKey(obj))
                Utils.RunNextFrame(this.RefreshSelected);
        }

        protected void OnObjectDisabledOrEnabled(MapObject obj)
        {
            if (this.IsOpen && this.slabs.ContainsKey(obj))
                Utils.RunNextFrame(this.RefreshSelected);
        }
    }
}
