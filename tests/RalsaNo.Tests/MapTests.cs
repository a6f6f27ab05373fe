/*
 * Turns a map's objects into a sorted layout of short names and tiles. It uses this to compare
 * three games, each started in its own environment with seed 1234, 1234 or 98765. Equal seeds must
 * give equal layouts and a different seed a different layout. A second test blocks one tile and
 * checks that a flow field leads around it.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class MapTests
	{
		private static string[] Layout(MapInstance map)
		{
			// Each entry keeps the debug name up to its first dash plus the tile. Sorting makes
			// the comparison independent of list order.
			return map.MapObjects.Select(o => o.DebugName.Split('-')[0] + "@" + (string)o.GridPosition).OrderBy(x => x).ToArray();
		}

		[Fact]
		public void TheSameSeedGeneratesTheSameMap()
		{
			string[] first, again, other;
			// Each environment is disposed before the next game starts, so the runs share no
			// config or statics.
			using (var environment = new GameTestEnvironment())
			{
				first = Layout(NewGame.Start(environment, 1234));
			}
			using (var environment = new GameTestEnvironment())
			{
				again = Layout(NewGame.Start(environment, 1234));
			}
			using (var environment = new GameTestEnvironment())
			{
				other = Layout(NewGame.Start(environment, 98765));
			}

			// NotEmpty prevents two empty layouts from passing as equal.
			Assert.NotEmpty(first);
			Assert.Equal(first, again);
			Assert.NotEqual(first, other);
		}

		[Fact]
		public void AFlowFieldGoesAroundABlockedTile()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var filter = TypesManager.Instance.GetAllEntities<EntityFilterType>().First();
			var blocked = map.BlockedTilesManager.GetOrCreateBlockerMap(filter).blockedTiles;
			int blockerId = map.BlockedTilesManager.GetBlockerMapId(filter);
			// The first tile with a free 5 by 5 block around it is chosen, with a margin of 2 so
			// lookups stay inside the map.
			var centre = Enumerable.Range(2, map.Size.x - 4).SelectMany(x => Enumerable.Range(2, map.Size.y - 4).Select(y => new GridPosition(x, y)))
				.First(p => Enumerable.Range(-2, 5).All(dx => Enumerable.Range(-2, 5).All(dy => !blocked[p.x + dx, p.y + dy])));
			blocked[centre.x, centre.y] = true;

			// The flow field's target is the tile just west of the blocked centre.
			var field = FlowField.CreateFlowField(map, blockerId, new[] { new GridPosition(centre.x - 1, centre.y) });

			// The tile north of the target is one straight step away, so its distance is 1.
			Assert.Equal(1f, field.GetDistance(centre.x - 1, centre.y + 1), 2);
			// East of the blocked centre, the straight line to the target would be 2. Going around
			// the blocked tile makes the path longer than that.
			Assert.True(field.GetDistance(centre.x + 1, centre.y) > 2f);
		}
	}
}
