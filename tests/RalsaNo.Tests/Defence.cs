using System;
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Shared setup of the raid and combat tests: a new game whose raid spawner stands, the raiders on
	/// the map, and frames run until something happens.
	/// </summary>
	internal static class Defence
	{
		public static MapInstance Start(GameTestEnvironment environment)
		{
			var map = NewGame.Start(environment, 1234);
			Assert.True(RunUntil(() => map.EnemyRaidSystem.SpawnerPositions?.Any() == true, 30));
			return map;
		}

		/// <summary>The enemies that march on the city: those with a raid's AI, not the guards that the map puts on islands.</summary>
		public static Unit[] Raiders(MapInstance map)
		{
			return map.UnitsManager.Units.Where(u => u.Type.IsEnemy && u.GetComponentOfType<UnitComponentRaidAi>() != null).ToArray();
		}

		public static MapObject CommandCenter(MapInstance map)
		{
			return map.MapObjects.First(o => o.Type.Key == "commandcenter");
		}

		/// <summary>
		/// Builds a construction as the player does, paying its costs, at the free place beside the
		/// command center nearest to near (or the first one).
		/// </summary>
		public static MapObject Build(MapInstance map, string construction, WorldPosition near = null)
		{
			var type = TypesManager.Instance.GetByKey<ConstructionType>(construction);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var center = CommandCenter(map).CenterPosition;
			var place = Enumerable.Range(3, 6).SelectMany(d => new[] { new WorldPosition(center.x + d, center.y), new WorldPosition(center.x - d, center.y), new WorldPosition(center.x, center.y + d), new WorldPosition(center.x, center.y - d) })
				.Where(p => SystemsManager.Instance.BuildManager.IsMatchBuildLimits(type, map, p, 0, false, out _))
				.OrderBy(p => near == null ? 0 : MapUtils.GetDistanceSquared(p, near)).First();
			var obj = SystemsManager.Instance.BuildManager.BuildObject(type, map, place, 0);
			Assert.NotNull(obj);
			return obj;
		}

		/// <summary>
		/// The nearest tile beside the object where raiders may spawn, on its side away from the
		/// command center.
		/// </summary>
		public static GridPosition SpawnTileNear(MapInstance map, MapObject obj)
		{
			var blocked = map.BlockedTilesManager.GetOrCreateBlockerMap(TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy-spawn")).blockedTiles;
			var core = CommandCenter(map).CenterPosition;
			return Enumerable.Range(0, map.Size.x).SelectMany(x => Enumerable.Range(0, map.Size.y).Select(y => new GridPosition(x, y)))
				.Where(p => !blocked[p.x, p.y] && !obj.Positions.Contains(p) && MapUtils.GetDistanceSquared(p.ToWorldCenter(), core) > MapUtils.GetDistanceSquared(p.ToWorldCenter(), obj.CenterPosition))
				.OrderBy(p => MapUtils.GetDistanceSquared(p.ToWorldCenter(), obj.CenterPosition)).First();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				NewGame.RunFrames(1);
			}
			return done();
		}

		/// <summary>
		/// Deals each unit its full health, then lets the frame end.
		/// </summary>
		public static void Kill(Unit[] units)
		{
			foreach (var unit in units)
			{
				unit.Attackable.TakeDamage(unit.HealthComponent.MaxHealth, null);
			}
			NewGame.RunFrames(1);
		}

		public static int RaidScore(MapInstance map)
		{
			ScoreManager.Instance.CalculateScore(map, out var perCategory);
			return perCategory["raid-defeated"];
		}
	}
}
