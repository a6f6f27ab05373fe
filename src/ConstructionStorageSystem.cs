/*
 * Combines several inventories for building costs. One MultiInventorySystem adds up the shared
 * storage and every storage component flagged as construction storage. A second holds the same
 * inventories plus the player's inventory once a player character is set. RemoveCosts takes a cost
 * from sources in a fixed order: global items through GameUtils, then the player's inventory, then
 * the construction storage components, then the shared storage.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;
using System.Linq;

namespace RalsaNo
{
	public class ConstructionStorageSystem
	{
		protected MapInstance map;
		protected HashSet<IStorageComponent> storageComponents;

		protected MultiInventorySystem storageInventory;
		protected MultiInventorySystem sumInventory;

		/// <summary>
		/// Includes the player's inventory once playerCharacterSet has fired; StorageInventory
		/// never includes it.
		/// </summary>
		public IReadOnlyInventory ConstructionInventory => sumInventory.SumOfInventories;
		public IReadOnlyInventory StorageInventory => storageInventory.SumOfInventories;

		public ConstructionStorageSystem(MapInstance map)
		{
			this.map = map;
			storageComponents = new HashSet<IStorageComponent>();
			sumInventory = new MultiInventorySystem(null);
			storageInventory = new MultiInventorySystem(null);

			sumInventory.AddInventory(map.SharedStorageManager.SharedStorage);
			storageInventory.AddInventory(map.SharedStorageManager.SharedStorage);

			map.ObjectsManager.RegisterComponentHandler<IStorageComponent>(AddStorage, RemoveStorage);

			PubsubManager.Instance.playerCharacterSet += PlayerCharacterSet;
		}

		public void RemoveCosts(IReadOnlyInventory costs)
		{
			// Works on a copy so the caller's inventory is left as it was; only the copy records
			// what is still owed.
			Inventory remainingCost = costs.MakeCopy();
			foreach (IReadOnlyItemInstance item in remainingCost.ToArray())
			{
				if (item.ItemType.IsGlobal)
				{
					GameUtils.RemoveCosts((Inventory)null, item.ItemType, item.Amount, true);
					remainingCost.RemoveItem(item.ItemType, item.Amount);
				}
				else
				{
					// Lowers the remaining cost by the value the player's inventory call returns.
					// With 10 stone owed and that call returning 4, 6 stone remains for the
					// storages.
					remainingCost.RemoveItem(item.ItemType, PlayerCharacter.Instance.Inventory.RemoveItem(item.ItemType, item.Amount));
				}
			}

			foreach (var storageComponent in storageComponents)
			{
				// Each storage component takes what it can from the same shared remainder, so
				// later components see only what earlier ones left.
				storageComponent.ReduceCostsPartial(remainingCost);
			}

			// Whatever is still owed is taken from the shared storage.
			foreach (IReadOnlyItemInstance item in remainingCost.ToArray())
			{
				remainingCost.RemoveItem(item.ItemType, map.SharedStorageManager.SharedStorage.RemoveItem(item.ItemType, item.Amount));
			}
		}

		public void RemoveCosts(ItemType item, int amount)
		{
			var cost = new Inventory();
			cost.AddItem(item, amount);
			RemoveCosts(cost);
		}

		protected void AddStorage(IStorageComponent component)
		{
			if (component.IsConstructionStorage)
			{
				storageComponents.Add(component);
				sumInventory.AddInventory(component.TotalInventory);
				storageInventory.AddInventory(component.TotalInventory);
			}
		}

		protected void RemoveStorage(IStorageComponent component)
		{
			if (component.IsConstructionStorage)
			{
				storageComponents.Remove(component);
				sumInventory.RemoveInventory(component.TotalInventory);
				storageInventory.RemoveInventory(component.TotalInventory);
			}
		}

		protected void PlayerCharacterSet(PlayerCharacter player)
		{
			sumInventory.AddInventory(player.Inventory);
		}
	}
}
