/*
 * Each test plays one early task through the game's own controls or managers: the build menu keys
 * and clicks, a scrapper on a resource heap, a lab and a research chain, crafting and equipping
 * gear, and buying from a ruin store. Time-based checks run 1.5 production cycles' worth of
 * frames, so one full cycle has passed.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// A new game started with Data/ as shipped and no mod: the content that each job of the player
	/// reaches first.
	/// </summary>
	public class ShippedContentTests
	{
		private static void Click(Component target)
		{
			// Unlike a single-object click, this reaches click handlers on the target and on all
			// of its children, then runs a frame so the clicks take effect.
			foreach (var handler in target.GetComponentsInChildren<IPointerClickHandler>())
			{
				handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
			NewGame.RunFrames(1);
		}

		[Fact]
		public void TheBuildMenuPlacesAShackAndAFarmButNothingOnWater()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = BuildEconomy.Construction("shack");
			var farm = BuildEconomy.Construction("farm");
			int funds = BuildEconomy.StoredFunds(map);

			NewGame.Press(KeyCode.Tab);
			Assert.True(HudConstructionMenusScript.Instance.IsOpen);
			// Alpha1 and Alpha2 pick the first and second entries of the open construction menu,
			// which the asserts tie to the shack and the farm.
			NewGame.Press(KeyCode.Alpha1);
			Assert.Same(shack, SystemsManager.Instance.BuildManager.CurrentActiveConstruction);
			BuildEconomy.Click(BuildEconomy.FreeSpot(map, shack));
			NewGame.Press(KeyCode.Alpha2);
			Assert.Same(farm, SystemsManager.Instance.BuildManager.CurrentActiveConstruction);
			BuildEconomy.Click(BuildEconomy.FreeSpot(map, farm));
			// This takes the first tile in row 0 whose terrain is tagged blocked, at its tile
			// center (+0.5). The click there must place nothing.
			var water = Enumerable.Range(0, map.Size.x).Select(x => new WorldPosition(x + 0.5f, 0.5f)).First(p => map.GetTerrainIntile(p.ToGridPosition().x, 0).Tags.Contains("blocked"));
			BuildEconomy.Click(water);

			Assert.Single(map.ObjectsManager.GetObjectsOfType(shack.ConstructedObject));
			Assert.Single(map.ObjectsManager.GetObjectsOfType(farm.ConstructedObject));
			// 40 funds are spent in all, for the shack and the farm; the water click costs
			// nothing.
			Assert.Equal(funds - 40, BuildEconomy.StoredFunds(map));
			Assert.False(SystemsManager.Instance.BuildManager.IsConstructionAvailable(BuildEconomy.Construction("powerplant")));
		}

		[Fact]
		public void AScrapperBuiltOnAHeapOfTheNewMapGathersItsScrap()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var heap = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentResource>().First(r => r.GetBuildOptions().Any());
			Assert.True(heap.HasInteractionAvailable());

			// Unlike the power tests, this build keeps the build rules and uses the heap's own
			// position and rotation.
			var scrapper = SystemsManager.Instance.BuildManager.BuildObject(heap.GetBuildOptions().Single(), map, heap.MapObject.CenterPosition, heap.MapObject.Rotation);
			NewGame.RunFrames(Mathf.RoundToInt(1.5f * GameConfig.CycleTimeInSeconds / NewGame.FrameSeconds));

			Assert.True(scrapper.GetComponentOfType<MapObjectComponentResourceHarvester>().OutputInventory.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("scrap")) > 0);
		}

		[Fact]
		public void ALabMakesResearchPointsAndAResearchChainUnlocksBuildingsAndTrade()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var lab = WorldSetup.Build(map, "laboratory");
			var manager = SystemsManager.Instance.ResearchManager;
			var chain = new[] { "workshop", "electricity", "logistics" }.Select(TypesManager.Instance.GetByKey<ResearchType>).ToArray();

			manager.AddToQueue(chain[2]);
			// Queueing only the last research queues its prerequisites ahead of it, in places 1 to
			// 3.
			Assert.Equal(new[] { 1, 2, 3 }, chain.Select(manager.GetPlaceInQueue));
			NewGame.RunFrames(Mathf.RoundToInt(1.5f * GameConfig.CycleTimeInSeconds / NewGame.FrameSeconds));
			Assert.True(lab.GetComponentOfType<MapObjectComponentProduction>().OutputInventory.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("research-points")) > 0);
			// The 90 extra points cover the rest of the chain, so all three complete within 5
			// frames.
			PlayerCharacter.Instance.Inventory.AddItem("research-points", 90);
			NewGame.RunFrames(5);

			Assert.All(chain, r => Assert.True(manager.IsResearchComplete(r)));
			Assert.True(SystemsManager.Instance.BuildManager.IsConstructionAvailable(BuildEconomy.Construction("powerplant")));
			Assert.True(TypesManager.Instance.GetByKey<GenericUnlockType>("trade").IsUnlocked);
		}

		[Fact]
		public void CraftedArmourAndRifleGoIntoTheMechsSlots()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var armour = TypesManager.Instance.GetByKey<ItemType>("armor-plating");
			var rifle = TypesManager.Instance.GetByKey<ItemType>("wpn-rifle");
			var equipment = PlayerCharacter.Instance.PlayerEquipment;
			PlayerCharacter.Instance.Inventory.AddItem("scrap", 10);

			Assert.True(SystemsManager.Instance.CraftingManager.PerformCraft(TypesManager.Instance.GetByKey<CraftingType>("armor-plating"), true));
			Assert.True(SystemsManager.Instance.CraftingManager.PerformCraft(TypesManager.Instance.GetByKey<CraftingType>("wpn-rifle"), true));
			Assert.True(armour.IsEquipableInSlot("armor") && rifle.IsEquipableInSlot("wpn-ranged"));
			equipment.EquipItem(armour, "armor", 0);
			equipment.EquipWeapon(rifle, 1, true);

			// Wearing the armour raises the mech's maximum health to 150.
			Assert.Equal(150f, PlayerCharacter.Instance.PlayerUnit.HealthComponent.MaxHealth);
			Assert.Same(rifle, equipment.PrimaryWeapons[1].ItemType);
			// Equipping takes the armour out of the inventory.
			Assert.Equal(0, PlayerCharacter.Instance.Inventory.GetItemCount(armour));
		}

		[Fact]
		public void ARuinOfTheNewMapSellsItsOfferForACharge()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var store = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentRuinStore>().First();
			var offer = store.GetSetEntries("main").Single();
			int have = PlayerCharacter.Instance.Inventory.GetItemCount(offer.CraftedItem.ItemType);

			// The purchase goes through the UI: open the store, pick the one offer slab that isn't
			// the produced-item slab, then press craft.
			Click(store.CreateWidget().GetComponentsInChildren<TextButtonSlabScript>().Single(b => b.name == "openStoreButton"));
			var window = Object.FindObjectsOfType<CraftingWindowScript>().Single(w => w.gameObject.activeInHierarchy);
			Click(window.GetComponentsInChildren<IconTextSlabBase>().Single(s => s.name != "producedItemSlab"));
			Click(window.GetComponentsInChildren<TextButtonSlabScript>().Single(b => b.name == "craftButton"));

			Assert.Equal(have + offer.CraftedItem.Amount, PlayerCharacter.Instance.Inventory.GetItemCount(offer.CraftedItem.ItemType));
			// One purchase spends one charge, leaving 1.
			Assert.Equal(1, store.GetCharges());
		}
	}
}
