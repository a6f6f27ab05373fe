/*
 * Gives the player 15 funds and 3 fuel and crafts upgradeparts twice. Only the first craft
 * succeeds, using 10 funds and 2 fuel.
 */
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class CraftingTests
	{
		[Fact]
		public void CraftingTurnsItsCostsIntoTheItemWhileTheyLast()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var recipe = TypesManager.Instance.GetByKey<CraftingType>("upgradeparts");
			var crafting = SystemsManager.Instance.CraftingManager;
			int funds = GameUtils.GetSharedItemCount("funds");
			PlayerCharacter.Instance.Inventory.AddItem("funds", 15);
			PlayerCharacter.Instance.Inventory.AddItem("fuel", 3);

			Assert.True(crafting.PerformCraft(recipe, false));
			// The second craft fails because only 5 funds and 1 fuel remain, below both costs.
			Assert.False(crafting.PerformCraft(recipe, false));

			Assert.Equal(1, GameUtils.GetSharedItemCount("upgradeparts"));
			Assert.Equal(funds + 5, GameUtils.GetSharedItemCount("funds"));
			Assert.Equal(1, GameUtils.GetSharedItemCount("fuel"));
			Assert.Equal(1, crafting.GetCraftedAmount(recipe));
		}
	}
}
