/*
 * Tracks how many units of one configured resource remain in resource objects within a configured
 * radius of the owning map object. It draws those units down one at a time as that resource is
 * taken as a production cost. The nearby list and its summed count are cached and rebuilt lazily
 * by CheckResources. Map resource added and removed events only mark the cache dirty and drop the
 * list; the subscription is made on the first check and undone in ComponentRemoved. When the
 * nearby supply runs out during RemoveCosts, the depleted modifier set is applied once and further
 * draws stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class MapObjectComponentResourceHarvester : MapObjectComponentProduction, ITransporterSendComponent
	{
		/// <summary>
		/// Reading this can rebuild the cache and raise onResourceCountChanged, so it is not a
		/// side-effect-free getter.
		/// </summary>
		public int NearbyResourceCount
		{
			get
			{
				CheckResources();
				return _nearbyResourceCount;
			}
		}

		public ItemType Resource => MyConfig.resource;
		public string DepletedText { get; private set; }

		public event Action<int> onResourceCountChanged;

		protected MapObjectComponentResourceHarvesterState State => (MapObjectComponentResourceHarvesterState)state;
		protected ComponentConfigData MyConfig => (ComponentConfigData)configData;

		protected bool needRecheckResources = true;
		/// <summary>
		/// -1 marks that CheckResources has never run; CheckResources uses it to subscribe to the
		/// map resource events, and afterwards it is only reset to 0 and summed.
		/// </summary>
		protected int _nearbyResourceCount = -1;
		protected List<MapObjectComponentResource> nearbyResources;
		/// <summary>
		/// Set when a draw fails, and nothing in this class clears it; once set, RemoveCosts stops
		/// drawing and CheckIfDepleted reports true.
		/// </summary>
		protected bool addedDepletedModifier;

		public MapObjectComponentResourceHarvester (MapObjectComponentResourceHarvesterState state, MapObject obj)
			: base (state, obj)
		{
			this.configData = new ComponentConfigData (ComponentConfig);
			var depletedModifierDesc = this.MyConfig.depletedModifier.Desc;
			// The hover text is the localized warning, then a blank line, then the depleted
			// modifier set's description.
			this.DepletedText = TextUtils.GetText ("hud.warnings.resource-depleted.hover") + "\n\n" + depletedModifierDesc;
		}

		public override void ComponentRemoved ()
		{
			// Matches the subscription made in CheckResources, so the resource system stops
			// calling back into a removed component.
			Map.ResourcesSystem.onResourceAdded -= MapResourcesChanged;
			Map.ResourcesSystem.onResourceRemoved -= MapResourcesChanged;
			base.ComponentRemoved ();
		}

		public override int RemoveCosts (ItemType item, int amount)
		{
			// Populates nearbyResources before drawing, because ReduceResource returns false on a
			// null list.
			CheckResources ();
			// For the harvested resource, the full amount is always reported as removed. For
			// example, amount 5 with 2 units left draws 2, fails on the third, applies the
			// depleted modifier and still returns 5.
			if (item == MyConfig.resource) {
				if (!this.addedDepletedModifier) {
					if (!DebugSettings.Instance.infiniteResources) {
						for (int i = 0; i < amount; i++) {
							if (!ReduceResource ()) {
								this.addedDepletedModifier = true;
								ModifiersManager.Instance.SetModifiers (MapObject, MyConfig.depletedModifier);
								break;
							}
						}
					}
				}
				return amount;
			}
			return base.RemoveCosts (item, amount);
		}

		public void SetImporter (MapObjectComponentImporter importer)
		{
			this.State.importerRef = importer.GetObjectRef ();
		}

		public bool CheckIfDepleted ()
		{
			return this.addedDepletedModifier;
		}

		public void ReturnResourcesToResourceObj ()
		{
			// Iterates a snapshot because items are removed from the output inventory inside the
			// loop.
			var itemInstances = this.outputInventory.Items.ToArray ();
			for (int j = 0; j < itemInstances.Length; j++) {
				var itemInstance = (ItemInstance)itemInstances [j];
				var item = itemInstance.ItemType;
				// allowEmpty is true so a drained resource object can take items back; items with
				// no matching nearby object stay in the output inventory.
				var mapObjectComponentResource = GetNearbyResources (true).FirstOrDefault (x => x.Resource == item);
				if (mapObjectComponentResource != null) {
					mapObjectComponentResource.AddResources (itemInstance.Amount);
					this.outputInventory.RemoveItem (item, itemInstance.Amount);
				}
			}
		}

		IReadOnlyInventory ITransporterSendComponent.InventoryToSend => OutputInventory;

		int ITransporterSendComponent.RemoveForTransport (ItemType item, int amount)
		{
			return SendFromOutput (item, amount);
		}

		protected void CheckResources ()
		{
			// Returns early unless a map event or a draw marked the cache dirty.
			if (!needRecheckResources)
				return;
			if (_nearbyResourceCount < 0) {
				Map.ResourcesSystem.onResourceAdded += MapResourcesChanged;
				Map.ResourcesSystem.onResourceRemoved += MapResourcesChanged;
			}
			// The list is rebuilt only after MapResourcesChanged cleared it; after an ordinary
			// draw the same list is kept and only re-summed.
			if (nearbyResources is null)
				nearbyResources = GetNearbyResources (false);
			_nearbyResourceCount = 0;
			foreach (var resource in nearbyResources)
				_nearbyResourceCount += resource.Remaining;
			// Raised on every recount, even when the total is unchanged.
			onResourceCountChanged?.Invoke (_nearbyResourceCount);
			this.needRecheckResources = false;
		}

		protected void MapResourcesChanged (MapObjectComponentResource res)
		{
			this.needRecheckResources = true;
			nearbyResources = null;
		}

		/// <summary>
		/// Takes one unit from the first listed resource that still has any and returns whether a
		/// unit was taken. Exhausted entries are dropped from the front along the way. Each call
		/// marks the cache dirty so the next check re-sums the totals.
		/// </summary>
		protected bool ReduceResource ()
		{
			if (nearbyResources is null || nearbyResources.Count <= 0)
				return false;
			MapObjectComponentResource resource;
			do {
				resource = nearbyResources.First ();
				if (resource.Remaining <= 0)
					nearbyResources.RemoveAt (0);
			} while (resource.Remaining <= 0 && nearbyResources.Count > 0);

			// Reached when the loop emptied the list without finding a resource with units left.
			if (resource.Remaining <= 0) {
				this.needRecheckResources = true;
				return false;
			}
			resource.ReduceCount ();
			if (resource.Remaining <= 0) {
				// Dropping the just-emptied entry keeps the front of the list on a resource that
				// still has units.
				nearbyResources.Remove (resource);
			}
			this.needRecheckResources = true;
			return true;
		}

		protected List<MapObjectComponentResource> GetNearbyResources (bool allowEmpty)
		{
			var list = new List<MapObjectComponentResource> ();
			// Squared distances avoid a square root; for example, distance 4 accepts objects at
			// squared distance up to 16.
			var distance_squared = MyConfig.distance * MyConfig.distance;
			foreach (var mapObject in MapObject.MapInstance.ObjectsManager.GetObjectsWithResource(MyConfig.resource)) {
				if (mapObject.GetDistanceSquared (MapObject) <= distance_squared) {
					list.AddRange (mapObject.GetComponentsOfType<MapObjectComponentResource> ().Where (x => x.Resource == MyConfig.resource && (allowEmpty || x.Remaining > 0)));
				}
			}
			return list;
		}

		uint IMapEntityComponent.EntityId => base.EntityId;

		public class ComponentConfigData : MapObjectComponentProduction.ComponentConfigData
		{
			public ItemType resource;
			public float distance;
			public ModifierSet depletedModifier;

			public ComponentConfigData (ConfigEntity config)
				: base (config)
			{
				// Without an explicit resource, the first production type's first cost item is
				// used, falling back to its first produced item; First throws if there are no
				// production types.
				if (config.HasPath(ConfigConstants.PropertyMapResource))
					this.resource = config.GetValue<ItemType> (ConfigConstants.PropertyMapResource);
				else {
					this.resource = this.productionTypes.First ().Costs.values.FirstOrDefault().Key;
					if(this.resource is null)
						this.resource = this.productionTypes.First().ProducedItems.values.FirstOrDefault().Key;
				}
				// A missing distance defaults to 0, so only objects at zero squared distance count
				// as nearby.
				this.distance = config.GetValueOrDefault<float> (ConfigConstants.PropertyDistance, 0);
				var effectsGroup = config.GetChild("depleted-resource-modifiers", false);
				this.depletedModifier = ModifierSet.CreateFromParentConfig(effectsGroup, "resource-depleted", false);
			}
		}
	}
}
