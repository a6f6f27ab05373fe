/*
 * A workshop built away from power is checked to stay unconnected and disabled.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class UnpoweredBuildingTests
	{
		[Fact]
		public void AWorkshopBuiltAloneAwayFromPowerStandsDisabled()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			NewGame.RunFrames(3);
			// 12 units right of the command centre and without ignoreBuildRules, so the normal
			// build rules apply, with frames run before and after.
			var workshop = SystemsManager.Instance.BuildManager.BuildObject(TypesManager.Instance.GetByKey<ConstructionType>("workshop"), map, new WorldPosition(center.x + 12, center.y), 0);
			NewGame.RunFrames(3);

			Assert.False(workshop.GetComponentOfType<MapObjectComponentNeedsPower>().IsConnectedToPower);
			Assert.False(map.DisableSystem.IsObjectEnabled(workshop));
		}
	}
}
