using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class MissionTests
	{
		[Fact]
		public void TheFirstMissionStartsAndItsObjectiveCompletesWhenItsBuildingStands()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			var mission = Assert.Single(missions.ActiveMissions, m => m.IsStartingMission);
			var objective = mission.Objectives.Single();
			Assert.False(missions.IsObjectiveComplete(mission, objective.Key));

			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");
			PlayerCharacter.Instance.Inventory.AddItem("funds", 30);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			Assert.NotNull(SystemsManager.Instance.BuildManager.BuildObject(shack, map, new WorldPosition(center.x + 4, center.y), 0));
			NewGame.RunFrames(5);

			Assert.True(missions.IsObjectiveComplete(mission, objective.Key));
		}
	}
}
