/*
 * Rail transport and harvesting are tested by starting a seeded game, placing buildings on the
 * land row below the command centre, laying rails between them with the rail builder, and then
 * running frames before checking item counts in storages, heaps, importers or the player's
 * inventory. StorageLine combines these steps into a source storage and a target storage joined by
 * rails, with an output slot on the first rail tile outside the source. The helpers use the
 * singletons that NewGame.Start sets up inside the test's GameTestEnvironment, so they only work
 * after Start. Frame counts are written as seconds times 30, as WorldSetup.RunUntil also counts
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class TransportTests
	{
		private static MapInstance Start(GameTestEnvironment environment)
		{
			// Every test in these files starts with the same number, 1234, so the map and the
			// command centre's position are the same each run.
			var map = NewGame.Start(environment, 1234);
			// Funds for the buildings that Build places; WorldSetup.Build adds the same amount
			// before each build.
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			return map;
		}

		private static MapObject Build(MapInstance map, string construction, int dx)
		{
			// dx is a horizontal offset from the command centre, so the two storages at dx 5 and
			// dx 12 stand 7 units apart on one row.
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			// On the row of land below the command center, so that rails between the buildings stay off water.
			return SystemsManager.Instance.BuildManager.BuildObject(TypesManager.Instance.GetByKey<ConstructionType>(construction), map, new WorldPosition(center.x + dx, center.y - 3.5f), 0, ignoreBuildRules: true);
		}

		/// <summary>
		/// Lays rails from the centre of one building to the centre of the other, as a drag of the
		/// rail build mode does, and returns the dragged tiles.
		/// </summary>
		private static List<GridPosition> LayRails(MapInstance map, MapObject from, MapObject to)
		{
			// firstX is the drag's state passed by ref, and its value after the call is not read
			// here.
			bool firstX = true;
			var path = RoadBuilder.GetRailPositionsToBuild(from.CenterPosition.ToGridPosition(), to.CenterPosition.ToGridPosition(), ref firstX);
			// If no rail tile is built, the test fails here instead of later, on an item count
			// that never arrives.
			Assert.True(new RoadBuilder(map, SystemsManager.Instance.BuildManager).BuildRails(path, TypesManager.Instance.GetByKey<ConstructionType>("roadtile")) > 0);
			return path;
		}

		/// <summary>
		/// Counts the item across the storage's whole TotalInventory, not just a single slot.
		/// </summary>
		private static int Stored(MapObject storage, ItemType item) => storage.GetComponentOfType<MapObjectComponentStorage>().TotalInventory.GetItemCount(item);

		/// <summary>
		/// Two storages joined by rails; the source holds the given scrap and sends it out through
		/// an output slot on the first rail tile that keeps the given minimum, as the output window
		/// sets it.
		/// </summary>
		private static (MapInstance map, MapObject source, MapObject target, ItemType scrap, List<GridPosition> path) StorageLine(GameTestEnvironment environment, int scrapCount, int keepMin)
		{
			var map = Start(environment);
			var source = Build(map, "storage", 5);
			var target = Build(map, "storage", 12);
			var scrap = TypesManager.Instance.GetByKey<ItemType>("scrap");
			source.GetComponentOfType<MapObjectComponentStorage>().AddItemToStorage(scrap, scrapCount);
			var path = LayRails(map, source, target);
			// The path starts at the source's centre, so its first tiles lie under the building;
			// the slot goes on the first tile outside it, and keepMin is the stock the source
			// keeps back.
			map.TransportSystem.InputOutputManager.AddSlot(source, path.First(p => !source.Positions.Contains(p)), null, true, keepMin);
			return (map, source, target, scrap, path);
		}

		[Fact]
		public void CartsCarryItemsAlongARailFromOneStorageToAnother()
		{
			using var environment = new GameTestEnvironment();
			var line = StorageLine(environment, 3, 0);
			// That is 300 frames, or 10 seconds, for the carts to make the trip.
			NewGame.RunFrames(30 * 10);

			// All 3 scrap have left the source and reached the target.
			Assert.Equal(0, Stored(line.source, line.scrap));
			Assert.Equal(3, Stored(line.target, line.scrap));
		}

		[Fact]
		public void AHarvesterGathersScrapFromAHeapAndCartsBringItToStorage()
		{
			using var environment = new GameTestEnvironment();
			var map = Start(environment);
			var harvester = Build(map, "scrapper", 5);
			var heapType = TypesManager.Instance.GetByKey<MapObjectType>("scrapheap");
			// The heap is 2 units above the harvester, close enough to reach, unlike the 6 units
			// in the next test.
			var heap = map.ObjectsManager.AddObject(heapType.CreateObjectState(new WorldPosition(harvester.CenterPosition.x, harvester.CenterPosition.y + 2), 0));
			var target = Build(map, "storage", 12);
			LayRails(map, harvester, target);
			NewGame.RunFrames(30 * 45);

			// The heap's 3 scrap all arrive, leaving it empty and the harvester depleted.
			Assert.Equal(3, Stored(target, TypesManager.Instance.GetByKey<ItemType>("scrap")));
			Assert.Equal(0, heap.GetComponentOfType<MapObjectComponentResource>().Remaining);
			Assert.True(harvester.GetComponentOfType<MapObjectComponentResourceHarvester>().CheckIfDepleted());
		}

		[Fact]
		public void AHarvesterLeavesAHeapBeyondItsReachAloneAndStandsDepleted()
		{
			using var environment = new GameTestEnvironment();
			var map = Start(environment);
			var harvester = Build(map, "scrapper", 5);
			var heapType = TypesManager.Instance.GetByKey<MapObjectType>("scrapheap");
			// At 6 units above, the heap lies beyond the harvester's reach.
			var heap = map.ObjectsManager.AddObject(heapType.CreateObjectState(new WorldPosition(harvester.CenterPosition.x, harvester.CenterPosition.y + 6), 0));
			NewGame.RunFrames(30 * 15);

			var component = harvester.GetComponentOfType<MapObjectComponentResourceHarvester>();
			// The heap keeps all 3 scrap, and the harvester reports itself depleted with nothing
			// in its output.
			Assert.Equal(3, heap.GetComponentOfType<MapObjectComponentResource>().Remaining);
			Assert.True(component.CheckIfDepleted());
			Assert.True(component.OutputInventory.IsEmpty());
		}

		[Fact]
		public void TransportersCarryAHarvestersScrapToAnImporterThatAllowsIt()
		{
			using var environment = new GameTestEnvironment();
			var map = Start(environment);
			var harvester = Build(map, "scrapper", 5);
			var heapType = TypesManager.Instance.GetByKey<MapObjectType>("scrapheap");
			map.ObjectsManager.AddObject(heapType.CreateObjectState(new WorldPosition(harvester.CenterPosition.x, harvester.CenterPosition.y + 2), 0));
			// No rails are laid in this test, so the scrap can only arrive through transporters,
			// and only once the importer allows it.
			var importer = Build(map, "importer", 12).GetComponentOfType<MapObjectComponentImporter>();
			var scrap = TypesManager.Instance.GetByKey<ItemType>("scrap");
			importer.SetAllowItem(scrap, true);
			NewGame.RunFrames(30 * 45);

			Assert.Equal(3, importer.TotalInventory.GetItemCount(scrap));
		}

		[Fact]
		public void AnOutputWithAMinimumKeepsThatStockInTheStorage()
		{
			using var environment = new GameTestEnvironment();
			var line = StorageLine(environment, 5, 2);
			NewGame.RunFrames(30 * 15);

			// With 5 scrap and a minimum of 2, only 3 are sent and 2 stay in the source.
			Assert.Equal(2, Stored(line.source, line.scrap));
			Assert.Equal(3, Stored(line.target, line.scrap));
		}

		[Fact]
		public void RemovingARailUnderACartGivesItsLoadToThePlayer()
		{
			using var environment = new GameTestEnvironment();
			var line = StorageLine(environment, 1, 0);
			// Waits one frame at a time until a cart's next graph node is a rail tile's transport
			// component, meaning it is on its way.
			while (!line.map.TransportSystem.Carts.Any(c => c.NextGraphNode is MapObjectComponentTransport))
			{
				NewGame.RunFrames(1);
			}
			// The player's count before removal, so the check below sees only the cart's load.
			int carried = PlayerCharacter.Instance.Inventory.GetItemCount(line.scrap);
			// Single holds because the source had 1 scrap, which one cart carries.
			line.map.ObjectsManager.RemoveObject(line.map.TransportSystem.Carts.Single().NextGraphNode.MapObject);
			NewGame.RunFrames(30 * 10);

			Assert.Empty(line.map.TransportSystem.Carts);
			// The cart's 1 scrap goes to the player, and nothing reaches the target.
			Assert.Equal(carried + 1, PlayerCharacter.Instance.Inventory.GetItemCount(line.scrap));
			Assert.Equal(0, Stored(line.target, line.scrap));
		}
	}
}
