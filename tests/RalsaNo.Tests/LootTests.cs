/*
 * Drops 3 funds at the player unit's own position, then checks the funds only after enough frames
 * have passed. At 1/30 second a frame, nothing may be added after 30 frames (one second), but all
 * 3 must be added by 240 frames (eight seconds).
 */
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class LootTests
	{
		[Fact]
		public void DroppedLootIsPickedUpByThePlayerStandingNearIt()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			int before = GameUtils.GetSharedItemCount("funds");
			// A separate Inventory carries the loot, so the shared funds count stays unchanged
			// until pickup.
			var loot = new Inventory();
			loot.AddItem("funds", 3);

			map.LootPickupSystem.AddLoot(loot, PlayerCharacter.Instance.PlayerUnit.CenterPosition);
			NewGame.RunFrames(30);
			Assert.Equal(before, GameUtils.GetSharedItemCount("funds"));
			NewGame.RunFrames(210);

			Assert.Equal(before + 3, GameUtils.GetSharedItemCount("funds"));
		}
	}
}
