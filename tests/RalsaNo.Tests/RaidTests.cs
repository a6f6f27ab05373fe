/*
 * Tests enemy raids on the Defence map. One test covers the warning that comes before a spawn, one
 * the march of raiders toward the command center, and one how waves are counted. Raids are either
 * waited for through Defence.RunUntil with a frame limit, or spawned directly with SpawnEnemyRaid.
 * Raiders are found afresh through Defence.Raiders.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class RaidTests
	{
		[Fact]
		public void APlannedRaidIsWarnedOfAndThenSpawnsAtASpawner()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			// The flag is set before waiting, so the planned raid is awaited as if the tutorial is
			// done.
			SystemsManager.Instance.GameState.tutorialFinished = true;

			// RunUntil returns false if the condition has not held within 1000 tries, which fails
			// the assert rather than hanging.
			Assert.True(Defence.RunUntil(() => map.EnemyRaidSystem.HasRaidWarning, 1000));
			Assert.Empty(Defence.Raiders(map));
			Assert.True(Defence.RunUntil(() => map.EnemyRaidSystem.CurrentActiveWaves == 1, 1000));

			var spawner = map.EnemyRaidSystem.SpawnerPositions.Single();
			Assert.NotEmpty(Defence.Raiders(map));
			// A squared distance under 25 means every raider is within 5 units of the single
			// spawner's center.
			Assert.All(Defence.Raiders(map), r => Assert.True(MapUtils.GetDistanceSquared(r.CenterPosition, spawner.ToWorldCenter()) < 25));
			Assert.False(map.EnemyRaidSystem.HasRaidWarning);
		}

		[Fact]
		public void RaidersMarchOnTheCommandCenterAsOneGroup()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			var target = Defence.CommandCenter(map).CenterPosition;
			// Raiders walk around water, so their way to the command center is measured over land.
			var filter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
			map.BlockedTilesManager.GetOrCreateBlockerMap(filter);
			// The flow field is seeded from the command center's tile. GetDistance then gives each
			// tile's distance to it over tiles not blocked for enemies.
			var field = FlowField.CreateFlowField(map, map.BlockedTilesManager.GetBlockerMapId(filter), new[] { target.ToGridPosition() });
			map.EnemyRaidSystem.SpawnEnemyRaid(0);
			var raiders = Defence.Raiders(map);
			// The distances are captured in the same order as raiders, so they can be compared
			// index by index after the march.
			var before = raiders.Select(r => field.GetDistance(r.CenterPosition.ToGridPosition().x, r.CenterPosition.ToGridPosition().y)).ToArray();

			NewGame.RunFrames(90);

			Assert.Equal(1, map.EnemyRaidSystem.CurrentActiveWaves);
			Assert.Single(raiders.Select(r => r.GetComponentOfType<UnitComponentRaidAi>().GroupId).Distinct());
			// Every raider must have got strictly closer over land. Standing still or detouring
			// away fails the test.
			Assert.All(raiders.Select((r, i) => before[i] - field.GetDistance(r.CenterPosition.ToGridPosition().x, r.CenterPosition.ToGridPosition().y)), d => Assert.True(d > 0));
		}

		[Fact]
		public void ARaidCountsAsDefeatedOnlyWhenItsLastWaveFalls()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			map.EnemyRaidSystem.SpawnEnemyRaid(0);
			var firstWave = Defence.Raiders(map);
			map.EnemyRaidSystem.SpawnEnemyRaid(0);
			// Except removes the raiders that already existed, which leaves only those spawned by
			// the second call.
			var secondWave = Defence.Raiders(map).Except(firstWave).ToArray();
			Assert.Equal(2, map.EnemyRaidSystem.CurrentActiveWaves);

			Defence.Kill(firstWave);
			Assert.Equal(1, map.EnemyRaidSystem.CurrentActiveWaves);
			// Killing one wave while another is active gives no score yet.
			Assert.Equal(0, Defence.RaidScore(map));

			Defence.Kill(secondWave);
			Assert.Equal(0, map.EnemyRaidSystem.CurrentActiveWaves);
			Assert.True(Defence.RaidScore(map) > 0);
		}
	}
}
