/*
 * Tests moving the city to a new map through DestinationSelectWindowScript's static methods.
 * Terrain captures a map's layout as a string, and TerrainObjects counts the scene objects named
 * Terrains. Each test compares these values, and the map manager's counters, before and after the
 * move. A destination at or below the world difficulty loads directly, while a harder one waits
 * for a yes/no confirmation.
 */
using System.Linq;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class TravelTests
	{
		private static string Terrain(MapInstance map)
		{
			// Concatenates the first letter of each tile's terrain key, column by column, so a 2x2
			// map gives four characters and two maps of one size compare tile by tile.
			return string.Concat(Enumerable.Range(0, map.Size.x).SelectMany(x => Enumerable.Range(0, map.Size.y).Select(y => map.GetTerrainIntile(x, y).Key[0])));
		}

		private static int TerrainObjects()
		{
			return Object.FindObjectsOfType<Transform>().Count(t => t.name == "Terrains");
		}

		[Fact]
		public void TravellingToADestinationTakesTheCityToANewMap()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var building = WorldSetup.Build(map, "archeologist");
			var terrain = Terrain(map);
			int terrainObjects = TerrainObjects();
			var expeditions = map.ExpeditionManager;
			var mapManager = SystemsManager.Instance.MapManager;

			// The destination window's slabs call this with the option picked.
			var destination = DestinationSelectWindowScript.GetRandomDestOptions(out _).First(o => o.mapDifficulty <= mapManager.WorldDifficulty);
			DestinationSelectWindowScript.LoadNewMap(destination, true);
			NewGame.RunFrames(3);

			Assert.Equal(1, mapManager.MapNumber);
			// The same MapInstance object stays current and keeps its buildings; only its terrain
			// and expedition manager are replaced.
			Assert.Same(map, MapInstance.CurrentMap);
			Assert.Contains(building, map.MapObjects);
			Assert.Contains(map.MapObjects, o => o.Type.Key == "commandcenter");
			Assert.NotEqual(terrain, Terrain(map));
			Assert.NotSame(expeditions, map.ExpeditionManager);
			Assert.NotEmpty(map.ExpeditionManager.Options);
			// The old map's terrains leave with its view.
			Assert.Equal(terrainObjects, TerrainObjects());
		}

		[Fact]
		public void AHarderDestinationWaitsForConfirmationAndRaisesTheWorldDifficulty()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var mapManager = SystemsManager.Instance.MapManager;
			// First throws if no offered destination is harder than the current world difficulty.
			var destination = DestinationSelectWindowScript.GetRandomDestOptions(out _).First(o => o.mapDifficulty > mapManager.WorldDifficulty);

			DestinationSelectWindowScript.LoadNewMap(destination, true);
			NewGame.RunFrames(1);
			// After a frame the map number is still 0, because the load is waiting for
			// confirmation.
			Assert.Equal(0, mapManager.MapNumber);

			WorldSetup.Click(Object.FindObjectsOfType<YesNoWindowScript>().SelectMany(w => w.GetComponentsInChildren<Button>()).First(b => b.name == "yesButton"));
			// Clicking yes loads the map and raises the world difficulty to the destination's.
			Assert.Equal(1, mapManager.MapNumber);
			Assert.Equal(destination.mapDifficulty, mapManager.WorldDifficulty);
		}
	}
}
