/*
 * Covers the grid rules the map is built on: footprints of rotated objects, conversions between
 * tiles, world points and written form, direction indices, flow-field distances near blocked
 * tiles, the unit position index after a move, and loading a state saved under older assembly
 * names. The geometry tests need no environment. The map tests start a seeded game. A private
 * SerializationBinder writes type names the way the older build did. That lets the test check that
 * VersionDeserializationBinder maps them back to the current types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using Xunit;

namespace RalsaNo.Tests
{
	public class GridRulesTests
	{
		/// <summary>Writes the game's types under the names an older build gave them, as its saves hold.</summary>
		private class OldBuildNames : SerializationBinder
		{
			/// <summary>
			/// The full names of the game and core assemblies are captured once, so Rename can swap
			/// them wherever they appear.
			/// </summary>
			private static readonly string game = typeof(SaveData).Assembly.FullName, core = typeof(object).Assembly.FullName;

			/// <summary>
			/// Both names are rewritten because a generic type's full name embeds the assemblies of
			/// its type arguments, for example the Queue of GridPosition in the cart state.
			/// </summary>
			public override void BindToName(Type type, out string assemblyName, out string typeName)
			{
				assemblyName = Rename(type.Assembly.FullName);
				typeName = Rename(type.FullName);
			}

			/// <summary>
			/// Returning null makes the formatter fall back to its default type lookup. This binder
			/// is only used for writing.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) => null;

			private static string Rename(string name)
			{
				// Replace swaps substrings, so each occurrence inside a longer or generic name is
				// rewritten.
				return name.Replace(game, "Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")
					.Replace(core, "mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
			}
		}

		[Fact]
		public void ARotatedTwoByOneCoversTheTilesItsSavedCentreRebuilds()
		{
			var size = new GridPosition(2, 1);
			// The 2 by 1 object is centred at (5.5, 5.5) and snapped, once with rotation 1 and
			// once with rotation 2.
			var upright = new MapObjectPositionCalc(new WorldPosition(5.5f, 5.5f), size, 1, true);
			var flat = new MapObjectPositionCalc(new WorldPosition(5.5f, 5.5f), size, 2, true);

			// Rotation 1 stands the object upright over (5,5) and (5,6). Rotation 2 lays it flat
			// over (5,5) and (6,5).
			Assert.Equal(new[] { new GridPosition(5, 5), new GridPosition(5, 6) }, upright.gridPositions);
			Assert.Equal(new[] { new GridPosition(5, 5), new GridPosition(6, 5) }, flat.gridPositions);
			// A placed object keeps the snapped centre and rebuilds its footprint from it unsnapped.
			Assert.Equal(upright.gridPositions, new MapObjectPositionCalc(upright.center, size, 3, false).gridPositions);
			// The footprint tile closest to (9,0) is (5,5). The one closest to (0,9) is (5,6).
			Assert.Equal(new GridPosition(5, 5), upright.GetClosestPosition(9, 0));
			Assert.Equal(new GridPosition(5, 6), upright.GetClosestPosition(0, 9));
		}

		[Fact]
		public void TilesSurviveTheTripToWorldPointsAndTheirWrittenForm()
		{
			foreach (var tile in new[] { new GridPosition(3, 7), new GridPosition(-2, -5), new GridPosition(0, -1) })
			{
				// The negative tiles check that the conversion back to a tile rounds downward
				// below zero, so (-2,-5) stays (-2,-5).
				Assert.Equal(tile, tile.ToWorldCenter().ToGridPosition());
				Assert.Equal(tile, tile.ToWorldPosition().ToGridPosition());
				// A tile's top-right corner already falls in the tile one step up and right, so it
				// maps to tile plus One.
				Assert.Equal(tile + GridPosition.One, tile.ToWorldTopRight().ToGridPosition());
				// Casting a tile to string gives the form that ParseConfigValue reads back.
				Assert.Equal(tile, ConfigUtils.ParseConfigValue<GridPosition>((string)tile));
			}
			// A null tile writes as the text "null".
			Assert.Equal("null", (string)(GridPosition)null);
		}

		[Fact]
		public void ADirectionIndexLeadsToTheNeighbourAndBackTheOppositeWay()
		{
			var tile = new GridPosition(4, 4);
			// MapSearcher.Up leads to y+1, and index 1 leads to x+1.
			Assert.Equal(new GridPosition(4, 5), tile.GetPositionFromDirectionIndex(MapSearcher.Up));
			Assert.Equal(new GridPosition(5, 4), tile.GetPositionFromDirectionIndex(1));
			for (int dir = 0; dir < 4; dir++)
			{
				var neighbour = tile.GetPositionFromDirectionIndex(dir);
				Assert.Equal(dir, tile.GetConnectedDirectionFromPositions(neighbour));
				// The way back is two steps round, so a neighbour reached by direction 1 sees the
				// tile in direction 3.
				Assert.Equal((dir + 2) % 4, neighbour.GetConnectedDirectionFromPositions(tile));
			}
			// The tile given for index 4 is none of the four neighbours, so the connection lookup
			// returns -1.
			Assert.Equal(-1, tile.GetConnectedDirectionFromPositions(tile.GetPositionFromDirectionIndex(4)));
			var straight = new ConnectionDirections(0, 2);
			Assert.True(straight[0] && straight[2] && !straight[1] && straight.ConnectionsCount == 2);
			// Removing directions 2 and 3 from {0, 2} leaves only 0. The absent 3 is ignored, so
			// the count is 1.
			Assert.Equal(1, straight.Remove(new ConnectionDirections(2, 3)).ConnectionsCount);
		}

		[Fact]
		public void AFlowFieldCutsNoCornerOfABlockedTile()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var filter = TypesManager.Instance.GetAllEntities<EntityFilterType>().First();
			var blocked = map.BlockedTilesManager.GetOrCreateBlockerMap(filter).blockedTiles;
			int blockerId = map.BlockedTilesManager.GetBlockerMapId(filter);
			// The search takes the first tile with a free 7 by 7 block around it. The margin of 3
			// keeps every blocked lookup inside the map.
			var c = Enumerable.Range(3, map.Size.x - 6).SelectMany(x => Enumerable.Range(3, map.Size.y - 6).Select(y => new GridPosition(x, y)))
				.First(p => Enumerable.Range(-3, 7).All(dx => Enumerable.Range(-3, 7).All(dy => !blocked[p.x + dx, p.y + dy])));
			// Blocking the east and north neighbours of c sets up both corner cases below.
			blocked[c.x + 1, c.y] = true;
			blocked[c.x, c.y + 1] = true;

			var field = FlowField.CreateFlowField(map, blockerId, new[] { c });

			// The south-west diagonal has both of its sides free, so the distance is one diagonal
			// step, about 1.41.
			Assert.Equal(1.41f, field.GetDistance(c.x - 1, c.y - 1), 2);
			// The direct diagonal to (c+1, c-1) would pass the blocked corner at (c+1, c). The
			// path goes through (c, c-1) instead, which gives 1 + 1 = 2.
			Assert.Equal(2f, field.GetDistance(c.x + 1, c.y - 1), 2);
			// Both sides of the north-east diagonal are blocked, so the path must go round and its
			// length exceeds 3.
			Assert.True(field.GetDistance(c.x + 1, c.y + 1) > 3f);
			// The direction must not be the plain diagonal (-1,-1) back through the two blocked
			// tiles.
			Assert.NotEqual(new WorldPosition(-1, -1), field.GetDirection(c.x + 1, c.y + 1));
		}

		[Fact]
		public void AMovedRaiderIsFoundAtItsNewPlaceOnly()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			map.EnemyRaidSystem.SpawnEnemyRaid(0);
			var raider = Defence.Raiders(map).First();
			var positions = map.UnitsManager.UnitPositionManager;
			var from = raider.CenterPosition;
			// The target sits 3.5 from the corner on the other half of the map in each axis, so it
			// lies far from the raider's start.
			var to = new WorldPosition(from.x > map.Size.x / 2 ? 3.5f : map.Size.x - 3.5f, from.y > map.Size.y / 2 ? 3.5f : map.Size.y - 3.5f);

			raider.SetPosition(to);

			Assert.Contains(raider, positions.GetUnitsInRange(to, 1f, UnitPositionManager.UnitOwner.Enemy));
			Assert.Contains(raider, positions.GetUnitsInGrid(to.ToGridPositionStruct(), UnitPositionManager.UnitOwner.Enemy));
			// No raider within 2 of the old spot means the index dropped the old entry.
			Assert.DoesNotContain(raider, positions.GetUnitsInRange(from, 2f, UnitPositionManager.UnitOwner.Enemy));
			// The owner filter keeps the enemy raider out of the player's units.
			Assert.DoesNotContain(raider, positions.GetUnitsInRange(to, 1f, UnitPositionManager.UnitOwner.Player));
		}

		[Fact]
		public void AStateWrittenByAnOlderBuildLoadsThroughTheVersionBinder()
		{
			var path = new Queue<GridPosition>(new[] { new GridPosition(3, 4), new GridPosition(3, 5) });
			// The cart state holds a two-tile path starting at (3,4) and a start point of (3.5,
			// 4.5).
			var cart = new TransportSystemCartState(7, null, new WorldPosition(3.5f, 4.5f), path, null, null);
			var stream = new MemoryStream();
			new BinaryFormatter { Binder = new OldBuildNames() }.Serialize(stream, cart);
			// The stream is rewound so the read starts at the first written byte.
			stream.Position = 0;

			var loaded = (TransportSystemCartState)new BinaryFormatter { Binder = new VersionDeserializationBinder() }.Deserialize(stream);

			Assert.Equal(path, loaded.path);
			// The loaded source position must be (3,4), which is both the first path tile and the
			// tile under (3.5, 4.5).
			Assert.Equal(new GridPosition(3, 4), loaded.currentSourcePosition);
			Assert.Equal(new WorldPosition(3.5f, 4.5f), loaded.moveStartWorldPosition);
		}
	}
}
