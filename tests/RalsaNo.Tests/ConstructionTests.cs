using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ConstructionTests
	{
		[Fact]
		public void AShackStandsAfterItIsBuilt()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");
			Assert.Equal(-1, shack.MaxAmount);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 30);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			Assert.True(SystemsManager.Instance.BuildManager.IsMatchBuildLimits(shack, map, new WorldPosition(center.x + 4, center.y), 0, true, out string why), why);
			var obj = SystemsManager.Instance.BuildManager.BuildObject(shack, map, new WorldPosition(center.x + 4, center.y), 0);
			NewGame.RunFrames(5);
			Assert.NotNull(obj);
			Assert.Contains(obj, map.MapObjects);
			Assert.Equal(10, GameUtils.GetSharedItemCount("funds"));
		}
	}
}
