using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class TransportTests
	{
		private static MapObject Build(MapInstance map, string construction, int dx)
		{
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			return SystemsManager.Instance.BuildManager.BuildObject(TypesManager.Instance.GetByKey<ConstructionType>(construction), map, new WorldPosition(center.x + dx, center.y), 0);
		}

		[Fact]
		public void CartsCarryItemsAlongARailFromOneStorageToAnother()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var source = Build(map, "storage", 5);
			var target = Build(map, "storage", 12);
			Assert.NotNull(source); Assert.NotNull(target); Assert.NotNull(source.GetComponentOfType<MapObjectComponentStorage>());
			var scrap = TypesManager.Instance.GetByKey<ItemType>("scrap");
			source.GetComponentOfType<MapObjectComponentStorage>().AddItemToStorage(scrap, 3);
			bool firstX = true;
			var path = RoadBuilder.GetRailPositionsToBuild(source.CenterPosition.ToGridPosition(), target.CenterPosition.ToGridPosition(), ref firstX);

			int built = new RoadBuilder(map, SystemsManager.Instance.BuildManager).BuildRails(path, TypesManager.Instance.GetByKey<ConstructionType>("rail"));
			map.TransportSystem.InputOutputManager.AddSlot(source, path.First(p => !source.Positions.Contains(p)), null, true);
			NewGame.RunFrames(30 * 30);

			Assert.True(built > 0);
			Assert.Equal(0, source.GetComponentOfType<MapObjectComponentStorage>().TotalInventory.GetItemCount(scrap));
			Assert.Equal(3, target.GetComponentOfType<MapObjectComponentStorage>().TotalInventory.GetItemCount(scrap));
		}

		[Fact]
		public void AHarvesterGathersScrapFromAHeapAndCartsBringItToStorage()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var harvester = Build(map, "scrapper", 5);
			var heapType = TypesManager.Instance.GetByKey<MapObjectType>("scrapheap");
			var heap = map.ObjectsManager.AddObject(heapType.CreateObjectState(new WorldPosition(harvester.CenterPosition.x, harvester.CenterPosition.y + 2), 0));
			var target = Build(map, "storage", 12);
			bool firstX = true;
			var path = RoadBuilder.GetRailPositionsToBuild(harvester.CenterPosition.ToGridPosition(), target.CenterPosition.ToGridPosition(), ref firstX);
			new RoadBuilder(map, SystemsManager.Instance.BuildManager).BuildRails(path, TypesManager.Instance.GetByKey<ConstructionType>("rail"));
			NewGame.RunFrames(30 * 60);

			var scrap = TypesManager.Instance.GetByKey<ItemType>("scrap");
			var gathered = target.GetComponentOfType<MapObjectComponentStorage>().TotalInventory.GetItemCount(scrap);
			Assert.True(gathered > 0);
			Assert.Equal(5 - gathered, heap.GetComponentOfType<MapObjectComponentResource>().Remaining + harvester.GetComponentOfType<MapObjectComponentResourceHarvester>().OutputInventory.GetItemCount(scrap));
		}
	}
}
