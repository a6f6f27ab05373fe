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
			var build = SystemsManager.Instance.BuildManager;
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			var place = Enumerable.Range(3, 20).SelectMany(d => new[] { new WorldPosition(center.x + d, center.y), new WorldPosition(center.x - d, center.y), new WorldPosition(center.x, center.y + d), new WorldPosition(center.x, center.y - d) })
				.First(p => build.IsMatchBuildLimits(shack, map, p, 0, true, out _));
			var obj = build.BuildObject(shack, map, place, 0);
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
