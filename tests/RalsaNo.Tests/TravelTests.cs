/*
 * Checks travel to a new map through DestinationSelectWindowScript.LoadNewMap in a seed 1234 game.
 * The map instance, its buildings and command centre stay, while the terrain and expedition
 * manager are replaced. A harder destination waits for a yes click before it raises the world
 * difficulty. A rail built before the trip is drawn only by the new map view. Terrain and
 * TerrainObjects take snapshots before and after the trip for comparison.
 */
using System.Linq;
using Infrastructure;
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
			// Joins the first letter of each tile's terrain key, x outer then y. A 2 by 2 map
			// reads (0,0), (0,1), (1,0), (1,1).
			return string.Concat(Enumerable.Range(0, map.Size.x).SelectMany(x => Enumerable.Range(0, map.Size.y).Select(y => map.GetTerrainIntile(x, y).Key[0])));
		}

		private static int TerrainObjects()
		{
			// FindObjectsOfType counts only active objects named Terrains.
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

			// MapNumber goes from 0 to 1 on arrival.
			Assert.Equal(1, mapManager.MapNumber);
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
			// First throws if none of the random options is harder.
			var destination = DestinationSelectWindowScript.GetRandomDestOptions(out _).First(o => o.mapDifficulty > mapManager.WorldDifficulty);

			DestinationSelectWindowScript.LoadNewMap(destination, true);
			NewGame.RunFrames(1);
			// Before the yes click, the trip has not happened.
			Assert.Equal(0, mapManager.MapNumber);

			// WorldSetup.Click runs a frame, so the trip is done by the next assert.
			WorldSetup.Click(Object.FindObjectsOfType<YesNoWindowScript>().SelectMany(w => w.GetComponentsInChildren<Button>()).First(b => b.name == "yesButton"));
			Assert.Equal(1, mapManager.MapNumber);
			Assert.Equal(destination.mapDifficulty, mapManager.WorldDifficulty);
		}

		[Fact]
		public void ARailThatTravelsWithTheCityIsDrawnByTheNewMapViewAlone()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition.ToGridPosition();
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			bool firstX = true;
			// firstX is passed by ref, so the call may change it.
			var path = RoadBuilder.GetRailPositionsToBuild(new GridPosition(center.x + 2, center.y - 3), new GridPosition(center.x + 4, center.y - 3), ref firstX);
			// A count above zero means at least one rail tile was built.
			Assert.True(new RoadBuilder(map, SystemsManager.Instance.BuildManager).BuildRails(path, TypesManager.Instance.GetByKey<ConstructionType>("roadtile")) > 0);
			NewGame.RunFrames(1);
			var mapManager = SystemsManager.Instance.MapManager;
			DestinationSelectWindowScript.LoadNewMap(DestinationSelectWindowScript.GetRandomDestOptions(out _).First(o => o.mapDifficulty <= mapManager.WorldDifficulty), true);
			NewGame.RunFrames(3);

			var rail = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentTransport>().First();
			// Moves the transport's destination one cell up in y, which makes the map view redraw
			// its direction markers.
			rail.SetDestination(new GridPosition(rail.NodePosition.x, rail.NodePosition.y + 1));

			// The new map view draws the change; the old one, destroyed with the old map, makes no markers.
			var markers = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("RoadDirection ")).ToArray();
			Assert.NotEmpty(markers);
			// Each marker must have a live parent, using Unity's bool conversion.
			Assert.All(markers, t => Assert.True(t.parent));
		}
	}
}
