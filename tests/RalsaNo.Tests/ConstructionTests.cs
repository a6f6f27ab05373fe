/*
 * Plays the build economy through BuildEconomy, checking each step against the command center's
 * funds, which start at 50. The tests cover placing by click, the order in which carried and
 * stored funds pay, a free shack, refusals on water or short funds, moving, bulldozing, and
 * expanding by a quadrant.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ConstructionTests
	{
		/// <summary>
		/// Counts funds in any inventory; it is used both for the player's inventory and for the
		/// expansion costs.
		/// </summary>
		private static int Funds(Inventory inventory) => inventory.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("funds"));

		[Fact]
		public void AClickInBuildModePlacesAFarmPaidFromTheCommandCentersStorage()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farm = BuildEconomy.Construction("farm");
			var spot = BuildEconomy.FreeSpot(map, farm);

			SystemsManager.Instance.BuildManager.ActivateBuildMode(farm);
			BuildEconomy.Click(spot);

			var built = Assert.Single(map.ObjectsManager.GetObjectsOfType(farm.ConstructedObject));
			Assert.Contains(spot.ToGridPosition(), built.Positions);
			// A farm costs 20, so the 50 stored funds drop to 30.
			Assert.Equal(30, BuildEconomy.StoredFunds(map));
		}

		[Fact]
		public void CarriedFundsArePaidFirstAndTheStorageCoversTheRest()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			PlayerCharacter.Instance.Inventory.AddItem("funds", 5);

			Assert.NotNull(BuildEconomy.Build(map, "farm"));

			Assert.Equal(0, Funds(PlayerCharacter.Instance.Inventory));
			// The 5 carried funds go first, so storage pays 15 of the 20 and keeps 35.
			Assert.Equal(35, BuildEconomy.StoredFunds(map));
		}

		[Fact]
		public void TheFreeShackIsBuiltWithoutCostsAndTheNextIsPaid()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var shack = BuildEconomy.Construction("shack");

			Assert.NotNull(BuildEconomy.Build(map, "shack"));
			Assert.Equal(50, BuildEconomy.StoredFunds(map));
			// After one shack the free count is 0, and the next shack costs 20.
			Assert.Equal(0, SystemsManager.Instance.GlobalStorageSystem.GetFreeBuildingsAmount(shack));

			Assert.NotNull(BuildEconomy.Build(map, "shack"));
			Assert.Equal(30, BuildEconomy.StoredFunds(map));
		}

		[Fact]
		public void ABuildOnWaterOrBeyondTheFundsIsRefusedAndTakesNothing()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farm = BuildEconomy.Construction("farm");
			// Scans the middle row for the first tile tagged blocked, which is the spot the build
			// must refuse.
			var water = Enumerable.Range(0, map.Size.x).Select(x => new WorldPosition(x + 0.5f, map.Size.y / 2))
				.First(p => map.GetTerrainIntile(p.ToGridPosition().x, p.ToGridPosition().y).Tags.Contains("blocked"));
			var build = SystemsManager.Instance.BuildManager;

			Assert.Null(build.BuildObject(farm, map, water, 0));
			Assert.NotNull(BuildEconomy.Build(map, "farm"));
			Assert.NotNull(BuildEconomy.Build(map, "farm"));
			// Two farms take 40 of the 50; a third needs 20 with only 10 left and is refused.
			Assert.Null(build.BuildObject(farm, map, BuildEconomy.FreeSpot(map, farm), 0));

			Assert.Equal(2, map.ObjectsManager.GetObjectsOfType(farm.ConstructedObject).Count());
			Assert.Equal(10, BuildEconomy.StoredFunds(map));
		}

		[Fact]
		public void AMovedShackStandsOnTheClickedSpot()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var shack = BuildEconomy.Build(map, "shack");
			var spot = BuildEconomy.FreeSpot(map, shack.Type.GetConstruction());

			// With move mode entered, the click below sets the shack down at the free spot.
			SystemsManager.Instance.BuildManager.EnterMoveMode(shack, true);
			BuildEconomy.Click(spot);

			var moved = Assert.Single(map.ObjectsManager.GetObjectsOfType(shack.Type));
			Assert.Contains(spot.ToGridPosition(), moved.Positions);
		}

		[Fact]
		public void BulldozingAFarmRefundsHalfItsCostsToThePlayer()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farm = BuildEconomy.Build(map, "farm");

			// Bulldoze mode is entered directly, then a click on the farm's center removes it.
			SystemsManager.Instance.SetActiveInputMode(new BulldozeInputMode(SystemsManager.Instance.InputManager));
			BuildEconomy.Click(farm.CenterPosition);

			Assert.Empty(map.ObjectsManager.GetObjectsOfType(farm.Type));
			// Half of the farm's 20 is 10, paid into the player's inventory, not into storage.
			Assert.Equal(10, Funds(PlayerCharacter.Instance.Inventory));
		}

		[Fact]
		public void ClickingAnExpansionButtonAddsAQuadrantToTheCity()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			int quads = map.QuadManager.OwnedQuadsCount;
			// The costs are read for the first possible quadrant before anything is bought.
			var costs = Funds(map.QuadManager.GetExpansionCosts(map.QuadManager.GetPossibleExpansionQuads().First()));

			SystemsManager.Instance.BuildManager.ActivateBuildMode(BuildEconomy.Construction("expand-city"));
			// Build mode for expand-city shows one button per possible quadrant, found here by
			// prefab name.
			var buttons = UnityEngine.Object.FindObjectsOfType<HudButtonScript>().Where(b => b.name.StartsWith("ExpandCityButtonPrefab")).ToArray();
			Assert.Equal(map.QuadManager.GetPossibleExpansionQuads().Count, buttons.Length);
			// Clicks the first interactable button through its Button's onClick.
			buttons.First(b => b.IsInteractible()).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();

			Assert.Equal(quads + 1, map.QuadManager.OwnedQuadsCount);
			Assert.Equal(50 - costs, BuildEconomy.StoredFunds(map));
		}
	}
}
