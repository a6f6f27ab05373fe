/*
 * Shows one clickable slab per module slot of a building and keeps each slab in sync with the
 * modules it owns. Create returns null for buildings with no slots. Otherwise Initialize fixes the
 * slot count, clears the parent, builds parallel lists of slab data and slab scripts, and fills
 * them. Update calls RefreshButtons every frame, which re-reads the owned modules from the current
 * map's BuildingModulesManager. Clicking a slot passes its index back to that manager to open
 * module selection.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Widget to show the modules a building has.
    /// </summary>
    public class UiWidgetBuildingModulesScript : UiWidgetBase
    {
        [SerializeField] private IconTextSlabScript equippedPrefab;
        [SerializeField] private Transform equippedParent;

        protected MapObjTypeComponentHasModules component;
        protected MapObject obj;
        /// <summary>
        /// Parallel to slabScripts: index i in both lists is slot i.
        /// </summary>
        private List<IconTextSlabData> slabDatas;
        private List<IconTextSlabScript> slabScripts;
        protected Sprite emptySlotSprite;
        private int slotCount;

        /// <summary>
        /// Creates the object without adding it to any canvas (adding to canvas is done in the display builder)
        /// </summary>
        public static UiWidgetBuildingModulesScript Create(MapObjTypeComponentHasModules component, MapObject obj)
        {
            if (component.GetSlotCount(obj) == 0)
                return null;

            var prefab = ResourceLoader<UiWidgetBuildingModulesScript>.GetResource(
                "Prefabs/UiWidgets", "SelectedWidgetBuildinModulesPrefab");
            var result = Instantiate(prefab);
            result.Initialize(component, obj);

            return result;
        }

        private void Update()
        {
            RefreshButtons();
        }

        public void Initialize(MapObjTypeComponentHasModules component, MapObject obj)
        {
            Unregister();
            
            this.component = component;
            this.obj = obj;
            // Read once here; a change in slot count is not picked up until Initialize runs again.
            slotCount = component.GetSlotCount(obj);
            emptySlotSprite = Utils.GetSprite("Sprites/Ui", "transparent");

            // Create child UI
            equippedParent.transform.DestroyChildren();
            slabDatas = new List<IconTextSlabData>();
            slabScripts = new List<IconTextSlabScript>();
            for (int i = 0; i < slotCount; i++)
                CreateButton(i);

            RefreshButtons();
            Register();
        }

        protected void RefreshButtons()
        {
            var ownedModules = MapInstance.CurrentMap.BuildingModulesManager.GetOwnedModules(obj).ToArray();
            for (int i = 0; i < slabDatas.Count; i++)
            {
                // Slot i shows the i-th owned module. When there are fewer modules it shows the
                // transparent sprite with empty details. For example, 3 slots with 1 owned module
                // fill slot 0 and leave slots 1 and 2 empty.
                var module = ownedModules.Length > i ? ownedModules[i].ItemType : null;
                var slabData = slabDatas[i];
                var slabScript = slabScripts[i];
                
                slabData.SetIcon(module?.Icon ?? emptySlotSprite);
                slabData.SetText(module?.Name);
                slabData.SetHover(module?.Hover);
                slabData.SetLevelIcon(module?.LevelIcon);
                slabScript.Refresh();
            }
        }

        protected void CreateButton(int slotIndex)
        {
            // The slot number is only the initial text; RefreshButtons overwrites it right after
            // the slabs are created.
            var slabData = new IconTextSlabData(null, slotIndex.ToString(), null, null);

            slabDatas.Add(slabData);

            var instance = Utils.InstantiateChild(equippedPrefab, equippedParent);
            slabScripts.Add(instance);

            instance.Initialize(slabData, UnityActions.CreateLeftClick(() => SlotSelected(slotIndex)));
        }

        protected void SlotSelected(int slot)
        {
            var ownedModules = MapInstance.CurrentMap.BuildingModulesManager.GetOwnedModules(obj).ToArray();
            // The last argument tells the manager whether the clicked slot already holds a module.
            MapInstance.CurrentMap.BuildingModulesManager.LaunchModuleSelect(obj, slot, ownedModules.Count() > slot);
        }
    }
}
