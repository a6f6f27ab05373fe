/*
 * Keeps a summed view of the global inventory and the current city map's construction inventory.
 * The constructor adds the global inventory, adds the city map's inventory if a city map exists,
 * and subscribes to cityMapSet so the sum swaps the old construction inventory for the new one.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TotalInventorySystem
	{
		public IReadOnlyInventory TotalInventory => inventoriesContainer.SumOfInventories;
		
		protected EconomyBalanceSystem balanceSystem;
		protected MultiInventorySystem inventoriesContainer;
		
		protected MapInstance cityMap;
		
		protected bool first = true;

		public TotalInventorySystem(GlobalStorageSystem globalStorage, EconomyBalanceSystem balanceSystem, MapManager mapManager, PubsubManager pubsubManager)
		{
			this.balanceSystem = balanceSystem;

			inventoriesContainer = new MultiInventorySystem(GetItemText);
			
			AddInventory(globalStorage.GlobalInventory);
			
			if (mapManager.CityMap != null)
			{
				CityMapSet(mapManager.CityMap);
			}

			pubsubManager.cityMapSet += CityMapSet;
		}

		public void Simulate(float deltaTime)
		{
			
		}

		protected void AddInventory(IReadOnlyInventory other)
		{
			inventoriesContainer.AddInventory(other);
		}
		
		protected void RemoveInventory(IReadOnlyInventory other)
		{
			inventoriesContainer.RemoveInventory(other);
		}

		/// <summary>
		/// Items are displayed as their amount only.
		/// </summary>
		protected string GetItemText(ItemInstance itemInstance)
		{
			return itemInstance.Amount.ToString();
		}

		protected void CityMapSet(MapInstance newMap)
		{
			// Removing the previous map's inventory first keeps a map change from counting both
			// maps.
			if (cityMap != null)
			{
				RemoveInventory(cityMap.ConstructionStorage.ConstructionInventory);
			}

			AddInventory(newMap.ConstructionStorage.ConstructionInventory);

			cityMap = newMap;
		}
	}
}
