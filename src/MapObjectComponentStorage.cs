/*
 * Keeps a storage building's items in one inventory that serves as both output and total
 * inventory, with no separate input inventory. Demand is reported through a StorageDemandInventory
 * over every non-global item type the config allows. Adding, sending and bulk add or remove also
 * update the demand tracker, either by the amount moved or by resetting it to the stored total.
 * The allowed item set is fixed when the config is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentStorage : MapObjectComponentWithWindow, IOutputInventory, IInputInventory, ITotalInventory, IStorageComponent, ISelectedWidget, IItemReceivingElement
    {
	    protected ComponentConfigData configData;

		private Inventory storageInventory;
		private StorageDemandInventory requiredItems;
		
		public IReadOnlyInventory OutputInventory => this.storageInventory;

		public int OutputPriority => 0;

		public bool IsStorage => true;

		public IDemandInventory InputDemand => this.requiredItems;

		public IReadOnlyInventory InputInventory => null;

		public int InputPriority => 0;

		public IReadOnlyInventory TotalInventory => this.storageInventory;

		public bool IsConstructionStorage => true;

		public float OrderValue => -1;

		private State.MapObjectComponentStorageState State => (State.MapObjectComponentStorageState)this.state;

		public MapObjectComponentStorage (State.MapObjectComponentStorageState state, MapObject obj) : base(state, obj)
		{
			this.configData = new ComponentConfigData(ComponentConfig);
			this.requiredItems = new StorageDemandInventory(TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && IsPossibleItem(x)));
			this.storageInventory = new Inventory (State.inventory, null);
		}

		public void InputItemsArrived (ItemType item, int amount)
		{
			this.requiredItems.ItemStored (amount);
			this.storageInventory.AddItem (item, amount);
		}

		public void AddItemToStorage (ItemType item, int amount)
		{
			InputItemsArrived (item, amount);
		}

		public int SendFromOutput (ItemType item, int amount)
		{
			// Demand is told the amount actually removed, which can be less than requested.
			var removed = this.storageInventory.RemoveItem (item, amount);
			this.requiredItems.ItemRemoved (removed);
			return removed;
		}

		public Inventory AddItems(Inventory items)
		{
			var result = GameUtils.GiveItems(storageInventory, items);
			// After a bulk add, the demand total is reset from the summed inventory rather than
			// adjusted by a difference.
			var storageAmount = storageInventory.Items.Select(x => x.Amount).Sum();
			requiredItems.SetItemsStored(storageAmount);
            return result;
		}

		public void RemoveItems(Inventory items)
		{
			storageInventory.RemoveInventory(items);
			requiredItems.SetItemsStored(storageInventory.CountAllItems());
		}

		public bool IsPossibleItem (ItemType item)
		{
			return this.configData.possibleItems.Contains (item);
		}

		public UiWidgetBase CreateWidget() {
			return UiWidgetStorageScript.Create(this);
		}

		public void ReduceCostsPartial(Inventory remainingCosts)
		{
			// The copy is taken first because remainingCosts is reduced by what storage holds,
			// while storage is then charged against the original costs.
			var inventoryCopy = remainingCosts.MakeCopy();
			remainingCosts.RemoveInventory (storageInventory);
			GameUtils.RemoveCosts(storageInventory, inventoryCopy, true);
		}

		public int TryRecieveItem (ItemType item, int amount)
		{
			// The whole amount is accepted and added without checking whether the item is allowed.
			InputItemsArrived (item, amount);
			return amount;
		}

		public int TrySendItem (ItemType item, int amount)
		{
			return SendFromOutput (item, amount);
		}

        uint IMapEntityComponent.EntityId => base.EntityId;

		public class ComponentConfigData : ComponentConfigDataBase
		{
			public HashSet<ItemType> possibleItems;

			public ComponentConfigData(ConfigEntity config) {
				this.possibleItems = new HashSet<ItemType> ();
				var allows = config.ParseSet (ConfigConstants.PropertyAllow);
				var exclude = config.ParseSet (ConfigConstants.PropertyExclude);
				foreach (var item in TypesManager.Instance.GetAllEntities<ItemType>()) {
					if (item.IsGlobal)
						continue;
					// An empty allow set admits every non-global item; exclusion is checked
					// afterwards, so an item with both an allowed and an excluded tag is dropped.
					if (allows.Count > 0 && !item.HasAnyTag (allows))
						continue;
					if (exclude.Count > 0 && item.HasAnyTag (exclude))
						continue;
					this.possibleItems.Add (item);
				}
			}
		}
	}
}
