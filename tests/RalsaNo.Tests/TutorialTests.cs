/*
 * The raid-spawner tutorial is checked to become active only once the player stands near a
 * spawner.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class TutorialTests
	{
		[Fact]
		public void TheRaidSpawnerTutorialShowsWhenThePlayerWalksNearASpawner()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			var tutorial = TypesManager.Instance.GetByKey<MissionType>("raid-spawners");
			var spawner = map.EnemyRaidSystem.SpawnerPositions.First();
			Assert.DoesNotContain(tutorial, missions.ActiveMissions);

			// The player is placed 5 tiles to the right of the first spawner, and two frames are
			// enough for the mission to start.
			PlayerCharacter.Instance.SetPosition(new GridPosition(spawner.x + 5, spawner.y).ToWorldCenter());
			NewGame.RunFrames(2);

			Assert.Contains(tutorial, missions.ActiveMissions);
		}
	}
}
