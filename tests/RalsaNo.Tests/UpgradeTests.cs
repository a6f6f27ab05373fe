using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class UpgradeTests
	{
		private static MapObject BuildShack(MapInstance map)
		{
			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");
			PlayerCharacter.Instance.Inventory.AddItem("funds", 20);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			var obj = SystemsManager.Instance.BuildManager.BuildObject(shack, map, new WorldPosition(center.x + 4, center.y), 0);
			NewGame.RunFrames(5);
			return obj;
		}

		[Fact]
		public void ABuildingUpgradeIsPaidAndOwned()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = BuildShack(map);
			var upgrade = TypesManager.Instance.GetByKey<BuildingUpgradeType>("shack-insulation");
			PlayerCharacter.Instance.Inventory.AddItem("upgradeparts", 2);

			Assert.True(map.UpgradesManager.PurchaseUpgrade(upgrade, shack));

			Assert.True(map.UpgradesManager.IsUpgradeOwned(upgrade, shack));
			Assert.Equal(new[] { upgrade }, map.UpgradesManager.GetOwnedUpgrades(shack));
			Assert.Equal(1, GameUtils.GetSharedItemCount("upgradeparts"));
		}
	}
}
