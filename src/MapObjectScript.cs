/*
 * Drives the display side of a map object: a floating warnings marker and the building animator's
 * active state. Register caches the map's warning manager and disabled-objects system, shows the
 * marker and the disabled look if they already apply, then subscribes. Unregister removes those
 * subscriptions before the base class runs. The handlers receive events for every object and act
 * only when the object is this script's entity.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapObjectScript : MapEntityScript
	{
		protected DisabledObjectsSystem disabledSystem;
		protected MapObjectWarningManager warningManager;
		protected MapObjectWarningAreaScript warningObj;
		public Animator buildingAnimator;

		/// <summary>
		/// Remembered so a marker created later picks up the last visibility that was set.
		/// </summary>
		bool showWarnings = true;

		public void SetWarningsVisible(bool visible)
		{
			showWarnings = visible;
			if (warningObj != null)
			{
				warningObj.gameObject.SetActive(visible);
			}
		}

		protected override void Unregister()
		{
			if (warningManager != null)
			{
				warningManager.onWarningAdded -= WarningAdded;
				warningManager.onWarningRemoved -= WarningRemoved;
			}
			if (disabledSystem != null)
			{
				disabledSystem.onObjectDisabled -= ObjectDisabled;
				disabledSystem.onObjectEnabled -= ObjectEnabled;
			}

			base.Unregister();
		}

		protected override void Register()
		{
			MapObject mapObj = (MapObject)entity;

			disabledSystem = mapObj.MapInstance.DisableSystem;
			warningManager = mapObj.MapInstance.WarningManager;
			
			// Falls back to the first Animator in the children when none is assigned.
			if (buildingAnimator == null)
			{
				buildingAnimator = gameObject.GetComponentInChildren<Animator>();
			}


			IEnumerable<MapObjectWarningData> warnings = warningManager.GetObjectWarnings(mapObj);
			if (warnings != null && !warnings.IsEmpty())
			{
				ShowWarnings(mapObj);
			}

			warningManager.onWarningAdded += WarningAdded;
			warningManager.onWarningRemoved += WarningRemoved;


			if (disabledSystem != null)
			{
				if (!disabledSystem.IsObjectEnabled(mapObj))
				{
					DoDisable();
				}
				disabledSystem.onObjectDisabled += ObjectDisabled;
				disabledSystem.onObjectEnabled += ObjectEnabled;
			}

			

			base.Register();
		}

		protected void WarningAdded(MapObject obj, MapObjectWarningData warning)
		{
			// One marker shows the whole warning container, so a further warning needs no new
			// marker.
			if (obj != entity || warningObj != null)
			{
				return;
			}

			ShowWarnings(obj);
		}

		protected void WarningRemoved(MapObject obj, MapObjectWarningData warning)
		{
			if (obj != entity || warningObj == null)
			{
				return;
			}

			// The marker is destroyed and rebuilt only while warnings remain, so it reflects the
			// current set.
			HideWarnings(obj);

			IEnumerable<MapObjectWarningData> warnings = warningManager.GetObjectWarnings(obj);
			if (warnings == null || warnings.IsEmpty())
			{
				return;
			}

			ShowWarnings(obj);
		}

		protected void ShowWarnings(MapObject obj)
		{
			IContainer<IIconTextSlabData> warningsContainer = warningManager.GetObjectWarnings(obj);

			//show warning prefab
			MapObjectWarningAreaScript res = ResourceLoader<MapObjectWarningAreaScript>.GetResource("Prefabs/Markers", "MapObjWarningsPrefab");
			warningObj = Instantiate(res);
			warningObj.transform.localScale = res.transform.localScale;
			warningObj.transform.SetParent(transform);
			// Raised above the shared marker offset by the object type's height.
			warningObj.transform.localPosition = NumericConstants.TempDisableMarkerPosition + Vector3.up * obj.Type.Height;
			warningObj.Initialzie(warningsContainer, obj);
			// Applies the stored visibility to the new marker.
			SetWarningsVisible(showWarnings);
		}

		protected void HideWarnings(MapObject obj)
		{
			Destroy(warningObj.gameObject);
			warningObj = null;
		}

		protected void ObjectDisabled(MapObject obj)
		{
			if (obj == entity)
			{
				DoDisable();
			}
		}

		protected void ObjectEnabled(MapObject obj)
		{
			if (obj == entity)
			{
				DoEnable();
			}
		}

		protected void DoDisable()
		{
			if (buildingAnimator != null)
			{
				// BuildingActive false plays the disabled state; without an animator there is no
				// visual change.
				buildingAnimator.SetBool("BuildingActive", false);
			}
		}

		protected void DoEnable()
		{
			if (buildingAnimator != null)
			{
				buildingAnimator.SetBool("BuildingActive", true);
			}
		}
	}
}
