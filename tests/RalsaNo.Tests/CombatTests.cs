/*
 * Each test starts a new game with Defence.Start, spawns a raid, runs frames through
 * Defence.RunUntil until a condition holds or a frame limit is reached, then checks the map. The
 * environment is disposed by the using declaration when each test ends.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class CombatTests
	{
		[Fact]
		public void ATurretShootsTheRaidersDeadAndTheRaidIsDefeated()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			// Fog of war is turned off as the debug tools do, so every raider is shown at once.
			SystemsManager.Instance.debugTools.SetRemoveFogOfWar(true);
			var turret = Defence.Build(map, "turret");
			// The raid spawns on the tile beside the turret that lies away from the command
			// center, so the raiders come within its reach.
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 1f, Defence.SpawnTileNear(map, turret));
			Assert.NotEmpty(Defence.Raiders(map));

			// RunUntil returns false if 600 frames pass with raiders still on the map.
			Assert.True(Defence.RunUntil(() => Defence.Raiders(map).Length == 0, 600));

			Assert.Equal(0, map.EnemyRaidSystem.CurrentActiveWaves);
			Assert.Contains(turret, map.MapObjects);
		}

		[Fact]
		public void RaidersDestroyABuildingWhichLeavesDebris()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			var shack = Defence.Build(map, "shack");
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 3f, Defence.SpawnTileNear(map, shack));

			Assert.True(Defence.RunUntil(() => !map.MapObjects.Contains(shack), 900));
			NewGame.RunFrames(1);

			// Single fails if no debris of this type, or more than one, is on the map.
			var debris = map.MapObjects.Single(o => o.Type.Key == "player-debris-2x2");
			Assert.Equal(shack.CenterPosition, debris.CenterPosition);
			Assert.Equal("shack", debris.GetComponentOfType<MapObjectComponentPlayerDebris>().Construction.Key);
			// The shack's recipe is kept for the rebuild.
			var debrisState = debris._GetState().components.OfType<RalsaNo.State.MapObjectComponentPlayerDebrisState>().Single();
			Assert.Equal(TypesManager.Instance.GetByKey<ProductionType>("worker").Id, debrisState.productionRecipeId);
		}

		[Fact]
		public void AHitOnARaiderAlreadyKilledThisFrameDoesNothing()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			// Three times the raid's strength, so that the wave holds more than the one raider killed.
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 3f);
			var raider = Defence.Raiders(map).First();
			var attackable = raider.Attackable;

			// The first full-health hit kills and returns true; the second, in the same frame,
			// returns false.
			Assert.True(attackable.TakeDamage(raider.HealthComponent.MaxHealth, null));
			Assert.False(attackable.TakeDamage(raider.HealthComponent.MaxHealth, null));
			// The dead raider leaves the units list only once this frame has run.
			NewGame.RunFrames(1);

			Assert.DoesNotContain(raider, map.UnitsManager.Units);
			// The rest of the wave still lives, so one wave stays active.
			Assert.Equal(1, map.EnemyRaidSystem.CurrentActiveWaves);
		}

		[Fact]
		public void ATurretBuiltBesideRaidersAlreadyAttackingShootsThem()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			SystemsManager.Instance.debugTools.SetRemoveFogOfWar(true);
			map.EnemyRaidSystem.SpawnEnemyRaid(0);
			var raiders = Defence.Raiders(map);
			// Waits until every raider has an attack task before the turret goes up.
			Assert.True(Defence.RunUntil(() => raiders.All(r => r.GetComponentOfType<MapEntityComponentAttackTask>() != null), 1500));

			Defence.Build(map, "turret", raiders[0].CenterPosition);

			Assert.True(Defence.RunUntil(() => Defence.Raiders(map).Length == 0, 600));
		}
	}
}
