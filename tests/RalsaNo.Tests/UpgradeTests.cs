/*
 * Building upgrades and modules are checked when bought through the managers, as is a skill point
 * spent through a click in the skills window. Each test builds a shack through Progress.BuildShack
 * and then gives the player the items it needs.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	public class UpgradeTests
	{
		[Fact]
		public void ABuildingUpgradeIsPaidAndOwned()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = Progress.BuildShack(map);
			var upgrade = TypesManager.Instance.GetByKey<BuildingUpgradeType>("shack-insulation");
			// Of the 2 parts, 1 remains after the purchase, so this upgrade costs 1 part.
			PlayerCharacter.Instance.Inventory.AddItem("upgradeparts", 2);

			Assert.True(map.UpgradesManager.PurchaseUpgrade(upgrade, shack));

			Assert.True(map.UpgradesManager.IsUpgradeOwned(upgrade, shack));
			Assert.Equal(new[] { upgrade }, map.UpgradesManager.GetOwnedUpgrades(shack));
			Assert.Equal(1, GameUtils.GetSharedItemCount("upgradeparts"));
		}

		[Fact]
		public void AnUpgradeWithoutItsCostsIsNotBought()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = Progress.BuildShack(map);
			var upgrade = TypesManager.Instance.GetByKey<BuildingUpgradeType>("shack-insulation");

			// With no upgrade parts, the purchase returns false and nothing is owned.
			Assert.False(map.UpgradesManager.PurchaseUpgrade(upgrade, shack));

			Assert.False(map.UpgradesManager.IsUpgradeOwned(upgrade, shack));
			Assert.Empty(map.UpgradesManager.GetOwnedUpgrades(shack));
		}

		[Fact]
		public void AModulePickedInTheItemWindowIsInstalledInTheBuilding()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var shack = Progress.BuildShack(map);
			var stove = TypesManager.Instance.GetByKey<ItemType>("shack-stove");
			PlayerCharacter.Instance.Inventory.AddItem("shack-stove", 1);

			map.BuildingModulesManager.LaunchModuleSelect(shack, 0, false);
			NewGame.RunFrames(1);
			// The stove's slab is found by its name suffix among active objects once a frame has
			// built the window.
			var slab = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).First(go => go.name.EndsWith("(shack-stove)") && go.activeInHierarchy);
			Progress.Click(slab);

			Assert.True(map.BuildingModulesManager.IsModuleOwned(stove.BuildingModule, shack));
			// Installing the module uses up the player's only stove.
			Assert.Equal(0, GameUtils.GetPlayerItemAmount(stove));
		}

		[Fact]
		public void AnUpgradePointSpentInTheSkillsWindowRaisesTheStat()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var skills = PlayerCharacter.Instance.SkillsManager;
			var engineering = TypesManager.Instance.GetByKey<PlayerStatType>("engineering");
			skills.GiveUpgradePoint(true);
			int points = skills.UpgradePoints;

			SystemsManager.Instance.PanelManager.ToggleSkillsWindow();
			NewGame.RunFrames(1);
			var button = Object.FindObjectsOfType<SkillsSlabScript>().Single().GetComponentsInChildren<Transform>().First(t => t.name == "statButton");
			Progress.Click(button.gameObject);

			// After one click, engineering reads 1 and exactly one upgrade point is spent.
			Assert.Equal(1, skills.GetStat(engineering));
			Assert.Equal(points - 1, skills.UpgradePoints);
		}
	}
}
