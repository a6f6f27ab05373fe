/*
 * Workers set on the data reach the shared state, and strength is extra plus per-worker times
 * workers: 15 + 5 × 10 = 65.
 */
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ExpeditionMinigameDataTests
	{
		[Fact]
		public void CombatStrengthFollowsWorkersWrittenThroughTheData()
		{
			var state = new ExpeditionMinigameData.State { combatStrengthExtra = 15, combatStrengthPerWorker = 5 };
			var data = new ExpeditionMinigameData(state);
			data.Workers = 10;
			Assert.Equal(10, state.workers);
			Assert.Equal(65, data.CombatStrength);
		}
	}
}
