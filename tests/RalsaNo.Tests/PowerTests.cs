/*
 * Checks the power network and battery storage on a seeded new game. Each power test builds
 * structures at fixed offsets from the command center through Build, which skips build rules. It
 * then lets a few frames run and reads the outcome from each building's power component and the
 * map's disable system. The battery test instead reads how much of a power delivery the shared
 * storage keeps.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class PowerTests
	{
		private static MapObject Build(MapInstance map, string construction, WorldPosition at)
		{
			// Passes ignoreBuildRules so each building lands exactly at the offset the test picks,
			// with rotation 0, whatever the placement rules would allow.
			return SystemsManager.Instance.BuildManager.BuildObject(TypesManager.Instance.GetByKey<ConstructionType>(construction), map, at, 0, ignoreBuildRules: true);
		}

		[Fact]
		public void APylonCarriesPowerFromThePlantToAWorkshopBeyondThePlantsRange()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			var plant = Build(map, "powerplant", new WorldPosition(center.x + 5, center.y));
			// The pylon sits 3 tiles east of the plant, between the plant and the near workshop at
			// 7 tiles east.
			Build(map, "pylon", new WorldPosition(plant.CenterPosition.x + 3, plant.CenterPosition.y));
			var near = Build(map, "workshop", new WorldPosition(plant.CenterPosition.x + 7, plant.CenterPosition.y));
			// This workshop is 8 tiles north of the near one, so it lies well off the row that
			// holds the plant and pylon, and the asserts expect it to get no power.
			var far = Build(map, "workshop", new WorldPosition(plant.CenterPosition.x + 7, plant.CenterPosition.y + 8));
			// Connections and the enabled state are read only after frames run, because they come
			// from the per-frame update rather than from BuildObject itself.
			NewGame.RunFrames(3);

			Assert.True(near.GetComponentOfType<MapObjectComponentNeedsPower>().IsConnectedToPower);
			Assert.True(map.DisableSystem.IsObjectEnabled(near));
			Assert.False(far.GetComponentOfType<MapObjectComponentNeedsPower>().IsConnectedToPower);
			Assert.False(map.DisableSystem.IsObjectEnabled(far));
		}

		[Fact]
		public void RemovingThePylonCutsTheWorkshopOffAndDisablesIt()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			var plant = Build(map, "powerplant", new WorldPosition(center.x + 5, center.y));
			var pylon = Build(map, "pylon", new WorldPosition(plant.CenterPosition.x + 3, plant.CenterPosition.y));
			var workshop = Build(map, "workshop", new WorldPosition(plant.CenterPosition.x + 7, plant.CenterPosition.y));
			NewGame.RunFrames(3);
			map.ObjectsManager.RemoveObject(pylon);
			NewGame.RunFrames(3);

			Assert.False(workshop.GetComponentOfType<MapObjectComponentNeedsPower>().IsConnectedToPower);
			Assert.False(map.DisableSystem.IsObjectEnabled(workshop));
		}

		[Fact]
		public void ABatteryRaisesHowMuchPowerTheCityKeeps()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var power = TypesManager.Instance.GetByKey<ItemType>("power");
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			// GiveItems returns how much of the 40 was kept. The asserts below show it is capped
			// by storage: 20 kept with no battery, then 30 of a second 40 kept with the battery,
			// for 50 in all.
			int keptBefore = GameUtils.GiveItems(null, power, 40);
			var battery = Build(map, "battery", new WorldPosition(center.x + 5, center.y));
			NewGame.RunFrames(2);
			int keptAfter = GameUtils.GiveItems(null, power, 40);

			Assert.Equal(20, keptBefore);
			Assert.Equal(30, keptAfter);
			Assert.Equal(50, GameUtils.GetSharedItemCount(power));
			map.ObjectsManager.RemoveObject(battery);
			NewGame.RunFrames(2);
			// Removing the battery drops the stored power from 50 back to the 20 that fits without
			// it.
			Assert.Equal(20, GameUtils.GetSharedItemCount(power));
		}
	}
}
