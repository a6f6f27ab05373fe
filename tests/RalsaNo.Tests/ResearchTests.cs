/*
 * Tests the research queue against the shared research-points storage. Points are added to the
 * player's inventory, then the manager is given the workshop research and a few frames run. The
 * manager draws points from the shared count, keeps partial progress and unlocks the research's
 * recipes and upgrades once it completes.
 */
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ResearchTests
	{
		[Fact]
		public void AResearchPaidInResearchPointsUnlocksItsRecipe()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var research = TypesManager.Instance.GetByKey<ResearchType>("workshop");
			var manager = SystemsManager.Instance.ResearchManager;
			Assert.False(TypesManager.Instance.GetByKey<CraftingType>("upgradeparts").IsUnlocked);
			PlayerCharacter.Instance.Inventory.AddItem("research-points", 30);

			manager.SetQueue(research);
			NewGame.RunFrames(3);

			Assert.True(manager.IsResearchComplete(research));
			Assert.Null(manager.CurrentResearch);
			// 30 points minus the 10 left shows the workshop research took 20.
			Assert.Equal(10, GameUtils.GetSharedItemCount("research-points"));
			Assert.True(TypesManager.Instance.GetByKey<CraftingType>("upgradeparts").IsUnlocked);
			Assert.True(TypesManager.Instance.GetByKey<BuildingUpgradeType>("shack-insulation").IsUnlocked);
		}

		[Fact]
		public void TooFewResearchPointsKeepTheirProgressUntilMoreCome()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var research = TypesManager.Instance.GetByKey<ResearchType>("workshop");
			var manager = SystemsManager.Instance.ResearchManager;
			PlayerCharacter.Instance.Inventory.AddItem("research-points", 15);

			manager.SetQueue(research);
			NewGame.RunFrames(3);

			Assert.False(manager.IsResearchComplete(research));
			// All 15 points are spent as progress, leaving none in storage.
			Assert.Equal(15f, manager.GetResearchProgress(research));
			Assert.Equal(0, GameUtils.GetSharedItemCount("research-points"));

			PlayerCharacter.Instance.Inventory.AddItem("research-points", 8);
			// Only the 5 still missing are taken from the 8 added: 15 + 5 = 20, and 8 − 5 = 3
			// remain.
			NewGame.RunFrames(1);

			Assert.True(manager.IsResearchComplete(research));
			Assert.Equal(3, GameUtils.GetSharedItemCount("research-points"));
		}

		[Fact]
		public void QueuingAQueuedResearchAgainTakesItOutOfTheQueue()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var research = TypesManager.Instance.GetByKey<ResearchType>("workshop");
			var manager = SystemsManager.Instance.ResearchManager;
			PlayerCharacter.Instance.Inventory.AddItem("research-points", 30);

			manager.AddToQueue(research);
			Assert.Equal(1, manager.GetPlaceInQueue(research));
			// Adding an already queued research a second time toggles it out of the queue instead
			// of queueing it twice.
			manager.AddToQueue(research);
			NewGame.RunFrames(3);

			Assert.Null(manager.CurrentResearch);
			// -1 is the place reported for a research that isn't queued.
			Assert.Equal(-1, manager.GetPlaceInQueue(research));
			Assert.False(manager.IsResearchComplete(research));
			// No points are spent, because nothing was left to research.
			Assert.Equal(30, GameUtils.GetSharedItemCount("research-points"));
		}
	}
}
