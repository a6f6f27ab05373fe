/*
 * Each test starts a seeded game or the title scene and drives one feature through player input.
 * The features are the debug tools' object list, a mod's language in the language window, a rail
 * dragged onto water, and the town size reached by building shacks and adding workers. The
 * language test writes its mod under ModUtils.ModsFolder and enables it before the title loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Jobs that join the debug tools' type lists, a mod's language and Data's build rules and city sizes.
	/// </summary>
	public class JoinTests
	{
		[Fact]
		public void AnEntryOfTheDebugToolsObjectListPlacesItsObjectWhereThePlayerClicks()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			// The free spot is found before the list opens, using the shack's construction.
			var spot = BuildEconomy.FreeSpot(map, BuildEconomy.Construction("shack"));

			SystemsManager.Instance.debugTools.AddObject();
			// Object slabs are told apart only by the type key in parentheses at the end of their
			// names.
			SettingsSession.Click(Object.FindObjectsOfType<TextButtonSlabScript>().Single(s => s.name.EndsWith("(shack)")).gameObject);
			BuildEconomy.Click(spot);

			// The clicked world point is converted to its tile, and a shack must stand there.
			Assert.Contains(map.ObjectsManager.GetObjectsInTile(spot.ToGridPosition()), o => o.Type.Key == "shack");
		}

		[Fact]
		public void ALanguageOfAnEnabledModIsListedInTheTitlesLanguageWindowAndPickedShowsItsTexts()
		{
			using var environment = new GameTestEnvironment();
			// The mod needs three files: its title, a language entry for "eo", and a texts file
			// for that language.
			var mod = Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, "Esperanto")).FullName;
			File.WriteAllText(Path.Combine(mod, "ModConfig.json"), "{ title: \"Esperanto\" }");
			File.WriteAllText(Path.Combine(mod, "Languages.json"), "{ languages.entities.eo.name: \"Esperanto\" }");
			File.WriteAllText(Path.Combine(mod, "Texts-eo.json"), "{ windows.langselect.title: \"Elektu lingvon\" }");
			// Single works because the fresh data folder holds only this mod.
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(), true);
			var title = SettingsSession.LoadTitle();

			SettingsSession.Click(SettingsSession.Field<Component>(title, "langButton").gameObject);
			SettingsSession.Click(SettingsSession.Field<LanguageSelectWindowScript>(title, "langWindow").GetComponentsInChildren<TextButtonSlabScript>().Single(b => b.name == "eo").gameObject);
			// Three frames let the language switch and the config reload take hold.
			NewGame.RunFrames(3);

			Assert.Equal("eo", GameConfig.GetLocalizationKey());
			Assert.Equal("Elektu lingvon", TextUtils.GetText("windows.langselect.title"));
		}

		[Fact]
		public void ARailDraggedOntoWaterIsRefused()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var farm = BuildEconomy.Construction("farm");
			// The farm's rotation-0 footprint at a free spot only serves to find several free land
			// tiles that share a row.
			var tiles = new MapObjectPositionCalc(BuildEconomy.FreeSpot(map, farm), farm.ConstructedObject.Size, 0, true).gridPositions;
			var land = tiles[0];
			// The second tile is taken from the first tile's row, so the drag runs straight along
			// x.
			var water = tiles.First(t => t.y == land.y && t.x != land.x);
			map.SetTerrains(new Dictionary<GridPosition, TerrainType> { [water] = TypesManager.Instance.GetByKey<TerrainType>("water") });
			SystemsManager.Instance.BuildManager.ActivateBuildMode(BuildEconomy.Construction("roadtile"));

			Player.Program.Drag(land.ToWorldCenter().ToVector3(), water.ToWorldCenter().ToVector3());

			// Neither tile may hold an object, so the whole drag is refused rather than just its
			// water end.
			Assert.Empty(map.ObjectsManager.GetObjectsInTile(land));
			Assert.Empty(map.ObjectsManager.GetObjectsInTile(water));
		}

		[Fact]
		public void ReachingTheTownSizeStartsTheCouncilElections()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			// Nine shacks and 50 workers must be enough to reach the town size within 2.
			for (int i = 0; i < 9; i++)
			{
				WorldSetup.Build(map, "shack");
			}
			WorldSetup.AddWorkers(50);

			WorldSetup.RunUntil(() => SystemsManager.Instance.CouncilManager.IsElectionsActive, 2);
			Assert.Equal("town", SystemsManager.Instance.CitySizeManager.CurrentSizeConfig.Key);
		}
	}
}
