/*
 * Keeps one marker prefab displayed for each input/output slot of the map's transport system.
 * Initialize stores its dependencies, subscribes to the slot cached and removed events, then
 * displays every slot already in AllSlots. The displayedObjects dictionary maps each slot to its
 * display so removal can find it again. OnDestroy unsubscribes through map, so Initialize must
 * have run first; Create builds the GameObject and initializes it in one call.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace RalsaNo
{
	public class InputOutputDisplayManager : MonoBehaviour
	{
		private MapInstance map;
		private FloorHeightManager heightManager;

		private PrefabDisplayManager prefabDisplayer;

		private Dictionary<InputOutputSlot, IPrefabDisplayInstance> displayedObjects = new Dictionary<InputOutputSlot, IPrefabDisplayInstance>();

		private string inputMarkerPrefab;
		private string outputMarkerPrefab;

		private void OnDestroy()
		{
			map.TransportSystem.InputOutputManager.onSlotCached -= SlotAdded;
			map.TransportSystem.InputOutputManager.onSlotRemoved -= SlotRemoved;
		}

		public static InputOutputDisplayManager Create(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplayer)
		{
			var mgr = new GameObject("InputOutputDisplayManager").AddComponent<InputOutputDisplayManager>();
			mgr.transform.SetParent(parent);
			mgr.Initialize(map, map.FloorHeightManager, prefabDisplayer);
			return mgr;
		}

		public void Initialize(MapInstance map, FloorHeightManager heightManager, PrefabDisplayManager prefabDisplayer)
		{
			this.map = map;
			this.heightManager = heightManager;
			this.prefabDisplayer = prefabDisplayer;
			inputMarkerPrefab = "Markers/InputSlotPrefab";
			outputMarkerPrefab = "Markers/OutputSlotPrefab";

			map.TransportSystem.InputOutputManager.onSlotCached += SlotAdded;
			map.TransportSystem.InputOutputManager.onSlotRemoved += SlotRemoved;

			foreach(var slot in map.TransportSystem.InputOutputManager.AllSlots)
			{
				SlotAdded(slot);
			}
		}

		public void AnchorToCity(Transform cityParent)
		{
			var exteriorMarkers = new GameObject("Flying InOut Markers").transform;
			exteriorMarkers.SetParent(cityParent, true);
			// Only markers whose slot object centre lies on a city tile move under the new parent.
			// Passing worldPositionStays true keeps their world placement.
			foreach (var kvp in displayedObjects)
			{
				if (map.CityAreaManager.IsCityTile(kvp.Key.MapObject.CenterPosition.ToGridPosition()))
				{
					prefabDisplayer.GetDisplayObj(kvp.Value).transform.SetParent(exteriorMarkers, true);
				}
			}
		}

		/// <summary>
		/// Removes the old display before adding a new one. SlotAdded alone would replace the
		/// dictionary entry and leave the old display registered with prefabDisplayer.
		/// </summary>
		public void ReDisplay(InputOutputSlot slot)
		{
			SlotRemoved(slot);
			SlotAdded(slot);
		}

		private void SlotAdded(InputOutputSlot slot)
		{
			displayedObjects[slot] = CreateSlotDisplay(slot);
		}

		private void SlotRemoved(InputOutputSlot slot)
		{
			// A slot that was never displayed is ignored, so removing it does nothing.
			if (displayedObjects.ContainsKey(slot))
			{
				prefabDisplayer.RemoveDisplay(displayedObjects[slot]);
				displayedObjects.Remove(slot);
			}
		}

		private IPrefabDisplayInstance CreateSlotDisplay(InputOutputSlot slot)
		{
			// The marker sits at the floor height of the slot cell. It faces the slot map object's
			// position closest to the slot: the flat world difference between the two, with zero
			// height, goes to LookRotation.
			var displayZ = map.FloorHeightManager.GetHeight(slot.position);
			var worldPos = slot.position.ToWorldCenter();
			var destNeighbor = GetDestinationNeighbor(slot);
			var diff = destNeighbor.ToWorldCenter() - worldPos;
			var prefabPos = worldPos.ToVector3(displayZ + 0);
			var euler = Quaternion.LookRotation(diff.ToVector3(0)).eulerAngles;

			// The object name joins the direction, the slot position and the target position, as
			// in Output-<slot>-<target>, using their ToString forms.
			var disp = new PrefabDisplayContainer(slot.IsOutput ? outputMarkerPrefab : inputMarkerPrefab, prefabPos, euler, ((slot.IsOutput ? "Output" : "Input") + "-" + slot.position + "-" + destNeighbor));

			prefabDisplayer.AddDisplay(disp, transform);
			return disp;
		}

		protected GridPosition GetDestinationNeighbor(InputOutputSlot slot)
		{
			return slot.MapObject.GetClosestPosition(slot.position);
		}
	}
}
