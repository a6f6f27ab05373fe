using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Shared setup of the construction and production tests: a new game with one-second economy
	/// cycles, free land next to the command center, and the player's mouse clicks on the map.
	/// </summary>
	internal static class BuildEconomy
	{
		/// <summary>
		/// A new game starts from Data/ and the active mods only, so the test config comes in as a mod.
		/// </summary>
		public static MapInstance Start(GameTestEnvironment environment, [CallerFilePath] string source = null)
		{
			var mod = Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, "BuildEconomy")).FullName;
			foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(source), "BuildEconomyConfig")))
			{
				File.Copy(file, Path.Combine(mod, Path.GetFileName(file)));
			}
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(m => m.title == "Build economy tests"), true);
			return NewGame.Start(environment, 1234);
		}

		public static ConstructionType Construction(string key) => TypesManager.Instance.GetByKey<ConstructionType>(key);

		private static MapObject CommandCenter(MapInstance map) => map.MapObjects.First(o => o.Type.Key == "commandcenter");

		/// <summary>
		/// Funds in the command center's storage, where the game start puts them.
		/// </summary>
		public static int StoredFunds(MapInstance map)
		{
			return CommandCenter(map).GetComponentOfType<MapObjectComponentStorage>().TotalInventory.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("funds"));
		}

		public static MapObject Build(MapInstance map, string construction)
		{
			var type = Construction(construction);
			return SystemsManager.Instance.BuildManager.BuildObject(type, map, FreeSpot(map, type), 0);
		}

		/// <summary>
		/// The free land spot for the construction nearest to the command center.
		/// </summary>
		public static WorldPosition FreeSpot(MapInstance map, ConstructionType construction)
		{
			var from = CommandCenter(map).CenterPosition;
			return Enumerable.Range(2, map.Size.x - 4).SelectMany(x => Enumerable.Range(2, map.Size.y - 4).Select(y => new WorldPosition(x, y)))
				.OrderBy(p => Mathf.Abs(p.x - from.x) + Mathf.Abs(p.y - from.y))
				.First(p => new MapObjectPositionCalc(p, construction.ConstructedObject.Size, 0, true).gridPositions.All(t => !map.ObjectsManager.GetObjectsInTile(t).Any())
					&& SystemsManager.Instance.BuildManager.IsMatchBuildLimits(construction, map, p, 0, false, out _));
		}

		/// <summary>
		/// The player's mouse moves to position on the map and clicks there.
		/// </summary>
		public static void Click(WorldPosition position)
		{
			Input.mousePosition = Camera.main.WorldToScreenPoint(position.ToVector3());
			NewGame.RunFrames(1);
			Input.SetMouseButton(0, true);
			NewGame.RunFrames(1);
			Input.SetMouseButton(0, false);
			NewGame.RunFrames(1);
		}
	}
}
