/*
 * Starts a seeded game, runs frames until long-song progress reaches 1, then checks that both
 * cycle achievements gained progress but neither was granted this session.
 */
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class AchievementTests
	{
		[Fact]
		public void TheFirstCycleCountsTowardsTheCycleAchievementsWithoutGrantingThem()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var achievements = SystemsManager.Instance.AchievementsManager;

			// Fails if 400 frames pass first.
			Assert.True(Defence.RunUntil(() => achievements.GetAchievementProgress("long-song") >= 1, 400));

			Assert.False(achievements.IsGainedAchievementThisSession("long-song"));
			Assert.False(achievements.IsGainedAchievementThisSession("ultimate-survivor"));
			Assert.True(achievements.GetAchievementProgress("ultimate-survivor") >= 1);
		}
	}
}
