/*
 * Keeps strategic-mode info slabs over map objects that have an upgradable type component. Objects
 * are tracked through the objects manager's add and remove handlers. While the mode is on, each
 * object gets a slab, created or refreshed under a shared StrategicModeUi parent, and the object's
 * own warnings are hidden while its slab shows. SetLayer switches the layer of all slabs, and
 * "layer-cancel" turns the mode off. FadeOut and Restore dim all slabs and then return them to
 * normal. An endless coroutine rechecks the affordability of every slab, spread across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ManagementModeDisplayManager
	{
		public bool IsOn
		{
			get { return isOn; }
		}
		/// <summary>
		/// displays keeps slabs even after RemoveDisplayAll, which only deactivates them, so
		/// turning the mode back on refreshes slabs instead of creating new ones; objects holds
		/// every tracked object even while the mode is off.
		/// </summary>
		protected Dictionary<MapObject, StrategicModeSlabScript> displays = new Dictionary<MapObject, StrategicModeSlabScript>();
		protected HashSet<MapObject> objects = new HashSet<MapObject>();
		protected MapInstance map;
		protected MapScript mapScript;
		protected bool isOn;
		protected bool isFaded;
		protected Transform strategicModeParent;
		protected string activeLayer;

		public ManagementModeDisplayManager(MapInstance map, MapScript mapScript)
		{
			this.map = map;
			this.mapScript = mapScript;
			strategicModeParent = new GameObject("StrategicModeUi").transform;

			map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentUpgradable>(ObjAdded, ObjRemoved);
			// Objects that already exist are passed through ObjAdded, so they are tracked the same
			// way as ones added later.
			foreach (var item in map.ObjectsManager.GetAllTypeComponentsOfType<MapObjTypeComponentUpgradable>())
			{
				ObjAdded(item.Key, item.Value);
			}
			PubsubManager.Instance.onBuildingUpgradeChanged += UpgradeChanged;

			CoroutineRunner.Instance.StartCoroutine(DoUpgradeButtonAvailable());
		}

		public void RemoveDisplayAll()
		{
			if (!isOn)
			{
				return;
			}

			foreach (var item in displays)
			{
				HideDisplay(item.Key, item.Value);
			}

			isOn = false;
		}

		public void CreateDisplayAll()
		{
			if (isOn)
			{
				return;
			}
			// The cancel layer keeps the mode off even when a show is requested.
			if (activeLayer == "layer-cancel")
			{
				return;
			}
			isOn = true;
			foreach (var item in objects)
			{
				CreateObjDisplayIfNeeded(item);
			}
		}

		public void SetLayer(string name)
		{
			if (activeLayer == name)
			{
				return;
			}
			activeLayer = name;
			if (name == "layer-cancel")
			{
				RemoveDisplayAll();
			}
			else
			{
				CreateDisplayAll();
				// After a layer change, a slab stays visible only if it has content for the new
				// layer.
				foreach (StrategicModeSlabScript display in displays.Values)
				{
					display.SetLayer(name);
					display.gameObject.SetActive(display.DoesHaveDisplay);
				}
			}
		}

		public void FadeOut()
		{
			if (isFaded)
			{
				return;
			}
			foreach (var item in displays)
			{
				SetEntryDisabled(item.Value);
			}
			isFaded = true;
		}

		public void Restore()
		{
			if (!isFaded)
			{
				return;
			}
			foreach (var item in displays)
			{
				GameObject slabObj = item.Value.gameObject;
				slabObj.SetAlpha(1f, slabObj.SetCanvasInteractive(true, null));
			}
			isFaded = false;
		}

		private IEnumerator DoUpgradeButtonAvailable()
		{
			while (true)
			{
				int x = 0;
				// Work is spread over about 15 frames per pass. For 100 slabs, ceil(6.67) gives 7
				// per frame. With no slabs the loop body never runs. ToArray takes a snapshot, so
				// slabs added or removed during the yields don't break the enumeration.
				int batchSize = Mathf.CeilToInt(displays.Count / 15f);
				foreach (var item in displays.Values.ToArray())
				{
					item.UpdateAffordability();
					if (++x >= batchSize)
					{
						x = 0;
						yield return null;
					}
				}
				yield return null;
			}
		}

		private void HideDisplay(MapObject obj, StrategicModeSlabScript display)
		{
			display.gameObject.SetActive(false);
			IMapEntityScript entityScript = mapScript.EntityScriptManager.GetMapEntityScript(obj);
			// This shows the object's warnings again, which CreateOrRefreshObjDisplay hid while
			// the slab was showing.
			if (entityScript != null && entityScript is MapObjectScript mapObjScript)
			{
				mapObjScript.SetWarningsVisible(true);
			}
		}

		protected void SetEntryDisabled(StrategicModeSlabScript display)
		{
			// Sets the slab to half alpha and makes it non-interactive. FadeOut uses this, and so
			// do slabs created while faded.
			display.gameObject.SetAlpha(0.5f, display.gameObject.SetCanvasInteractive(false, null));
		}

		protected void ObjAdded(MapObject obj, MapObjTypeComponentUpgradable comp)
		{
			objects.Add(obj);
			CreateObjDisplayIfNeeded(obj);
		}

		protected void ObjRemoved(MapObject obj, MapObjTypeComponentUpgradable comp)
		{
			// The slab is destroyed here, unlike in RemoveDisplayAll, where it is only hidden.
			objects.Remove(obj);
			if (displays.ContainsKey(obj))
			{
				UnityEngine.Object.Destroy(displays[obj].gameObject);
				displays.Remove(obj);
			}
		}

		protected StrategicModeSlabScript CreateObjDisplayIfNeeded(MapObject obj)
		{
			// While the mode is off, objects are only recorded; CreateDisplayAll builds their
			// slabs later.
			if (isOn)     // display this object?
			{
				StrategicModeSlabScript newDisplay = CreateOrRefreshObjDisplay(obj);

				if (newDisplay != null)
				{
					displays[obj] = newDisplay;
					if (isFaded) // Faded is for when we are showing an installation inside another, 
					{            // this will make sure displays are updated to reflect this.
						SetEntryDisabled(newDisplay);
					}
				}
				return newDisplay;
			}
			return null;
		}

		protected StrategicModeSlabScript CreateOrRefreshObjDisplay(MapObject obj)
		{
			StrategicModeSlabScript display;
			IMapEntityScript entityScript = mapScript.EntityScriptManager.GetMapEntityScript(obj);

			// An object that has no entity script gets no slab, and it is tried again on a later
			// CreateDisplayAll.
			if (entityScript == null)
			{
				return null;
			}

			if (displays.ContainsKey(obj))
			{
				display = displays[obj];
				if (display.DoesHaveDisplay)
				{
					display.gameObject.SetActive(true);
					display.Refresh();
				}
			}
			else
			{
				display = Utils.InstantiateChild<StrategicModeSlabScript>(
					ResourceLoader<StrategicModeSlabScript>.GetResource(
						"Prefabs/Markers", "MapObjStrategicViewInfoPrefab"),
					strategicModeParent);

				// A new slab starts on the current active layer.
				display.Initialize(obj, activeLayer);
			}

			if (entityScript is MapObjectScript && display.DoesHaveDisplay)
			{
				((MapObjectScript)entityScript).SetWarningsVisible(false);
			}

			// The slab is placed at the object's center, at the floor height of the center's grid
			// cell, and this is recomputed on every refresh.
			display.transform.position = obj.CenterPosition.ToVector3(map.FloorHeightManager.GetHeight(obj.CenterPosition.ToGridPosition()));

			if (!display.DoesHaveDisplay)
			{
				display.gameObject.SetActive(false);
			}

			return display;
		}

		protected void UpgradeChanged(MapObject obj, BuildingUpgradeType upgrade, bool added)
		{
			// Only slabs that already exist are refreshed; an object without a slab picks up its
			// upgrades when the slab is created.
			if (displays.ContainsKey(obj))
			{
				StrategicModeSlabScript display = displays[obj];
				if (display != null && display.gameObject != null)
				{
					display.Refresh();
				}
			}
		}
	}
}
