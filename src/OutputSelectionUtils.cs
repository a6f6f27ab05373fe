/*
 * Builds and shows the window for choosing which item a map object's output slot at a given exit
 * will emit. OpenOutputSelectWindow reads any existing output slot at that exit to preset the
 * choice. It gets the list of entries from GetOutputItemsForObj, and then either creates an
 * unfiltered slot straight away or shows the window. Clicking an entry calls AddSlot with the
 * chosen type, where "~all~" means null, and with the slider's minimum for storage objects.
 * GetOutputItemsForObj sorts candidate items with GetSortOrder and splits them into a main group
 * and an "other" group that starts with the all-items entry. UpdateItems keeps the shown counts
 * current.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public static class OutputSelectionUtils
	{
		public static void OpenOutputSelectWindow(MapObject sourceObj, GridPosition exit, MapInstance map)
		{
			// Declared before the window is shown so that the onClick closure can close the panel
			// once it is assigned.
			ItemListWindowScript panel = null;
			var outSlot = map.TransportSystem.InputOutputManager.GetObjSlots(sourceObj)
				.Where(x => x.IsOutput && x.position == exit)
				.FirstOrDefault();
			// Without an existing slot, the preset count is 0 and the preset type is null.
			var prefCount = outSlot == null ? 0 : outSlot.MinItems;
			var prefType = outSlot?.ItemType;
			List<ItemListWindowScript.Element> items = GetOutputItemsForObj(sourceObj, prefType);

			if (items == null || items.IsEmpty())
			{
				return;
			}

			var storage = sourceObj.GetComponentOfType<IStorageComponent>();
			// items.Count counts window elements, not items. A single element arises only when
			// GetOutputItemsForObj returned one group with exactly one item. In that case the slot
			// is added with a null type, the same as choosing "~all~", and no window opens.
			if (outSlot == null && storage == null && items.Count == 1)
			{
				map.TransportSystem.InputOutputManager.AddSlot(sourceObj, exit, null, true);
				return;
			}

			ItemListWindowScript.SliderElement minSlider = null;
			if (storage != null)
			{
				// Only storage objects get a minimum-amount slider, ranging from 0 to 1000 and
				// starting at the slot's current MinItems.
				minSlider = new ItemListWindowScript.SliderElement()
				{
					min = 0,
					max = 1_000,
					selectedAmount = prefCount
				};
				items.Add(new ItemListWindowScript.TitleElement { text = TextUtils.GetText("windows.inputoutput.mintitle"), hover = TextUtils.GetText("windows.inputoutput.minhover") });
				items.Add(minSlider);
			}

			panel = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow(TextUtils.GetText("windows.inputoutput.outputtitle"), items, selected => new UnityActions()
			{
				onClick = () =>
				{
					var keyS = selected.Key;
					// The "~all~" sentinel key maps to a null item type. Any other key is looked
					// up as an ItemType.
					var newType = keyS == "~all~" ? null : TypesManager.GetByKeyWithNull<ItemType>(keyS);
					// For non-storage objects minSlider is null, so the minimum passed is 0.
					map.TransportSystem.InputOutputManager.AddSlot(sourceObj, exit, newType, true, minSlider?.selectedAmount ?? 0);
					panel.Close();
				}
			});
		}

		public static List<ItemListWindowScript.Element> GetOutputItemsForObj(MapObject obj, ItemType prevItem)
		{
			var inventorySystem = new MultiInventorySystem();
			bool isStorage = false;
			foreach (var oc in obj.GetComponentsOfType<IOutputInventory>())
			{
				inventorySystem.AddInventory(oc.OutputInventory);
				// The object counts as storage if any one of its output inventories is storage.
				isStorage |= oc.IsStorage;
			}

			var buildingHas = inventorySystem.SumOfInventories;

			var producedItems = new HashSet<ItemType>();
			var potentialProducedItems = new HashSet<ItemType>();
			var productions = obj.GetComponentsOfType<MapObjectComponentProduction>();
			foreach (var p in productions)
			{
				// producedItems comes only from each component's current production.
				// potentialProducedItems gathers items from every unlocked production type.
				foreach (var i in p.CurrentProduction.ProducedItems.values.Select(x => (ItemType)x.Key))
					producedItems.Add(i);

				foreach (var t in p.ProductionTypes)
				{
					if (t.IsUnlocked)
					{
						foreach (var item in t.ProducedItems.values.Select(x => (ItemType)x.Key))
							potentialProducedItems.Add(item);
					}
				}
			}

			var allItems = new List<ItemType>();
			// Storage offers every cartable non-global item. Other objects offer only items they
			// hold or could produce.
			if (isStorage)
				allItems.AddRange(TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && x.CanCart));
			else
				allItems.AddRange(TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && x.CanCart && (buildingHas.GetItemCount(x) > 0 || potentialProducedItems.Contains(x))));
			allItems.Sort((x, y) => GetSortOrder(x, y, buildingHas, producedItems, potentialProducedItems));

			var result = new List<ItemListWindowScript.Element>();
			var currentContainer = new UpdatingContainer<IIconTextSlabData>(cont => UpdateItems(cont, buildingHas));
			var secondContainer = false;
			foreach (var item in allItems)
			{
				// The first item that is neither held nor producible by an unlocked production
				// closes the first group. This split happens once, and the second group opens with
				// the "~all~" entry under an "other" title.
				if (!secondContainer && buildingHas.GetItemCount(item) == 0 && !potentialProducedItems.Contains(item))
				{
					//second container
					secondContainer = true;
					result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });
					currentContainer = new UpdatingContainer<IIconTextSlabData>(cont => UpdateItems(cont, buildingHas));
					var allItemsEntry = new IconTextSlabData(Utils.GetSprite("Sprites/Items", "item_all", false), "~all~", "", TextUtils.GetText("items.all.name"));
					currentContainer.Add(allItemsEntry);
					result.Add(new ItemListWindowScript.TitleElement { text = TextUtils.GetText("general.other") });
				}
				var element = GameUtils.CreateIconTextSlabDataFromItem(item, buildingHas.GetItemCount(item).ToString());
				currentContainer.Add(element);
			}

			//if we never reached the second container and there are no items
			if (!secondContainer && currentContainer.Count == 0)
			{
				return null;
			}

			//if we're NOT in the second container and there are items in the current container, and more than one item, move the current list to a second container
			if (!secondContainer && currentContainer.Count > 1)
			{
				//second container
				secondContainer = true;
				result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });
				currentContainer = new UpdatingContainer<IIconTextSlabData>(cont => UpdateItems(cont, buildingHas));
				var allItemsEntry = new IconTextSlabData(Utils.GetSprite("Sprites/Items", "item_all", false), "~all~", "", TextUtils.GetText("items.all.name"));
				currentContainer.Add(allItemsEntry);
				result.Add(new ItemListWindowScript.TitleElement { text = TextUtils.GetText("general.other") });
			}

			result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });
			return result;
		}

		static void UpdateItems(UpdatingContainer<IIconTextSlabData> cont, IReadOnlyInventory buildingHas)
		{
			foreach (var sel in cont)
			{
				// The "~all~" entry has no item behind it, so it is skipped.
				if (sel.Key != "~all~")
				{
					var item = TypesManager.GetByKeyWithNull<ItemType>(sel.Key);
					if (item != null && sel is IconTextSlabData itd)
					{
						itd.SetText(buildingHas.GetItemCount(item).ToString());
					}
				}
			}
		}

		/// <summary>
		/// Scores are 10 for an item held, 100 for potential production and 1000 for current
		/// production. y is compared with x, so higher scores come first. An item held and
		/// potentially produced scores 110 and sorts before one that is only held, which scores 10.
		/// </summary>
		static int GetSortOrder(ItemType x, ItemType y, IReadOnlyInventory buildingHas, HashSet<ItemType> producedItems, HashSet<ItemType> potentialProducedItems)
		{
			var xVal = 0;
			xVal += buildingHas.GetItemCount(x) > 0 ? 10 : 0;
			xVal += potentialProducedItems.Contains(x) ? 100 : 0;
			xVal += producedItems.Contains(x) ? 1000 : 0;
			var yVal = 0;
			yVal += buildingHas.GetItemCount(y) > 0 ? 10 : 0;
			yVal += potentialProducedItems.Contains(y) ? 100 : 0;
			yVal += producedItems.Contains(y) ? 1000 : 0;
			return yVal.CompareTo(xVal);
		}
	}
}
