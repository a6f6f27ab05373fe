/*
 * Item types from a test mod's Items.json are checked to load with their type components, along
 * with how unknown keys behave. LoadTypesWithTestItems writes the mod into the mods folder,
 * enables it, rebuilds the config and then creates the global systems from a new GameState.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using Xunit;

namespace RalsaNo.Tests
{
	public class TypesManagerTests
	{
		/// <summary>
		/// Items come from a mod's Items.json on top of Data/, as the game's config joins them.
		/// </summary>
		private static void LoadTypesWithTestItems()
		{
			// The mod gets a ModConfig.json and an Items.json with test-ore, which carries a
			// global limit component, and test-plank, which has none.
			var modFolder = Path.Combine(ModUtils.ModsFolder, "TestItems");
			Directory.CreateDirectory(modFolder);
			File.WriteAllText(Path.Combine(modFolder, "ModConfig.json"), "{ title: \"Test items\" }");
			File.WriteAllText(Path.Combine(modFolder, "Items.json"),
				"{ items.entity: { test-ore: { typecomponents: { ItemComponentGlobalLimit: { baselimit: 40, perishtime: 2.5 } } }, test-plank: { } } }");
			// The config is reset once to find the mod and again after enabling it, so the enabled
			// mod's items join the config. Single needs this mod to be the only one in the list.
			GameConfig.ResetConfig();
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(), true);
			GameConfig.ResetConfig();
			Assert.NotNull(GameConfig.Config);
			// The global systems are created after the config is rebuilt, on top of a fresh
			// GameState.
			GlobalSystemsManager.CreateNew(new GameState());
		}

		[Fact]
		public void ItemTypesLoadWithTheirComponentsFromConfig()
		{
			using var environment = new GameTestEnvironment();
			LoadTypesWithTestItems();

			var ore = TypesManager.Instance.GetByKey<ItemType>("test-ore");
			var limit = ore.TypeComponents.GetComponentOfType<ItemComponentGlobalLimit>();
			Assert.Equal(40, limit.BaseLimit);
			Assert.Equal(2.5f, limit.PerishTime);
			Assert.Contains(TypesManager.Instance.GetAllEntities<ItemType>(), item => item.Key == "test-plank");
			// test-plank is loaded, but without a global limit component.
			Assert.Null(TypesManager.Instance.GetByKey<ItemType>("test-plank").TypeComponents.GetComponentOfType<ItemComponentGlobalLimit>());
		}

		[Fact]
		public void AnUnknownKeyGivesNullOrThrows()
		{
			using var environment = new GameTestEnvironment();
			LoadTypesWithTestItems();

			// The static lookup returns null for an unknown key, while the instance GetByKey
			// throws KeyNotFoundException.
			Assert.Null(TypesManager.GetByKeyWithNull<ItemType>("no-such-item"));
			Assert.Throws<KeyNotFoundException>(() => TypesManager.Instance.GetByKey<ItemType>("no-such-item"));
		}
	}
}
