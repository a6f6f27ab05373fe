/*
 * Uses Defence's seeded game, where a raid spawner already stands, to drive each piece through
 * play. Raiders are spawned, placed or summoned by debug tools, frames are run, and then the map,
 * health, status effects, modifiers or game state are checked.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// The defences and enemies that Data adds beside the turret and the raid: the trap, the win
	/// shield, the mini raid and the debug tools' script player.
	/// </summary>
	public class DefenceContentTests
	{
		[Fact]
		public void ARaiderSteppingOnATrapSetsItOffHurtingAndSlowingTheRaidersAround()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			var trap = Defence.Build(map, "trap");
			// Spawns the raid at the nearest allowed tile beside the trap, on its side away from
			// the command center.
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 1f, Defence.SpawnTileNear(map, trap));
			var raider = Defence.Raiders(map).First();
			// The speed multiplier on a base of 1 before the trap goes off, kept to compare with
			// afterwards.
			var speed = StatModifiersManager.Instance.ApplyModifiers(1f, raider, "speed");

			// The raid may spawn the raider on the trap's own tile, so it walks up from the tile beside it.
			raider.SetPosition(new WorldPosition(trap.CenterPosition.x + 1, trap.CenterPosition.y));
			// This move onto the trap's center is the step that sets it off.
			raider.SetPosition(trap.CenterPosition);
			NewGame.RunFrames(3);

			// The trap is used up and leaves the map.
			Assert.DoesNotContain(trap, map.MapObjects);
			Assert.True(raider.HealthComponent.Health < raider.HealthComponent.MaxHealth);
			Assert.Contains(SystemsManager.Instance.StatusEffectsSystem.GetActiveEffectsForEntity(raider), e => e.Key == "slowed");
			Assert.True(StatModifiersManager.Instance.ApplyModifiers(1f, raider, "speed") < speed);
		}

		[Fact]
		public void AWinShieldLeftToChargeWinsTheGame()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			var shield = Defence.Build(map, "win-shield").GetComponentOfType<MapObjectComponentWinShield>();

			// Allows up to 1600 frames for the shield to charge and win the game.
			Assert.True(Defence.RunUntil(() => SystemsManager.Instance.GameState.gameWon, 1600));

			// Progress is a fraction and is full at 1.
			Assert.Equal(1f, shield.Progress);
		}

		[Fact]
		public void AMiniRaidSendsEnemiesOfTheBiomesSetFromASpawner()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);

			SystemsManager.Instance.debugTools.SpawnMiniRaid();

			// Single requires the map to have exactly one spawner.
			var spawner = map.EnemyRaidSystem.SpawnerPositions.Single();
			Assert.NotEmpty(Defence.Raiders(map));
			Assert.All(Defence.Raiders(map), r => Assert.Equal("guard", r.Type.Key));
			Assert.All(Defence.Raiders(map), r => Assert.NotNull(r.GetComponentOfType<UnitComponentRaidAi>()));
			// Each raider stands within 5 tiles of the spawner, checked as a squared distance
			// under 25.
			Assert.All(Defence.Raiders(map), r => Assert.True(MapUtils.GetDistanceSquared(r.CenterPosition, spawner.ToWorldCenter()) < 25));
		}

		[Fact]
		public void F4WithTheDebugToolsOnPlaysTheDefaultScriptWhichSendsRaiders()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			DebugSettings.Instance.enableDebugTools = true;

			// The key is held for one frame and then released, as a single press.
			Input.SetKey(KeyCode.F4, true);
			NewGame.RunFrames(1);
			Input.SetKey(KeyCode.F4, false);
			// The script may send raiders only after some frames, so up to 120 frames are run.
			Assert.True(Defence.RunUntil(() => Defence.Raiders(map).Length > 0, 120));

			Assert.All(Defence.Raiders(map), r => Assert.NotNull(r.GetComponentOfType<UnitComponentRaidAi>()));
		}
	}
}
